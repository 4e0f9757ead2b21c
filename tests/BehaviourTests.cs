/*
 * Checks behaviours placed on a component of the opened page, one kind of behaviour per test. Each
 * test puts a host under an inactive page object and adds the behaviour with its fields set. It
 * records the behaviour's events through RecordEvents, then activates the page and steps frames or
 * feeds touches. Results are checked on the transform, the colour, the recorded URLs and the event
 * order. Timings assume about 30 frames per half second: a 0.5 s fade or move is half done after
 * 15 frames and finished within 40 to 45. The constructor opens a page and empties
 * Application.LastOpenedURL, and Dispose clears the current page before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Behaviours placed on a page's components as a bundle holds them, driven by the trigger
/// actions (FireAction, as TriggerBehaviour calls them), autotriggers, touch and time, on the page
/// the start opened, under its camera.
/// </summary>
public class BehaviourTests : EngineTest
{
    public BehaviourTests()
    {
        OpenPage();
        // LastOpenedURL is static, so it is emptied here to hold only what this test opens.
        Application.LastOpenedURL.Clear();
    }

    public override void Dispose()
    {
        // The current page is cleared before the base Dispose, so no page reference outlives the
        // test's objects.
        SetCurrentPage(null);
        base.Dispose();
    }

    [Fact]
    public void FadeInPlaysFromItsTransparencyToOpaqueAndRevertsBack()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        Image image = host.gameObject.AddComponent<Image>();
        FadeBehaviour fade = host.gameObject.AddComponent<FadeBehaviour>();
        fade.fadeType = FadeBehaviour.FadeType.IN;
        // Transparency 0 is the starting alpha, so the image is invisible from activation on,
        // before any fade is played.
        fade.transparency = 0f;
        fade.time = 0.5f;
        List<string> events = RecordEvents(fade, FadeBehaviour.evFadeStarted, FadeBehaviour.evFadeCompleted, FadeBehaviour.evFadeRevertCompleted);
        page.SetActive(true);
        Frames(1);
        Assert.Equal(0f, image.color.a);
        Assert.False(host.visibleSelf);

        fade.FireAction("Play Fade");
        // 15 frames is about half of the 0.5 s fade, so the alpha is strictly between its start
        // and its end.
        Frames(15);
        Assert.InRange(image.color.a, 0.05f, 0.95f);
        Frames(30);
        Assert.Equal(1f, image.color.a, 3);
        // Reaching full opacity also marks the host as visible.
        Assert.True(host.visibleSelf);
        Assert.Equal(new[] { "Fade Started", "Fade Completed" }, events);

        // Revert plays the fade backwards, ends at the starting alpha 0 and raises its own revert
        // event.
        fade.FireAction("Revert Fade");
        Frames(45);
        Assert.Equal(0f, image.color.a, 3);
        Assert.Equal("Fade Revert Completed", events.Last());
    }

    [Fact]
    public void FadeWithAutoPlayFadesInOnItsOwnWhenThePageOpens()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        Image image = host.gameObject.AddComponent<Image>();
        FadeBehaviour fade = host.gameObject.AddComponent<FadeBehaviour>();
        fade.fadeType = FadeBehaviour.FadeType.IN;
        fade.transparency = 0f;
        fade.time = 0.5f;
        fade.autoPlay = true;
        List<string> events = RecordEvents(fade, FadeBehaviour.evFadeStarted, FadeBehaviour.evFadeCompleted);
        // No action is fired and no first frame is stepped: autoPlay starts the fade as the page
        // becomes active, and 45 frames see it through.
        page.SetActive(true);

        Frames(45);
        Assert.Equal(1f, image.color.a, 3);
        Assert.True(host.visibleSelf);
        Assert.Equal(new[] { "Fade Started", "Fade Completed" }, events);
    }

    [Fact]
    public void ZoomSwitchScalesByItsFactorAndBack()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        // The zoom factor multiplies the host's own scale: 2 x 1.5 gives 3 on x and y, while z
        // stays 1 x 1.
        host.transform.localScale = new Vector3(2, 2, 1);
        ZoomBehaviour zoom = host.gameObject.AddComponent<ZoomBehaviour>();
        zoom.scale = new Vector3(1.5f, 1.5f, 1f);
        zoom.time = 0.5f;
        List<string> events = RecordEvents(zoom, ZoomBehaviour.evZoomInCompleted, ZoomBehaviour.evZoomOutCompleted);
        page.SetActive(true);
        Frames(1);

        zoom.FireAction("Zoom Switch");
        Frames(40);
        AssertNear(new Vector3(3, 3, 1), host.transform.localScale);
        // A second switch zooms back out to the scale it started from.
        zoom.FireAction("Zoom Switch");
        Frames(40);
        AssertNear(new Vector3(2, 2, 1), host.transform.localScale);
        Assert.Equal(new[] { "Zoom In Completed", "Zoom Out Completed" }, events);
    }

    [Fact]
    public void TranslationInStartsAtItsOffsetAndMovesToItsPlace()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        host.transform.localPosition = new Vector3(100, 50, 5);
        TranslationBehaviour move = host.gameObject.AddComponent<TranslationBehaviour>();
        move.offset = new Vector2(-300, 200);
        move.time = 0.5f;
        List<string> events = RecordEvents(move, TranslationBehaviour.evTransitionBegan, TranslationBehaviour.evTransitionEnded);
        page.SetActive(true);
        Frames(1);
        // On activation the host jumps to its offset: (-300, 200) replaces x and y rather than
        // being added to (100, 50), which would give (-200, 250), and z 5 is kept.
        AssertNear(new Vector3(-300, 200, 5), host.transform.localPosition);

        move.FireAction("Play Transition");
        Frames(40);
        // After the transition the host is back at the place it was given, (100, 50, 5).
        AssertNear(new Vector3(100, 50, 5), host.transform.localPosition);
        Assert.Equal(new[] { "Transition Began", "Transition Ended" }, events);

        move.FireAction("Revert Transition");
        Frames(40);
        AssertNear(new Vector3(-300, 200, 5), host.transform.localPosition);
    }

    [Fact]
    public void PathTranslationFollowsItsWaypointsFacingItsWay()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        PathTranslationBehaviour path = host.gameObject.AddComponent<PathTranslationBehaviour>();
        // Three waypoints straight up the y axis, at 100 and then at 300 units.
        path.waypointList.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(0, 100, 0), new Vector3(0, 300, 0) });
        path.time = 0.5f;
        List<string> events = RecordEvents(path, PathTranslationBehaviour.evTransitionBegan, PathTranslationBehaviour.evTransitionEnded);
        page.SetActive(true);
        Frames(1);

        path.FireAction("Play Transition");
        Frames(15);
        // Half way through, the host is strictly between the first and the last waypoint.
        Assert.InRange(host.transform.localPosition.y, 1f, 299f);
        // The front (right) turns to the way of travel: up.
        Assert.Equal(90f, host.transform.eulerAngles.z, 1);
        Frames(30);
        // After 45 frames in all, the 0.5 s path has ended at the last waypoint.
        AssertNear(new Vector3(0, 300, 0), host.transform.localPosition);
        Assert.Equal(new[] { "Transition Began", "Transition Ended" }, events);
    }

    [Fact]
    public void HintAppearsAfterItsDelaySwipesAndReturns()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        HintBehaviour hint = host.gameObject.AddComponent<HintBehaviour>();
        hint.interactionType = HintBehaviour.InteractionType.SWIPE;
        hint.orientation = HintBehaviour.Orientation.TORIGHT;
        hint.pos = new Vector2(10, 20);
        hint.size = new Vector2(50, 50);
        hint.delay = 2f;
        hint.time = 0.4f;
        hint.distance = 100f;
        page.SetActive(true);
        Frames(1);
        // The hint makes its own child quad named _interactionPoint under the host, and the quad
        // starts fully transparent.
        Transform quad = host.transform.Find("_interactionPoint");
        Material material = quad.GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(0f, material.color.a);

        float furthest = 0f, mostOpaque = 0f;
        // 160 frames, about 2.7 s, cover the 2 s delay and the 0.4 s swipe, with time left for the
        // point to return.
        for (int i = 0; i < 160; i++)
        {
            Frames(1);
            furthest = Math.Max(furthest, quad.localPosition.x);
            mostOpaque = Math.Max(mostOpaque, material.color.a);
        }
        // A swipe to the right moves the point by its distance from its x: 10 + 100 = 110.
        Assert.Equal(110f, furthest, 0);
        Assert.Equal(1f, mostOpaque, 2);
        // Afterwards the point is back at pos, at z -20, transparent again and scaled to size,
        // with z scale 1.
        AssertNear(new Vector3(10, 20, -20), quad.localPosition);
        Assert.Equal(0f, material.color.a, 2);
        AssertNear(new Vector3(50, 50, 1), quad.localScale);
    }

    [Fact]
    public void AnchorPlacesItsComponentAtTheScreenCornerAndSwapsSidesWhenTheDeviceTurns()
    {
        // The sample book's pages are 768x1024.
        Screen.orientation = ScreenOrientation.Portrait;
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        // The placement below uses half the group size: 100 wide gives 50 and 50 high gives 25.
        host.groupSize = new Vector2(100, 50);
        AnchorBehaviour anchor = host.gameObject.AddComponent<AnchorBehaviour>();
        // horizontalAnchor 1 and verticalAnchor -1 select the right and bottom edges, as the
        // bottom-right result shows.
        anchor.horizontalAnchor = 1;
        anchor.verticalAnchor = -1;
        anchor.horizontalMargin = 10;
        anchor.verticalMargin = 20;
        anchor.flag = true;
        page.SetActive(true);
        Frames(1);
        // Bottom right: 384 - 50 - 10, -(512 - 25 - 20).
        Assert.Equal(new Vector2(324, -467), host.position);

        // Turned to landscape while the screen stays portrait: turned -90, anchors and margins swap
        // (-384 + 50 + 20, -512 + 25 + 10).
        Input.SetDeviceOrientation(DeviceOrientation.LandscapeLeft);
        // One frame lets the behaviour react to the new device orientation; 270 degrees is the -90
        // turn.
        Frames(1);
        Assert.Equal(270f, host.rotation, 3);
        Assert.Equal(new Vector2(-314, -477), host.position);
    }

    [Fact]
    public void FollowTouchMovesItsComponentToTheTouch()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        host.pageNum = 1;
        FollowTouchBehaviour follow = host.gameObject.AddComponent<FollowTouchBehaviour>();
        List<string> events = RecordEvents(follow, "Follow Began", "Follow Ended", "Follow Reached");
        page.SetActive(true);
        Frames(1);

        // Touches are given in page coordinates through PageToScreen; the host must land on the
        // same point in world space, through the page's transform.
        Input.BeginTouch(0, PageToScreen(new Vector3(200, 100, 0)));
        Frames(1);
        AssertNear(page.transform.TransformPoint(new Vector3(200, 100, 0)), host.transform.position);
        Input.MoveTouch(0, PageToScreen(new Vector3(-100, -200, 0)));
        Frames(1);
        AssertNear(page.transform.TransformPoint(new Vector3(-100, -200, 0)), host.transform.position);
        // A move of only half a unit follows; across these moves Follow Reached is expected once,
        // between Began and Ended.
        Input.MoveTouch(0, PageToScreen(new Vector3(-99.5f, -200, 0)));
        Frames(1);
        Input.EndTouch(0);
        Frames(1);
        Assert.Equal(new[] { "Follow Began", "Follow Reached", "Follow Ended" }, events);
    }

    [Fact]
    public void WWWOpensItsEvaluatedUrlInTheWebPanelAndReportsItsStates()
    {
        GameObject page = OnPage("Content");
        GroupComponent host = Host(page);
        WWWBehaviour www = host.gameObject.AddComponent<WWWBehaviour>();
        // The URL has spaces around it and an ECHO expression; the opened address shows both the
        // trim and the expression replaced by 7.
        www.url = " https://example.org/lesson/{{ECHO[7]}} ";
        www.browserType = WWWBehaviour.BrowserType.WEBVIEW;
        List<string> events = RecordEvents(www, "WebView Load Began", "WebView Opened", "WebView Closed");
        page.SetActive(true);
        Frames(1);

        www.FireAction("Open URL");
        // The evaluated address is the only URL recorded.
        Assert.Equal(new[] { "https://example.org/lesson/7" }, Application.LastOpenedURL);
        www.FireAction("Close WebView");
        // Open URL raises Load Began and Opened, and Close WebView adds Closed.
        Assert.Equal(new[] { "WebView Load Began", "WebView Opened", "WebView Closed" }, events);
    }

    [Fact]
    public void DocumentOnAButtonCopiesItsBundledFileOnTouchAndOpensIt()
    {
        // The bundled name GuiaDoAluno.pdf differs from the authoring name; the copy in
        // persistentDataPath takes the authoring file name, Guia do aluno.pdf.
        string bundled = Path.Combine(Application.streamingAssetsPath, "document");
        Directory.CreateDirectory(bundled);
        File.WriteAllText(Path.Combine(bundled, "GuiaDoAluno.pdf"), "%PDF-1.4 guide");
        GameObject page = OnPage("Content");
        ButtonComponent button = Button(page);
        DocumentBehaviour document = button.gameObject.AddComponent<DocumentBehaviour>();
        // Only the file name of originalFilePath is used for the copy; the authoring folder is
        // dropped.
        document.originalFilePath = "C:/Authoring/Docs/Guia do aluno.pdf";
        document.autotriggerEventSource = new SuperTriggerDataSource { obj = button, key = "buttonPressedEvent", reflectionType = SuperTriggerReflectionType.EVENT };
        page.SetActive(true);
        Frames(2);

        // Tapping the page centre hits the button placed there, which raises buttonPressedEvent
        // and with it the document's autotrigger.
        Tap(PageToScreen(Vector3.zero));
        Frames(2);
        string copy = Path.Combine(Application.persistentDataPath, "Guia do aluno.pdf");
        Assert.Equal("%PDF-1.4 guide", File.ReadAllText(copy));
        // The opened URL joins persistentDataPath and the name with a forward slash, while the
        // file check above uses Path.Combine.
        Assert.Equal(new[] { Application.persistentDataPath + "/Guia do aluno.pdf" }, Application.LastOpenedURL);
    }

    [Fact]
    public void PunchOnAButtonPunchesItsScaleOnTouchAndSettles()
    {
        GameObject page = OnPage("Content");
        ButtonComponent button = Button(page);
        PunchBehaviour punch = button.gameObject.AddComponent<PunchBehaviour>();
        punch.amount = new Vector2(0.5f, 0.5f);
        punch.autotriggerEventSource = new SuperTriggerDataSource { obj = button, key = "buttonPressedEvent", reflectionType = SuperTriggerReflectionType.EVENT };
        List<string> events = RecordEvents(punch, "Animation Started", "Animation Completed");
        page.SetActive(true);
        Frames(2);

        Tap(PageToScreen(Vector3.zero));
        // largest starts at the rest scale of 1; with an amount of 0.5 the peak over 40 frames
        // must pass 1.2, and the scale must then settle back to one.
        float largest = 1f;
        for (int i = 0; i < 40; i++)
        {
            Frames(1);
            largest = Math.Max(largest, button.transform.localScale.x);
        }
        Assert.True(largest > 1.2f, "largest scale " + largest);
        AssertNear(Vector3.one, button.transform.localScale);
        Assert.Equal(new[] { "Animation Started", "Animation Completed" }, events);
    }

    [Fact]
    public void ViewShowsItsObjectOnlyInItsTaggedViewWhenTheViewTagIsSet()
    {
        // A teacher's note on the open page.
        GameObject note = OnPage("TeacherNote");
        note.AddComponent<GroupComponent>();
        ViewBehaviour view = note.AddComponent<ViewBehaviour>();
        view.viewTags = new List<string> { "teacher" };
        List<string> events = RecordEvents(view, ViewBehaviour.evViewActivated, ViewBehaviour.evViewDeactivated);
        // The note is active before any view tag is set.
        note.SetActive(true);

        // A tag outside viewTags hides the note and a listed tag shows it again, raising
        // Deactivated and then Activated.
        SystemActions.SetViewTag("student");
        Assert.False(note.activeSelf);
        SystemActions.SetViewTag("teacher");
        Assert.True(note.activeSelf);
        Assert.Equal(new[] { "View Deactivated", "View Activated" }, events);
    }

    // ---- helpers ------------------------------------------------------------------------------

    static GroupComponent Host(GameObject page)
    {
        // Every host is a child named Component of the page, so the page's activation also
        // activates it.
        return Child<GroupComponent>(page.transform, "Component");
    }

    /// <summary>A touchable 3D push button at the page centre.</summary>
    static ButtonComponent Button(GameObject page)
    {
        // The button sits at the page centre, 200 by 100 and in state ONE, which is where
        // Tap(PageToScreen(Vector3.zero)) lands.
        return Button3D(page.transform, Vector3.zero, ButtonComponent.States.ONE, new Vector2(200, 100));
    }
}
