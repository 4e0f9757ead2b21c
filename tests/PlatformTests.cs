/*
 * The tests get desktop implementations from PlatformManagerFactory, drive them the way a user
 * would, and check the callbacks, events or component state that come back. The steps are typing
 * into Input, pressing dialog buttons, calling ActivationInvoker on shelf items and tapping on the
 * page. Several tests depend on engine-wide state that earlier setup leaves: a page opened by the
 * start, MasterData's current book and Login flag, the application's reachability and its list of
 * opened URLs. Tests that change this state set it back before they end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The desktop platform services that PlatformManagerFactory hands out (the dialogs and
/// the network check in the running program, with the start's prefabs and handler), and the notebook shelf.</summary>
public class PlatformTests : EngineTest
{
    /// <summary>
    /// The three dialogs report to one list, so the final assertion checks both each answer and the
    /// order in which the callbacks ran.
    /// </summary>
    [Fact]
    public void DesktopDialogsCallBackWithThePressedButtonAndTheTypedText()
    {
        OpenPage(); // the dialogs come from the start's Resources
        PIDialogBox box = PlatformManagerFactory.GetDialogBox();
        Assert.IsType<PIDialogBox_Desktop>(box);
        List<string> answers = new List<string>();

        box.ShowAlertDialogWithMultipleButtons("Warning", "Download now?", new[] { "Yes", "No" }, answers.Add);
        // Single() also asserts that exactly one alert dialog exists at this moment.
        UIAlertDialog alert = Object.FindObjectsOfType<UIAlertDialog>().Single();
        Assert.Equal("Download now?", alert.messageText.text);
        // Pressing "No" must hand the button's label, not its index, to the callback.
        PressDialogButton(alert.buttonContainer, "No");

        box.ShowPlainTextPromptDialog("Login", "User?", "name", new[] { "Go" }, (b, text) => answers.Add(b + ":" + text));
        UIPromptDialog prompt = Object.FindObjectsOfType<UIPromptDialog>().Single();
        // A plain prompt hides its secured field; the secured prompt below hides the plain one
        // instead.
        Assert.False(prompt.securedInputField.gameObject.activeSelf);
        prompt.plainInputField.text = "ana";
        PressDialogButton(prompt.buttonContainer, "Go");

        box.ShowSecuredTextPromptDialog("Key", "Key?", "key", new string[0], (b, text) => answers.Add(b + ":" + text));
        // The plain prompt answered above can still be found in this frame, with "ana" in its
        // field, so the new prompt is picked by its empty plain field.
        prompt = Object.FindObjectsOfType<UIPromptDialog>().Single(p => p.plainInputField.text == "");
        Assert.False(prompt.plainInputField.gameObject.activeSelf);
        prompt.securedInputField.text = "s3cret";
        // No buttons were passed for this prompt, yet pressing "OK" answers it, so the dialog
        // supplies an OK button when the list is empty.
        PressDialogButton(prompt.buttonContainer, "OK");
        // The frame lets the answered dialogs go away before the check that no UIBaseDialog
        // remains.
        Frames(1);

        Assert.Equal(new[] { "No", "Go:ana", "OK:s3cret" }, answers);
        Assert.Empty(Object.FindObjectsOfType<UIBaseDialog>());
    }

    [Fact]
    public void FramedTriggerOpensTheDesktopWebPanelAndHearsItClose()
    {
        GameObject link = new GameObject("Link");
        // The object stays inactive until eventKey is set, so the component's activation already
        // sees the empty key.
        link.SetActive(false);
        TriggerBehaviour trigger = link.AddComponent<TriggerBehaviour>();
        trigger.eventKey = ""; // as a page bundle serializes it
        link.SetActive(true);
        trigger.type = TriggerBehaviour.TriggerType.OPEN_URL;
        trigger.url = "http://example.org/extra";
        trigger.framed = true;
        List<string> events = new List<string>();
        trigger.webPanelOpenedEvent += (s, e) => events.Add("opened");
        trigger.webPanelClosedEvent += (s, e) => events.Add("closed");
        // LastOpenedURL is shared state, so it is cleared to make the assertion see only this
        // dispatch.
        Application.LastOpenedURL.Clear();

        // With framed set, Dispatch opens the web panel and raises webPanelOpenedEvent, and the
        // URL is recorded exactly once.
        trigger.Dispatch();
        Assert.Equal(new[] { "http://example.org/extra" }, Application.LastOpenedURL);
        trigger.CloseWebPanel();

        Assert.Equal(new[] { "opened", "closed" }, events);
    }

    [Fact]
    public void DesktopKeyboardEditsTypedTextAndClosesOnEnter()
    {
        PIKeyboard keyboard = PlatformManagerFactory.GetKeyboard();
        keyboard.OpenKeyboard("ab");
        // Opening the keyboard also sets AppController.lockLocationUp; pressing Enter clears both
        // flags together.
        Assert.True(keyboard.isActive && AppController.lockLocationUp);

        // Backspace removes the character typed just before it: "ab" becomes "abc", then "ab",
        // then "abd".
        Input.AddInputString("c\bd");
        Assert.Equal("abd", keyboard.GetText());
        Frames(1);
        // The carriage return ends editing without being added to the text, which stays "abd!".
        Input.AddInputString("!\r");
        Assert.Equal("abd!", keyboard.GetText());

        Assert.False(keyboard.isActive || AppController.lockLocationUp);
    }

    [Fact]
    public void NetworkCheckFollowsReachability()
    {
        OpenPage(); // the start's Loader scene holds the NCEventHandler that answers
        try
        {
            // With the reachability left by setup the check is true; NotReachable turns it false.
            Assert.True(SystemActions.CheckNetworkConnectivity());
            Application.SetInternetReachability(NetworkReachability.NotReachable);
            Assert.False(SystemActions.CheckNetworkConnectivity());
        }
        finally
        {
            // Reachability is engine-wide, so it is set back in finally even when an assertion
            // fails.
            Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        }
    }

    [Fact]
    public void NotebookShelfShowsVisibleNotebooksAndOpensInAppOnesOnlyWhenBought()
    {
        // Four notebooks: NB1 plain, NB2 hidden, NB3 unavailable, and NB4 bound to an in-app ID
        // that is not yet registered.
        LoadMinimalMaster("<PageChangeMode>Move</PageChangeMode>",
            "<App prefix='DEMO' name='Demo'><Notebook prefix='NB1' name='One'/><Notebook prefix='NB2' status='Hidden'/>"
            + "<Notebook prefix='NB3' name='Three' status='Unavailable'/><Notebook prefix='NB4' name='Four' inAppID='com.unify.nb4'/></App>");
        MasterData.m_sCurrentBook = MasterData.GetBookByPrefix("DEMO");
        MasterData.Login = true; // nobody logged in: OpenLocation refuses, the dispatch itself is what counts here
        StartedAppController();
        // The shelf builds its items from the two prefabs during the frame that follows.
        NotebookIndex shelf = new GameObject("Shelf").AddComponent<NotebookIndex>();
        shelf.RightItemPrefab = EngineHost.BuildPrefab(ShelfItemPrefab).GetComponent<TriggerBehaviour>();
        shelf.LeftItemPrefab = EngineHost.BuildPrefab(ShelfItemPrefab).GetComponent<TriggerBehaviour>();
        Frames(1);

        TriggerBehaviour[] items = shelf.GetComponentsInChildren<TriggerBehaviour>();
        // Hidden NB2 gets no item, and each path is the book prefix joined to the notebook prefix.
        Assert.Equal(new[] { "DEMO/NB1", "DEMO/NB3", "DEMO/NB4" }, items.Select(i => i.path));
        // The status text does not reflect purchase: NB4 reads "Available" even though its in-app
        // item is not registered.
        Assert.Equal(new[] { "Available", "Unavailable", "Available" },
            items.Select(i => i.transform.FindChild("Downloading_Text").GetComponent<TextMesh>().text));
        Assert.Equal("Four", items[2].GetComponent<SolnonexIndexedLabel>().labelText);

        List<string> opened = new List<string>();
        // Every item gets a listener before any item is activated, so opened records exactly the
        // items that dispatched.
        foreach (TriggerBehaviour item in items) item.triggerDispatchedEvent += (s, e) => opened.Add(((TriggerBehaviour)s).path);
        // Of the three activations only NB1 dispatches, because NB3 is unavailable and NB4's
        // in-app item is not registered.
        foreach (TriggerBehaviour item in items) item.GetComponent<SolnonexButtonBase>().ActivationInvoker();
        Assert.Equal(new[] { "DEMO/NB1" }, opened);
        Assert.False(PlatformManagerFactory.GetInApp().IsItemRegistered("com.unify.nb4"));

        PlatformManagerFactory.GetInApp().RegisterItem("com.unify.nb4");
        // Once the item is registered, the same activation on NB4 dispatches, and its path follows
        // NB1's in opened.
        shelf.GetNotebookTrigger("NB4").GetComponent<SolnonexButtonBase>().ActivationInvoker();
        Assert.Equal(new[] { "DEMO/NB1", "DEMO/NB4" }, opened);
        // Login is set back so that later tests see nobody logged in.
        MasterData.Login = false;
    }

    [Fact]
    public void NotebookOnTheShelfOfTheStartedBookOpensItsPackage()
    {
        // The sample master's DEMO app gets one notebook, PKG1, in a content copy used only by
        // this start.
        OpenPage(null, CopySampleContent(master => master.Replace("<App name=\"Sample Book\" prefix=\"DEMO\" />",
            "<App name=\"Sample Book\" prefix=\"DEMO\"><Notebook prefix=\"PKG1\" name=\"Sample package\"/></App>")));
        GameObject shelfObject = OnPage("Shelf");
        NotebookIndex shelf = shelfObject.AddComponent<NotebookIndex>();
        shelf.RightItemPrefab = EngineHost.BuildPrefab(ShelfItemPrefab).GetComponent<TriggerBehaviour>();
        // Both sides use one prefab instance, because this shelf only needs one item.
        shelf.LeftItemPrefab = shelf.RightItemPrefab;
        shelfObject.SetActive(true);
        // The shelf is activated only after its prefabs are assigned, and it gets two frames to
        // build its items.
        Frames(2);

        TapOnPage(shelf.GetNotebookTrigger("PKG1"));

        // Tapping the item opens the notebook's package, so the location becomes DEMO/PKG1.
        Assert.Equal("DEMO/PKG1", AppController.CurrentLocation);
    }

    [Fact]
    public void SummaryShelfNumbersTitlesAndSubtitlesAcrossLessons()
    {
        Chapter chapter = new Chapter("Theme", null, 1, "guid", 1);
        Lesson first = new Lesson("First", chapter, "", "", "L1", 2, 0), second = new Lesson("Second", chapter, "", "", "L2", 1, 0);
        chapter.AddLesson(first);
        chapter.AddLesson(second);
        Page page1 = new Page(1, first, false), page2 = new Page(2, first, false), page3 = new Page(1, second, false);
        // The summaries are added out of order, with depth 2 "More" before depth 1 "Intro", and
        // the depth 3 entry never appears in the list.
        first.AddSummary(new Summary { depth = 2, title = "More", page = page2 });
        first.AddSummary(new Summary { depth = 1, title = "Intro", page = page1 });
        first.AddSummary(new Summary { depth = 3, title = "Skipped", page = page2 });
        second.AddSummary(new Summary { depth = 1, title = "Next", page = page3 });
        second.AddSummary(new Summary { depth = 2, title = "Last", page = page3 });

        // The host stays inactive until every field of SummaryIndex is assigned.
        GameObject host = Inactive("SummaryPage");
        SummaryIndex summary = host.AddComponent<SummaryIndex>();
        summary.TitleItemPrefab = EngineHost.BuildPrefab(SummaryItemPrefab).GetComponent<SolnonexScrollable>();
        summary.SubTitleItemPrefab = EngineHost.BuildPrefab(SummaryItemPrefab).GetComponent<SolnonexScrollable>();
        summary.LoaderBarPrefab = EngineHost.BuildPrefab(() => { GameObject bar = new GameObject("LoaderBar"); bar.AddComponent<Animation>(); return bar; });
        summary.ScrollContainer = UiChild(host.transform, "Scroll");
        summary.ScrollContainer.AddComponent<SolnonexScrollableContainer>();
        summary.BackGroundCollider = host.AddComponent<BoxCollider>();
        host.SetActive(true);
        Frames(1);

        // Numbering runs across lessons: the first depth 1 entry of each lesson is "1." and "2.",
        // and depth 2 entries are numbered under them as "1.1." and "2.1.".
        summary.CreateSummary(chapter);

        SolnonexScrollable[] items = summary.ScrollContainer.GetComponentsInChildren<SolnonexScrollable>();
        Assert.Equal(new[] { "1. Intro", "1.1. More", "2. Next", "2.1. Last" },
            items.Select(i => i.GetComponent<SolnonexIndexedLabel>().indexText + " " + i.GetComponent<SolnonexIndexedLabel>().labelText));
        // Each item's trigger points at its summary's page, so both items of the second lesson
        // share page3's location.
        Assert.Equal(new[] { page1.Location, page2.Location, page3.Location, page3.Location }, items.Select(i => i.GetComponent<TriggerBehaviour>().path));
    }

    /// <summary>A shelf item as NotebookIndex reads it: trigger, button, label, status text and loading bar.</summary>
    private static GameObject ShelfItemPrefab()
    {
        GameObject item = new GameObject("Notebook");
        UiChild(item.transform, "Downloading_Text").AddComponent<TextMesh>();
        UiChild(item.transform, "Loading_Bar_Enabled").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        UiChild(item.transform, "Downloading_Animation").SetActive(false);
        SolnonexIndexedLabel label = item.AddComponent<SolnonexIndexedLabel>();
        label.labelMesh = UiChild(item.transform, "Label").AddComponent<TextMesh>();
        // The collider gives the item an area that ActivationInvoker and taps can hit.
        item.AddComponent<BoxCollider>().size = new Vector3(300f, 80f, 1f);
        item.AddComponent<SolnonexButtonBase>();
        item.AddComponent<TriggerBehaviour>().eventKey = "";
        return item;
    }

    /// <summary>
    /// A summary item carries an index mesh and a label mesh, which the numbering assertion joins
    /// with a space, and a trigger whose path is the summary's page.
    /// </summary>
    private static GameObject SummaryItemPrefab()
    {
        GameObject item = new GameObject("SummaryItem");
        item.AddComponent<BoxCollider>();
        SolnonexIndexedLabel label = item.AddComponent<SolnonexIndexedLabel>();
        label.indexMesh = UiChild(item.transform, "Index").AddComponent<TextMesh>();
        label.labelMesh = UiChild(item.transform, "Label").AddComponent<TextMesh>();
        item.AddComponent<SolnonexScrollable>();
        item.AddComponent<TriggerBehaviour>().eventKey = "";
        return item;
    }
}
