using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// C9: images and texts placed on a page as a bundle holds them and driven by touch (TouchScript),
/// by the trigger actions the program calls, or by the uGUI events their prefabs wire.
/// Screen 200x200, ortho size 100: screen point (x, y) is world point (x - 100, y - 100).
/// </summary>
public class ImageTextTests : EngineTest
{
    private readonly List<string> exceptions = new List<string>();

    public ImageTextTests()
    {
        Application.logMessageReceived += OnLog;
        Screen.SetSize(200, 200);
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        Camera camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 100;
        cam.transform.position = new Vector3(0, 0, -100);
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        base.Dispose();
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) exceptions.Add(condition);
    }

    [Fact]
    public void TouchedImageRaisesItsEventAndItsZoomGoesInAndBackOut()
    {
        ImageComponent image = BuildImage();
        List<string> log = new List<string>();
        image.imageTouchedEvent += (s, e) => log.Add("touched");
        image.zoomEnteredEvent += (s, e) => log.Add("zoom in");
        image.zoomExitedEvent += (s, e) => log.Add("zoom out");
        // The page's trigger: Image Touched -> Zoom Switch.
        image.imageTouchedEvent += (s, e) => image.FireAction("Zoom Switch");

        Tap(new Vector2(100, 100));
        Frames(40); // zoomTime 0.5 s
        Assert.Equal(new Vector3(80, 40, 1), image.mainImage.transform.localScale);
        Assert.Equal(new Vector3(30, 20, 0), image.transform.localPosition);

        Tap(new Vector2(130, 120)); // the image, zoomed, now lies around (30, 20)
        Frames(40);
        Assert.Equal(new Vector3(40, 20, 1), image.mainImage.transform.localScale);
        Assert.Equal(Vector3.zero, image.transform.localPosition);
        Assert.Equal(new[] { "touched", "zoom in", "touched", "zoom out" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void LabelFieldsOfAGroupAreSteppedBySelectionAndComposedIntoOneSavedTime()
    {
        GameObject page = Inactive("Page");
        GroupComponent group = Group(page.transform);
        TextComponent hours = Label(Wrapper(group), "HH", "10", 3600, 0);
        TextComponent minutes = Label(Wrapper(group), "mm", "30", 60, 1);
        hours.identifier = "alarm";
        LabelFieldGroupingManager manager = group.gameObject.AddComponent<LabelFieldGroupingManager>();
        Set(manager, "groupComponent", group);
        foreach (TextComponent label in new[] { hours, minutes })
        {
            label.isGrouped = true;
            label.isManaged = true;
            Set(label, "groupManager", manager);
        }
        page.SetActive(true);
        Frames(2);
        List<string> selected = new List<string>();
        manager.eventsList["Selecionado Label #2"] += (s, e) => selected.Add("#2");

        // The page's triggers call the manager's actions.
        manager.FireAction("Increment Selection");
        manager.FireAction("Select Next");
        manager.FireAction("Increment Selection");
        manager.FireAction("Increment Selection");
        Assert.Equal("11", hours.labelMesh.text);
        Assert.Equal("32", minutes.labelMesh.text);
        Assert.Equal(new[] { "#2" }, selected);

        manager.FireAction("Compose Time and Save");
        Assert.Equal("11:32#2#HH:mm", PlayerPrefs.GetString("alarm"));

        // Another label with the same identifier reads it back.
        GameObject other = Inactive("Other page");
        TextComponent reader = Label(other.transform, "HH", "00", 1, 0);
        reader.identifier = "alarm";
        other.SetActive(true);
        Frames(1);
        reader.FireAction("Read from PlayerPrefs");
        Assert.Equal("11:32", reader.labelMesh.text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void TypedTextIsSavedInItsRegisterShownByATextAndRestoredOnReopen()
    {
        Resources.Register("RegisterGroups", new TextAsset(
            "<Registers><Slot key=\"r1\" name=\"city\" scope=\"APP\" type=\"SIMPLE\"/></Registers>"));
        GameObject page = Inactive("Page");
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
        input.inputField.onEndEdit.Invoke("Lisbon");
        Assert.Equal("Lisbon", RegisterManager.LoadRegisterByName("city"));
        Assert.Equal("Lisbon", shown.text.text);

        // The page opens again: a new field that loads from the register.
        UnityEngine.Object.Destroy(page);
        Frames(1);
        GameObject again = Inactive("Page again");
        InputTextComponent reopened = InputText(again.transform);
        reopened.loadFromRegister = true;
        reopened.registerName = "city";
        again.SetActive(true);
        Frames(1);
        Assert.Equal("Lisbon", reopened.inputField.text);
        Assert.Equal("Lisbon", reopened.inputField.textComponent.text);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void PingPongImageBouncesAtItsEndsAndShowingOneOfAGroupHidesTheOthers()
    {
        Sprite[] art = { Art(), Art(), Art() };
        GameObject page = Inactive("Page");
        GroupComponent group = Group(page.transform);
        UIImageComponent a = UIImage(Wrapper(group), art);
        UIImageComponent b = UIImage(Wrapper(group), art);
        a.loopType = LoopType.PingPong;
        UIImageGroupingManager manager = group.gameObject.AddComponent<UIImageGroupingManager>();
        Set(manager, "groupComponent", group);
        foreach (UIImageComponent image in new[] { a, b })
        {
            image.isGrouped = true;
            image.isManaged = true;
            image.groupManager = manager;
        }
        page.SetActive(true);
        Frames(2);

        List<int> visited = new List<int>();
        for (int i = 0; i < 5; i++)
        {
            a.FireAction("Next");
            visited.Add(a.index);
        }
        Assert.Equal(new[] { 2, 3, 2, 1, 2 }, visited);
        Assert.Same(art[1], a.mainImage.sprite);

        b.visibleSelf = true;
        Assert.False(a.visibleSelf);
        Assert.False(a.mainImage.enabled);
        Assert.True(b.mainImage.enabled);
        Assert.Empty(exceptions);
    }

    // ---- page set-up -------------------------------------------------------------------------

    private static ImageComponent BuildImage()
    {
        GameObject root = Inactive("Image");
        ImageComponent image = root.AddComponent<ImageComponent>();
        image.mainImage = Quad(root.transform, "Main", true);
        image.creditBG = Quad(root.transform, "Credit BG", false);
        image.labelBG = Quad(root.transform, "Label BG", false);
        image.fullscreenBG = Quad(root.transform, "Fullscreen BG", false);
        image.creditMesh = Mesh(root.transform, "Credit");
        image.labelMesh = Mesh(root.transform, "Label");
        SolnonexButtonBase touch = image.mainImage.gameObject.AddComponent<SolnonexButtonBase>();
        touch.Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEnd;
        image.SetTexture(new Texture2D(40, 20), new UserData(40, 20, false));
        image.zoomType = ImageComponent.ZoomType.NORMAL;
        image.zoomSize = 2;
        image.zoomTime = 0.5f;
        image.zoomPosition = new Vector2(30, 20);
        root.SetActive(true);
        Frames(2);
        return image;
    }

    private static TextComponent Label(Transform parent, string format, string value, float step, int order)
    {
        GameObject go = new GameObject("Label");
        go.transform.SetParent(parent, false);
        go.AddComponent<BoxCollider>();
        TextComponent label = go.AddComponent<TextComponent>();
        label.mainImage = Quad(go.transform, "Image", false);
        label.labelMesh = Mesh(go.transform, "Text");
        label.labelType = TextComponent.LabelType.TIME;
        label.format = format;
        label.labelValue = value;
        label.incrementValue = step;
        label.groupOrder = order;
        return label;
    }

    private static InputTextComponent InputText(Transform parent)
    {
        GameObject go = new GameObject("Input Text");
        go.transform.SetParent(parent, false);
        InputTextComponent input = go.AddComponent<InputTextComponent>();
        input.canvasRect = go.AddComponent<RectTransform>();
        go.AddComponent<GraphicRaycaster>();
        input.col = go.AddComponent<BoxCollider>();
        GameObject field = new GameObject("Field");
        field.transform.SetParent(go.transform, false);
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
        GameObject go = new GameObject("UI Text");
        go.transform.SetParent(parent, false);
        UITextComponent text = go.AddComponent<UITextComponent>();
        text.canvasRect = go.AddComponent<RectTransform>();
        text.col = go.AddComponent<BoxCollider>();
        text.text = go.AddComponent<Text>();
        return text;
    }

    private static UIImageComponent UIImage(Transform parent, Sprite[] sprites)
    {
        GameObject go = new GameObject("UI Image");
        go.transform.SetParent(parent, false);
        UIImageComponent image = go.AddComponent<UIImageComponent>();
        image.canvasRect = go.AddComponent<RectTransform>();
        image.col = go.AddComponent<BoxCollider>();
        image.mainImage = go.AddComponent<Image>();
        image.multiImage = true;
        image.count = sprites.Length;
        List<Sprite> list = image.sprites;
        list.Clear();
        list.AddRange(sprites);
        image.mainImage.sprite = sprites[0];
        return image;
    }

    private static T Child<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    private static Image3D Quad(Transform parent, string name, bool collider)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<MeshRenderer>();
        if (collider) go.AddComponent<BoxCollider>();
        return go.AddComponent<Image3D>();
    }

    private static TextMesh Mesh(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<TextMesh>();
    }

    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GroupComponent Group(Transform parent)
    {
        GameObject go = new GameObject("Group");
        go.transform.SetParent(parent, false);
        return go.AddComponent<GroupComponent>();
    }

    private static Transform Wrapper(GroupComponent group)
    {
        GameObject wrapper = new GameObject("Wrapper");
        wrapper.transform.SetParent(group.transform, false);
        return wrapper.transform;
    }

    private static Sprite Art()
    {
        return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    }

    private static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        throw new ArgumentException(field);
    }

    private static void Tap(Vector2 at)
    {
        Input.BeginTouch(0, at);
        Frames(1);
        Input.EndTouch(0);
        Frames(1);
    }
}
