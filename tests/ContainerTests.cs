/*
 * Places group, container, external module, leaflet, object strip, roll and scroll components on
 * the opened page. Each test fills their fields by hand, setting the private ones through
 * SetField, and activates the object. It then drives the component with taps, swipes, two-finger
 * pinches or FireAction with named actions. The assertions check the resulting positions and
 * scales, the order of raised events, and the lines the template modules write to the log. The
 * constructor records every log message before the page opens, so the log also holds anything
 * written during setup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Containers placed on the page the start opened, as a bundle places them, driven by
/// touch through the start's camera and by triggers.</summary>
public class ContainerTests : EngineTest
{
    /// <summary>
    /// Unfiltered log capture; the template container and module are checked through the text they
    /// write here.
    /// </summary>
    private readonly List<string> log;

    public ContainerTests()
    {
        log = RecordLog();
        OpenPage();
    }

    [Fact]
    public void HidingOrLockingAGroupHidesOrLocksWhatItHolds()
    {
        GameObject go = OnPage("Group");
        GroupComponent group = go.AddComponent<GroupComponent>();
        // The video sits under the group's wrapper, so the group's hide and lock actions reach it.
        VideoComponent video = AddFullscreenVideo(Child(Wrapper(group), "Video"), new Vector2(200, 150));
        List<int> access = new List<int>();
        // Collects every code the group reports; only the presence of 3 after the first frame is
        // checked.
        group.onAccessComponentEvent += a => access.Add(a);
        go.SetActive(true);
        int started = 0;
        video.videoStartedEvent += (s, e) => started++;
        Frames(1);
        Assert.Contains(3, access);

        // Hiding turns off the video background's renderer, and the tap that follows starts
        // nothing.
        group.FireAction("Hide Component");
        Assert.False(video.bgImage.GetComponent<Renderer>().enabled);
        TapOnPage(Vector2.zero);
        Assert.Equal(0, started);                          // hidden content takes no touch

        group.FireAction("Show Component");
        Assert.True(video.bgImage.GetComponent<Renderer>().enabled);
        TapOnPage(Vector2.zero);
        Assert.Equal(1, started);

        // Disabling touch leaves the video visible but still blocks the tap, so the start count
        // stays at 1.
        group.FireAction("Disable Component Touch");
        Assert.True(video.bgImage.GetComponent<Renderer>().enabled);
        TapOnPage(Vector2.zero);
        Assert.Equal(1, started);
    }

    [Fact]
    public void ContainerHandsTouchesAsWindowPointsToItsModuleAndListsItsActionsAndEvents()
    {
        GameObject go = OnPage("Container");
        ContainerComponent container = go.AddComponent<ContainerComponent>();
        container.imageView = Quad(go.transform, "ImageView");
        container.imageView.gameObject.AddComponent<BoxCollider>();
        GameObject rig = Child(go.transform, "Rig");
        // The rig holding the 3D camera and the module is moved far along x, away from the page
        // content.
        rig.transform.localPosition = new Vector3(10000, 0, 0);
        container.camera3D = new GameObject("Camera3D").AddComponent<Camera>();
        container.camera3D.transform.SetParent(rig.transform, false);
        container.camera3D.transform.localPosition = new Vector3(0, 0, -500);
        container.container3D = Child(rig.transform, "Container3D");
        // The template module is parented to container3D before activation, so the container finds
        // it at start.
        new GameObject("Module").AddComponent<TemplateContainerObject>().transform.SetParent(container.container3D.transform, false);
        int started = 0;
        container.eventsList["Just Started"] += (s, e) => started++;
        go.SetActive(true);
        Frames(1);
        Assert.Equal(1, started);
        Assert.Equal(-1500f, container.transform.position.z); // layer 0 (Reset), between the page and the camera

        // The asserted point fits a 512-unit view measured from its bottom-left corner: -128 lies
        // 128 from the left edge, giving 128/512 = 0.25, and +128 lies 384 above the bottom,
        // giving 384/512 = 0.75.
        TapOnPage(new Vector2(-128, 128));                  // a quarter in from the left, a quarter down
        Assert.Contains("Touch began on point (x, y) = (0.2500, 0.7500)", log);
        Assert.Contains("Touch ended on point (x, y) = (0.2500, 0.7500)", log);

        container.FireAction("My Action 2");
        Assert.Contains("Firing action \"My Action 2\"", log);
    }

    [Fact]
    public void ExternalModuleRunsInsideItsHostThroughTheHostsActionsAndEvents()
    {
        GameObject go = OnPage("ExternalModule");
        ExternalModuleComponent host = go.AddComponent<ExternalModuleComponent>();
        GameObject module = Child(go.transform, "Module");
        // The host and its manager are linked by hand before activation so that Just Started is
        // raised on the first frame.
        host.theObject = module;
        host.objectManager = module.AddComponent<TemplateExternalModule>();
        int started = 0;
        host.eventsList["Just Started"] += (s, e) => started++;
        go.SetActive(true);
        Frames(1);
        Assert.Equal(1, started);

        // Setting the host's windowSize carries through to the module's rectSize.
        host.windowSize = new Vector2(640, 480);
        Assert.Equal(new Vector2(640, 480), host.objectManager.rectSize);
        host.FireAction("My Action N");
        Assert.Contains("Firing action \"My Action N\"", log);
    }

    [Fact]
    public void TappingALeafletSlidesItOpenAndClosed()
    {
        GameObject go = OnPage("Leaflet");
        go.AddComponent<MaskWindow>();
        LeafletComponent leaflet = go.AddComponent<LeafletComponent>();
        leaflet.mainImage = Quad(go.transform, "Panel");
        leaflet.mainImage.currentSize = new Vector2(300, 200);
        leaflet.mainImage.gameObject.AddComponent<BoxCollider>();
        leaflet.mainImage.gameObject.AddComponent<SolnonexScrollable>();
        leaflet.mainImage.gameObject.AddComponent<SolnonexButtonBase>();
        leaflet.body = Child(leaflet.mainImage.transform, "Body");
        leaflet.body.AddComponent<BoxCollider>();
        leaflet.iconImage = Quad(go.transform, "Icon");
        leaflet.iconImage.gameObject.AddComponent<BoxCollider>();
        leaflet.iconImage.gameObject.AddComponent<SolnonexScrollable>();
        leaflet.iconImage.gameObject.AddComponent<SolnonexButtonBase>();
        // A 40-unit strip of the 300-wide panel stays on screen while it is parked.
        SetField(leaflet, "_offset", 40f);
        SetField(leaflet, "_oneTouch", true);
        List<string> events = new List<string>();
        leaflet.leafletOpenedEvent += (s, e) => events.Add("opened");
        leaflet.leafletClosedEvent += (s, e) => events.Add("closed");
        go.SetActive(true);
        Frames(1);
        float parked = leaflet.mainImage.transform.position.x;
        float edge = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x; // the screen's right edge
        // Parked centre = edge - 40 + 150: the panel's left edge sits 40 inside the screen edge,
        // and its centre is half the 300 width beyond that.
        Assert.Equal(edge - 40 + 150, parked, 1);                  // off the right edge, 40 showing

        // The tap at edge - 20 falls inside the 40-unit visible strip.
        TapOnPage(new Vector2(edge - 20, 0));
        Frames(30);
        Assert.Equal(new[] { "opened" }, events);
        Assert.True(leaflet.isOpened);
        Assert.Equal(parked - 259, leaflet.mainImage.transform.position.x, 1);   // slid in by its width less the strip

        // Once open, the panel's centre is at edge + 110 - 259 = edge - 149, so it spans about
        // edge - 299 to edge + 1 and this tap lands on it.
        TapOnPage(new Vector2(edge - 100, 0));
        Frames(30);
        Assert.Equal(new[] { "opened", "closed" }, events);
        Assert.Equal(parked, leaflet.mainImage.transform.position.x, 1);

        // The named action opens the leaflet without a touch.
        leaflet.FireAction("Open Leaflet");
        Frames(30);
        Assert.Equal(new[] { "opened", "closed", "opened" }, events);
    }

    [Fact]
    public void ObjectStripArrowMovesToTheNextItemAndLoopsBackAfterTheLast()
    {
        GameObject go = OnPage("ObjectStrip");
        go.AddComponent<MaskWindow>();
        ObjectStripComponent strip = go.AddComponent<ObjectStripComponent>();
        strip.containerObject = Child(go.transform, "Objects");
        strip.containerObject.AddComponent<SolnonexScrollableContainer>();
        strip.containerMarker = Child(go.transform, "Markers");
        for (int i = 0; i < 3; i++)
        {
            GameObject wrapper = Child(strip.containerObject.transform, "Item" + i);
            wrapper.AddComponent<BoxCollider>();
            wrapper.AddComponent<SolnonexScrollable>();
            // Each item is 280 wide, and a step of the strip moves the container by 300.
            NewSprite(wrapper.transform, new Vector2(280, 280));
            Quad(strip.containerMarker.transform, "Marker" + i);
        }
        strip.arrowLeft = QuadButton(go.transform, "ArrowLeft");
        strip.arrowRight = QuadButton(go.transform, "ArrowRight");
        SetField(strip, "_size", 1);                   // one item in view at a time
        Texture on = new Texture2D(2, 2), off = new Texture2D(2, 2);
        // The first texture marks the item in view and the second marks the others.
        SetField(strip, "_markersTexture", new Texture[] { on, off });
        List<string> events = new List<string>();
        List<int> access = new List<int>();
        strip.Event += (s, e) => events.Add("next");
        strip.changedToPreviousEvent += (s, e) => events.Add("previous");
        strip.reachedFirstObjectEvent += (s, e) => events.Add("first");
        strip.reachedLastObjectEvent += (s, e) => events.Add("last");
        strip.onAccessComponentEvent += a => access.Add(a);
        go.SetActive(true);
        Frames(1);
        Assert.Equal(250f, strip.arrowRight.transform.position.x, 1);   // half a slot and half the arrow spacing out

        TapOnPage(strip.arrowRight);
        Frames(30);
        Assert.Equal(new[] { "next" }, events);
        // One step to the right moves the container one 300-unit slot to the left.
        Assert.Equal(-300f, strip.containerObject.transform.localPosition.x, 1);
        Assert.Same(on, strip.listMarkers[1].texture);
        Assert.Same(off, strip.listMarkers[0].texture);

        TapOnPage(strip.arrowRight);
        Frames(30);
        // The second step reaches the third and last item, so the last event follows the next
        // event.
        Assert.Equal(new[] { "next", "next", "last" }, events);
        Assert.Contains(3, access);

        strip.FireAction("Next Object");                // looping: back to the first, not a step back
        Frames(30);
        Assert.Equal(new[] { "next", "next", "last", "first" }, events);
        // Wrapping to the first item puts the container back at 0.
        Assert.Equal(0f, strip.containerObject.transform.localPosition.x, 1);
    }

    [Theory]
    [InlineData(RollComponent.Pan.X_AXIS)]
    [InlineData(RollComponent.Pan.Y_AXIS)]
    public void RollStepsItsContentToEitherEndByMovesAndDragsAndSaysWhenItGetsThere(RollComponent.Pan pan)
    {
        bool across = pan == RollComponent.Pan.X_AXIS;
        GameObject go = OnPage("Roll");
        RollComponent roll = go.AddComponent<RollComponent>();
        roll.pan = pan;
        GameObject wrapper = Child(go.transform, "Wrapper");
        wrapper.AddComponent<BoxCollider>();
        wrapper.AddComponent<SolnonexScrollable>();
        // Content is three times the roll's 300 size along the pan axis, so the wrapper offset
        // ranges from 300 down to -300.
        SpriteAnimationComponent content = NewSprite(wrapper.transform, across ? new Vector2(900, 300) : new Vector2(300, 900));
        roll.baseObject = content;
        go.SetActive(true);
        Frames(1);
        List<string> events = RecordEvents(roll, "Reached End", "Reached Beginning");
        // The wrapper's offset along the pan axis, towards the end: 300 when the content's left (top)
        // edge is at the roll's left (top) edge, -300 when its right (bottom) edge is at the other.
        System.Func<float> offset = () => across ? wrapper.transform.localPosition.x : -wrapper.transform.localPosition.y;
        Assert.Equal(300f, offset());

        roll.FireAction("Move Next");
        // Each Move Next shifts the content by one roll size of 300.
        Assert.Equal(0f, offset());
        Assert.Empty(events);
        roll.FireAction("Move Next");
        Assert.Equal(-300f, offset());
        roll.FireAction("Move Next");
        // At the end another Move Next keeps the offset at -300 and raises Reached End only once.
        Assert.Equal(-300f, offset());
        Assert.Equal(new[] { "Reached End" }, events);            // once, on getting there
        roll.FireAction("Move Previous");
        Assert.Equal(0f, offset());
        // This second Move Previous brings the offset back to 300 and raises Reached Beginning.
        roll.FireAction("Move Previous");
        Assert.Equal(new[] { "Reached End", "Reached Beginning" }, events);

        // Dragged a roll size at a time (past half a step the content steps on): two to the end
        // and two back.
        Vector2 towardsEnd = across ? new Vector2(-1, 0) : new Vector2(0, 1);
        // Each swipe covers 350 page units towards the end, from -100 to 250, which is enough to
        // step the content 300 on, so two swipes go from 300 to -300.
        for (int i = 0; i < 2; i++)
            Swipe(PageToScreen(towardsEnd * -100), PageToScreen(towardsEnd * 250), 10);
        Assert.Equal(new[] { "Reached End", "Reached Beginning", "Reached End" }, events);
        // The reverse swipes cover 350 units from 100 to -250 and step the content back to the
        // beginning.
        for (int i = 0; i < 2; i++)
            Swipe(PageToScreen(towardsEnd * 100), PageToScreen(towardsEnd * -250), 10);
        Assert.Equal(new[] { "Reached End", "Reached Beginning", "Reached End", "Reached Beginning" }, events);
    }

    [Fact]
    public void PinchingInsideAScrollZoomsItsContentWithinItsLimits()
    {
        GameObject go = OnPage("Scroll");
        go.AddComponent<BoxCollider>();
        ScrollComponent scroll = go.AddComponent<ScrollComponent>();
        scroll.mainRect = UiChild<RectTransform>(go.transform, "MainRect");
        scroll.mainRect.sizeDelta = new Vector2(300, 300);
        scroll.scrollRect = scroll.mainRect.gameObject.AddComponent<ScrollRect>();
        scroll.viewport = UiChild<RectTransform>(scroll.mainRect, "Viewport");
        scroll.viewport.gameObject.AddComponent<Image>();
        scroll.scrollRect.horizontalScrollbar = UiChild<Scrollbar>(scroll.mainRect, "HorizontalBar");
        scroll.scrollRect.verticalScrollbar = UiChild<Scrollbar>(scroll.mainRect, "VerticalBar");
        RectTransform content = UiChild<RectTransform>(scroll.viewport, "Content");
        content.gameObject.AddComponent<Image>();
        // The content field is private, so it is set by reflection.
        SetField(scroll, "content", content);
        scroll.baseObject = NewSprite(content, new Vector2(600, 600));
        go.SetActive(true);
        Frames(1);

        // The two touches start 100 pixels apart and spread to 140, a gain of 40 that gives a
        // scale of 3 and a zoom of (3 - 1) / (8 - 1) = 2/7.
        Vector2 centre = PageToScreen(Vector2.zero);
        Input.BeginTouch(0, centre + new Vector2(-50, 0));
        Input.BeginTouch(1, centre + new Vector2(50, 0));
        Frames(1);
        Input.MoveTouch(0, centre + new Vector2(-70, 0));   // fingers spread by 40 pixels
        Input.MoveTouch(1, centre + new Vector2(70, 0));
        Frames(1);
        Assert.Equal(3f, content.localScale.x, 3);           // 40 * 0.05 added to a scale of 1
        Assert.Equal(2f / 7f, scroll.zoom, 3);               // on the 1..8 range
        Assert.False(scroll.scrollRect.enabled);             // no panning while pinching
        Input.EndTouch(0);
        Input.EndTouch(1);
        // The scroll rect is enabled again only after both fingers lift and frames have run.
        Frames(2);
        Assert.True(scroll.scrollRect.enabled);

        scroll.FireAction("Set Zoom to Max");
        // The maximum zoom sets the content scale to the top of the range, 8.
        Assert.Equal(8f, content.localScale.x, 3);
    }

    // ---- page setup ----

    private static SpriteAnimationComponent NewSprite(Transform parent, Vector2 size)
    {
        // Adds a SpriteAnimationComponent child named Content, with an Image quad of the given
        // size as its mainImage.
        SpriteAnimationComponent sprite = Child<SpriteAnimationComponent>(parent, "Content");
        sprite.mainImage = Quad(sprite.transform, "Image");
        sprite.mainImage.currentSize = size;
        return sprite;
    }
}
