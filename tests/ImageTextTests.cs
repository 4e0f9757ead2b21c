/*
 * Builds image, label, input and UI components in code under pages of the opened book, activates
 * them and drives them the way a running page would, then checks their transforms, texts, saved
 * PlayerPrefs and registers. xUnit makes a new instance for each test, so the constructor opens a
 * fresh page every time and starts recording exceptions first. Each test ends by asserting that no
 * exception was logged, which catches errors the components only log. The private helpers at the
 * end stand in for the prefabs: they attach the children, colliders and listeners the components
 * expect before the page is activated.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Images and texts placed on a page as a bundle holds them and driven by touch (TouchScript),
/// by the trigger actions the program calls, or by the uGUI events their prefabs wire, on the page
/// the start opened, under its camera.
/// </summary>
public class ImageTextTests : EngineTest
{
    /// <summary>
    /// Filled with every exception logged while the test runs. An exception inside a component's
    /// handler fails the test here even when the visible result looks right.
    /// </summary>
    private readonly List<string> exceptions;

    public ImageTextTests()
    {
        // Recording starts before OpenPage, so exceptions raised while the page opens are caught
        // as well.
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    [Fact]
    public void TouchedImageRaisesItsEventAndItsZoomGoesInAndBackOut()
    {
        // The 40x20 texture with zoomSize 2 rests at scale (40,20,1) and zooms to (80,40,1).
        ImageComponent image = BuildImage(ImageComponent.ZoomType.NORMAL);
        List<string> log = new List<string>();
        // The logging handler is subscribed before the Zoom Switch handler, so "touched" is logged
        // ahead of the zoom event it causes.
        image.imageTouchedEvent += (s, e) => log.Add("touched");
        image.zoomEnteredEvent += (s, e) => log.Add("zoom in");
        image.zoomExitedEvent += (s, e) => log.Add("zoom out");
        // The page's trigger: Image Touched -> Zoom Switch.
        image.imageTouchedEvent += (s, e) => image.FireAction("Zoom Switch");

        // At rest the image lies at the page origin, so this tap lands on it.
        TapOnPage(Vector2.zero);
        Frames(40); // zoomTime 0.5 s
        // 40x20 doubled by zoomSize 2.
        Assert.Equal(new Vector3(80, 40, 1), image.mainImage.transform.localScale);
        // The x and y come from zoomPosition (30,20); z stays at the resting depth.
        Assert.Equal(new Vector3(30, 20, -1), image.transform.localPosition); // at its depth on the page

        TapOnPage(new Vector2(30, 20)); // the image, zoomed, now lies around (30, 20)
        Frames(40);
        Assert.Equal(new Vector3(40, 20, 1), image.mainImage.transform.localScale);
        Assert.Equal(new Vector3(0, 0, -1), image.transform.localPosition);
        // Same tap, same action: the first switch zooms in, the second zooms out.
        Assert.Equal(new[] { "touched", "zoom in", "touched", "zoom out" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void FullScreenZoomShowsTheImageInFrontOfTheCameraWhereATapZoomsItBackOut()
    {
        ImageComponent image = BuildImage(ImageComponent.ZoomType.FULLSCREEN);
        List<string> log = new List<string>();
        image.imageTouchedEvent += (s, e) => log.Add("touched");
        image.zoomExitedEvent += (s, e) => log.Add("zoom out");
        image.imageTouchedEvent += (s, e) => image.FireAction("Zoom Switch");
        // Kept so the zoom out can be checked against the exact world position it left.
        Vector3 resting = image.transform.position;

        TapOnPage(Vector2.zero);
        Frames(40);
        // 50 units in front of the start's camera (before the page and every layer depth), the
        // page's width (768) across.
        Assert.Equal(Camera.main.transform.position + new Vector3(0, 0, 50), image.transform.position);
        // Width 40 scaled to 768 gives height 384, keeping the texture's 2:1 ratio.
        Assert.Equal(new Vector3(768, 384, 1), image.mainImage.transform.localScale);
        Assert.True(image.fullscreenBG.gameObject.activeSelf);

        TapOnPage(new Vector2(0, 150)); // above where it rested, on the zoomed image
        Frames(40);
        Assert.Equal(resting, image.transform.position);
        Assert.Equal(new Vector3(40, 20, 1), image.mainImage.transform.localScale);
        Assert.False(image.fullscreenBG.gameObject.activeSelf);
        // No "zoom in" entry because zoomEnteredEvent has no handler in this test.
        Assert.Equal(new[] { "touched", "touched", "zoom out" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void LabelFieldsOfAGroupAreSteppedBySelectionAndComposedIntoOneSavedTime()
    {
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        // Steps are in seconds: 3600 moves HH by one hour, 60 moves mm by one minute. groupOrder 0
        // and 1 set the selection order.
        TextComponent hours = Label(Wrapper(group), "HH", "10", 3600, 0);
        TextComponent minutes = Label(Wrapper(group), "mm", "30", 60, 1);
        // Compose Time and Save writes under this identifier.
        hours.identifier = "alarm";
        LabelFieldGroupingManager manager = ManageGroup<LabelFieldGroupingManager>(group, hours, minutes);
        // A SuperTrigger on the group's "Selecionado Label" counts the selections on another label.
        TextComponent selections = Label(page.transform, "mm", "00", 60, 0);
        SuperTriggerBehaviour trigger = page.AddComponent<SuperTriggerBehaviour>();
        // Bound by reflection: every selectedLabelEvent the manager raises calls Increment on the
        // selections label, adding one minute.
        trigger.triggerEvent = new SuperTriggerEvent { eventSource = new SuperTriggerDataSource { obj = manager, key = "selectedLabelEvent", reflectionType = SuperTriggerReflectionType.EVENT } };
        trigger.triggerActions.Add(new SuperTriggerActionArray(new[] { new SuperTriggerActionNode(
            new SuperTriggerDataSource { obj = selections, key = "Increment", reflectionType = SuperTriggerReflectionType.METHOD }, 0, -1) }));
        page.SetActive(true);
        Frames(2);
        Assert.Equal("01", selections.labelMesh.text); // the first label, selected on start
        List<string> selected = new List<string>();
        // Fires only when the second label in group order becomes selected.
        manager.eventsList["Selecionado Label #2"] += (s, e) => selected.Add("#2");

        // The page's triggers call the manager's actions.
        manager.FireAction("Increment Selection");
        manager.FireAction("Select Next");
        manager.FireAction("Increment Selection");
        manager.FireAction("Increment Selection");
        // Trace: hours 10 is incremented to 11, Select Next moves to minutes, and two increments
        // turn 30 into 32.
        Assert.Equal("11", hours.labelMesh.text);
        Assert.Equal("32", minutes.labelMesh.text);
        Assert.Equal(new[] { "#2" }, selected);
        manager.FireAction("Select Previous");
        // Start, Select Next and Select Previous are three selections: 00 becomes 03.
        Assert.Equal("03", selections.labelMesh.text);

        manager.FireAction("Compose Time and Save");
        // Starts with the labels' texts in group order, 11 and 32, joined by ':'. The rest is as
        // the manager writes it.
        Assert.Equal("11:32#2#HH:mm", PlayerPrefs.GetString("alarm"));

        // Another label with the same identifier reads it back.
        GameObject other = OnPage("Other");
        TextComponent reader = Label(other.transform, "HH", "00", 1, 0);
        reader.identifier = "alarm";
        other.SetActive(true);
        Frames(1);
        reader.FireAction("Read from PlayerPrefs");
        // Only the time part is shown, although this label's format is HH.
        Assert.Equal("11:32", reader.labelMesh.text);
        // An identifier that holds nothing leaves the label as it is.
        reader.identifier = "nothing";
        reader.FireAction("Read from PlayerPrefs");
        Assert.Equal("11:32", reader.labelMesh.text);

        // A reset label steps on from its start value.
        minutes.FireAction("Reset Value");
        minutes.FireAction("Increment");
        Assert.Equal("31", minutes.labelMesh.text);
        Assert.Empty(exceptions);
    }

    /// <summary>A date label keeps its date when the device culture writes other separators; a text
    /// label saved with '#' in its value reads it back whole; a random entry can be the last.</summary>
    [Fact]
    public void ALabelKeepsItsDateUnderAnotherCultureAndItsSavedTextAndDrawsItsLastEntry()
    {
        GameObject page = OnPage("Content");
        // A step of 86400 seconds is one day.
        TextComponent date = Label(page.transform, "dd/MM/yyyy", "31/12/2026", 86400, 0);
        TextComponent note = Label(page.transform, "", "", 0, 0);
        TextComponent pick = Label(page.transform, "", "", 1, 0);
        page.SetActive(true);
        Frames(1);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes dates with '.', so the label must not rely on the culture's separator. The
        // finally block restores the culture for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            date.FireAction("Increment");
            date.gameObject.SetActive(false);   // enabled again, the label reads its date from its text
            date.gameObject.SetActive(true);
            date.FireAction("Increment");
            // 31/12/2026 plus a day is 01/01/2027; the re-read date plus a day is 02/01/2027.
            Assert.Equal("02/01/2027", date.labelMesh.text);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        note.labelType = TextComponent.LabelType.TEXT;
        note.labelValue = "Item #3";
        note.identifier = "note";
        note.FireAction("Save to PlayerPrefs");
        // Changed so the read must restore the saved value, '#' included.
        note.labelValue = "other";
        note.FireAction("Read from PlayerPrefs");
        Assert.Equal("Item #3", note.labelMesh.text);

        pick.labelType = TextComponent.LabelType.TEXTARRAY;
        pick.textArray = new[] { "a", "b" };
        pick.labelValue = "0";
        // With labelValue "0", Increment moves the array label on before the draws.
        pick.FireAction("Increment");
        // A fixed seed makes the 40 draws repeatable. Both entries must appear, so the last entry
        // "b" must be reachable.
        Random.InitState(1);
        HashSet<string> drawn = new HashSet<string>();
        for (int i = 0; i < 40; i++)
        {
            pick.FireAction("Random Value");
            drawn.Add(pick.labelMesh.text);
        }
        Assert.Equal(new HashSet<string> { "a", "b" }, drawn);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void TypedTextIsSavedInItsRegisterShownByATextAndRestoredOnReopen()
    {
        // One register slot named city, with scope APP and type SIMPLE, for the input and the text
        // below to share.
        Resources.Register("RegisterGroups", new TextAsset(
            "<Registers><Slot key=\"r1\" name=\"city\" scope=\"APP\" type=\"SIMPLE\"/></Registers>"));
        GameObject page = OnPage("Content");
        InputTextComponent input = InputText(page.transform);
        input.saveOnRegister = true;
        input.registerName = "city";
        UITextComponent shown = UIText(page.transform);
        shown.loadFromRegister = true;
        shown.registerName = "city";
        page.SetActive(true);
        Frames(2);

        // The user types and leaves the field.
        input.inputField.text = "Lisbon";
        // Invokes the event a real edit would raise, so the listener added in InputText calls
        // OnEndEdit, which saves.
        input.inputField.onEndEdit.Invoke("Lisbon");
        Assert.Equal("Lisbon", RegisterManager.LoadRegisterByName("city"));
        // The UI text updates on the save itself, with no reactivation.
        Assert.Equal("Lisbon", shown.text.text);

        // The page opens again: a new field that loads from the register.
        UnityEngine.Object.Destroy(page);
        // Destroy takes effect at the end of the frame, so the old page is gone before the new one
        // opens.
        Frames(1);
        GameObject again = OnPage("Content again");
        InputTextComponent reopened = InputText(again.transform);
        reopened.loadFromRegister = true;
        reopened.registerName = "city";
        again.SetActive(true);
        Frames(1);
        Assert.Equal("Lisbon", reopened.inputField.text);
        // The restored text reaches both the field's value and its visible Text child.
        Assert.Equal("Lisbon", reopened.inputField.textComponent.text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void PingPongImageBouncesAtItsEndsAndShowingOneOfAGroupHidesTheOthers()
    {
        Sprite[] art = { Art(), Art(), Art() };
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        UIImageComponent a = UIImage(Wrapper(group), art);
        UIImageComponent b = UIImage(Wrapper(group), art);
        a.loopType = LoopType.PingPong;
        // The grouping manager makes a and b mutually exclusive in visibility.
        ManageGroup<UIImageGroupingManager>(group, a, b);
        page.SetActive(true);
        Frames(2);

        List<int> visited = new List<int>();
        for (int i = 0; i < 5; i++)
        {
            a.FireAction("Next");
            visited.Add(a.index);
        }
        // The index runs 1 to 3 and bounces at each end: 1 goes to 2 and 3, back to 2 and 1, then
        // 2 again.
        Assert.Equal(new[] { 2, 3, 2, 1, 2 }, visited);
        // Index 2 shows art[1], so the index is one-based into the sprites.
        Assert.Same(art[1], a.mainImage.sprite);

        // Showing b makes the manager hide a, image included.
        b.visibleSelf = true;
        Assert.False(a.visibleSelf);
        Assert.False(a.mainImage.enabled);
        Assert.True(b.mainImage.enabled);
        Assert.Empty(exceptions);
    }

    // ---- page set-up -------------------------------------------------------------------------

    private static ImageComponent BuildImage(ImageComponent.ZoomType zoom)
    {
        GameObject root = OnPage("Image");
        ImageComponent image = AddImageComponent(root);
        // Gives the main image a touch button whose activation runs from touch begin to touch end,
        // so a single tap raises imageTouchedEvent.
        SolnonexButtonBase touch = image.mainImage.gameObject.AddComponent<SolnonexButtonBase>();
        touch.Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEnd;
        // The texture size sets the resting scale that the zoom assertions are traced from.
        image.SetTexture(new Texture2D(40, 20), new UserData(40, 20, false));
        image.zoomType = zoom;
        image.zoomSize = 2;
        image.zoomTime = 0.5f;
        image.zoomPosition = new Vector2(30, 20);
        // Activated only after configuration, so the component starts with its zoom settings and
        // texture in place; two frames let it finish starting.
        root.SetActive(true);
        Frames(2);
        return image;
    }

    private static TextComponent Label(Transform parent, string format, string value, float step, int order)
    {
        GameObject go = Child(parent, "Label");
        // The collider lets touches and raycasts reach the label.
        go.AddComponent<BoxCollider>();
        TextComponent label = go.AddComponent<TextComponent>();
        label.mainImage = Quad(go.transform, "Image");
        label.labelMesh = TextMeshChild(go.transform, "Text");
        // Every label starts as TIME; the tests that need TEXT or TEXTARRAY change it afterwards.
        label.labelType = TextComponent.LabelType.TIME;
        label.format = format;
        label.labelValue = value;
        label.incrementValue = step;
        label.groupOrder = order;
        return label;
    }

    private static InputTextComponent InputText(Transform parent)
    {
        GameObject go = Child(parent, "Input Text");
        InputTextComponent input = go.AddComponent<InputTextComponent>();
        // The component's RectTransform, GraphicRaycaster and collider are set up as in the
        // prefab, with the InputField on a child holding its Image, Text and placeholder.
        input.canvasRect = go.AddComponent<RectTransform>();
        go.AddComponent<GraphicRaycaster>();
        input.col = go.AddComponent<BoxCollider>();
        GameObject field = Child(go.transform, "Field");
        input.background = field.AddComponent<Image>();
        input.inputField = field.AddComponent<InputField>();
        input.inputField.image = input.background;
        input.inputField.textComponent = Child<Text>(field.transform, "Text");
        input.placeholder = Child<Text>(field.transform, "Placeholder");
        input.inputField.placeholder = input.placeholder;
        // The prefab's persistent listeners.
        input.inputField.onEndEdit.AddListener(s => input.OnEndEdit());
        input.inputField.onValueChanged.AddListener(s => input.OnValueChanged());
        return input;
    }

    private static UITextComponent UIText(Transform parent)
    {
        GameObject go = Child(parent, "UI Text");
        UITextComponent text = go.AddComponent<UITextComponent>();
        text.canvasRect = go.AddComponent<RectTransform>();
        text.col = go.AddComponent<BoxCollider>();
        // The Text that loadFromRegister writes into and the test reads back.
        text.text = go.AddComponent<Text>();
        return text;
    }
}
