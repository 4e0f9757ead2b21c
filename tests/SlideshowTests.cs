using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Slideshows placed on a page as a bundle holds them (the 3D one with its image and thumbnail
/// scroll containers, arrows, swipe receiver and markers; the UI one with its thumbnail buttons,
/// markers and side buttons) on the page the start opened, driven by touch through its camera, by
/// clicks and by their timer.
/// </summary>
public class SlideshowTests : EngineTest
{
    private readonly List<string> exceptions;

    public SlideshowTests()
    {
        // Exceptions are recorded from construction on, so the page load is checked as well.
        exceptions = RecordLog(LogType.Exception);
        // Each test gets a freshly opened page.
        OpenPage();
    }

    [Fact]
    public void ArrowsAndSwipesChangeTheShownImageAndWrapWhenLooping()
    {
        SlideshowComponent show = BuildSlideshow(3);
        List<string> log = new List<string>();
        show.changedToNextEvent += (s, e) => log.Add("next");
        show.changedToPreviousEvent += (s, e) => log.Add("previous");
        // selectedItem is 1-based, while listImages and listMarkers are 0-based.
        Assert.Equal(1, show.selectedItem);
        Assert.True(show.listImages[0].gameObject.activeSelf);

        Tap(RightArrow);
        Assert.Equal(2, show.selectedItem);
        Assert.True(show.listImages[1].gameObject.activeSelf);
        Assert.False(show.listImages[0].gameObject.activeSelf);
        Assert.Same(show.markerOnTexture, show.listMarkers[1].texture);
        Assert.Same(show.markerOffTexture, show.listMarkers[0].texture);

        Swipe(PageToScreen(new Vector2(60, 0)), PageToScreen(new Vector2(-60, 0)), 3); // to the left: next
        Assert.Equal(3, show.selectedItem);
        Tap(RightArrow); // past the last one it loops to the first
        Assert.Equal(1, show.selectedItem);
        Tap(LeftArrow); // and before the first one to the last
        Assert.Equal(3, show.selectedItem);
        Assert.True(show.listImages[2].gameObject.activeSelf);
        // One event each for the arrow, the swipe and the wrap forward, then one for the wrap
        // back.
        Assert.Equal(new[] { "next", "next", "next", "previous" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ArrowsStepOnFromATappedThumbnail()
    {
        SlideshowComponent show = BuildSlideshow(3);
        List<string> log = new List<string>();
        show.changedToNextEvent += (s, e) => log.Add("next");
        show.changedToPreviousEvent += (s, e) => log.Add("previous");

        // A thumbnail tap selects its image directly and raises neither next nor previous.
        TapOnPage(show.listThumbnails[2]);
        Assert.Equal(3, show.selectedItem);
        Assert.True(show.listImages[2].gameObject.activeSelf);
        Frames(30); // the strip scrolls to the tapped thumbnail
        Tap(LeftArrow);
        Assert.Equal(2, show.selectedItem);
        TapOnPage(show.listThumbnails[2]);
        Frames(30);
        Tap(RightArrow); // past the last one it loops to the first
        Assert.Equal(1, show.selectedItem);
        Assert.True(show.listImages[0].gameObject.activeSelf);
        // Only the two arrow taps are logged.
        Assert.Equal(new[] { "previous", "next" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void WithoutLoopTheSlideshowStopsAtItsLastImage()
    {
        SlideshowComponent show = BuildSlideshow(2);
        show.loop = false;
        int next = 0;
        show.changedToNextEvent += (s, e) => next++;

        Tap(RightArrow);
        Tap(RightArrow);
        Assert.Equal(2, show.selectedItem);
        // The second tap, at the last image, neither moves the selection nor raises next.
        Assert.Equal(1, next);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void GoToImageShowsTheChosenImageWithItsMarkerAndRaisesChangedToN()
    {
        SlideshowComponent show = BuildSlideshow(3);
        List<string> raised = RecordEvents(show, SlideshowComponent.evChangedToN);

        show.GoToImage(3); // 1-based, as the trigger system passes it
        Assert.Equal(3, show.selectedItem);
        Assert.True(show.listImages[2].gameObject.activeSelf);
        Assert.False(show.listImages[0].gameObject.activeSelf);
        Assert.Same(show.markerOnTexture, show.listMarkers[2].texture);
        Assert.Same(show.markerOffTexture, show.listMarkers[0].texture);
        // GoToImage raises evChangedToN exactly once and raises nothing else.
        Assert.Equal(new[] { SlideshowComponent.evChangedToN }, raised);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void UISlideshowStepsByItsButtonsStopsAtTheEndsAndWrapsWhenSliding()
    {
        Sprite[] art = { Art(), Art(), Art() };
        GameObject root = OnPage("UI Slideshow");
        root.AddComponent<RectTransform>();
        root.AddComponent<BoxCollider>();
        UISlideShowComponent show = root.AddComponent<UISlideShowComponent>();
        show.mainImage = Child<Image>(root.transform, "Main");
        show.selectedMarker = Art();
        show.regularMarker = Art();
        for (int i = 0; i < art.Length; i++)
        {
            Button thumb = Child<Button>(root.transform, "Thumb " + i);
            thumb.gameObject.AddComponent<Image>().sprite = art[i];
            show.images.Add(thumb);
            show.markers.Add(Child<Image>(show.mainImage.transform, "Marker " + i));
        }
        show.prevButton = Child<Button>(root.transform, "Previous");
        show.nextButton = Child<Button>(root.transform, "Next");
        // The prefab's persistent listeners.
        show.prevButton.onClick.AddListener(show.SelectPrev);
        show.nextButton.onClick.AddListener(show.SelectNext);
        root.SetActive(true);
        Frames(1);
        Assert.Same(art[0], show.mainImage.sprite);

        Click(show.nextButton);
        Click(show.nextButton);
        Click(show.nextButton); // stops at the last one
        Assert.Same(art[2], show.mainImage.sprite);
        Assert.Same(show.selectedMarker, show.markers[2].sprite);
        Assert.Same(show.regularMarker, show.markers[1].sprite);
        // The first thumbnail is clicked so that the previous button starts at the first image.
        Click(show.images[0]);
        Click(show.prevButton); // stops at the first one
        Assert.Same(art[0], show.mainImage.sprite);

        Click(show.images[2]);
        // Auto slide is switched on only after the last image is selected, so the timer runs from
        // there.
        show.autoSlide = true;
        show.timeToSlide = 0.5f;
        Frames(31); // sliding on from the last one wraps to the first
        Assert.Same(art[0], show.mainImage.sprite);
        Assert.Same(show.selectedMarker, show.markers[0].sprite);
        Assert.Same(show.regularMarker, show.markers[2].sprite);
        Assert.Empty(exceptions);
    }

    // ---- page set-up -------------------------------------------------------------------------

    private static Vector2 LeftArrow { get { return PageToScreen(new Vector2(-160, 0)); } }
    private static Vector2 RightArrow { get { return PageToScreen(new Vector2(160, 0)); } }

    /// <summary>
    /// The slideshow prefab with count items as the editor leaves them: image 200x100 at the
    /// centre, arrows at x = -160 / +160, thumbnails (100 wide strip) below, markers above.
    /// </summary>
    private static SlideshowComponent BuildSlideshow(int count)
    {
        GameObject root = OnPage("Slideshow");
        SlideshowComponent show = root.AddComponent<SlideshowComponent>();
        show.imageBackground = Quad(root.transform, "Image Background");
        show.thumbnailBackground = Quad(root.transform, "Thumbnail Background");
        show.imageDescription = Quad(root.transform, "Description");
        show.arrowLeft = Arrow(root.transform, "Left", -160);
        show.arrowRight = Arrow(root.transform, "Right", 160);

        show.containerImage = Child(root.transform, "Image Container");
        GameObject images = Child(show.containerImage.transform, "Images");
        images.AddComponent<MaskWindow>();
        // The collider matches imageBackgroundSize (200 × 100), so a swipe anywhere on the image
        // reaches the flick gesture.
        images.AddComponent<BoxCollider>().size = new Vector3(200, 100, 1);
        images.AddComponent<TouchScript.Gestures.Simple.SimpleFlickGesture>();
        images.AddComponent<SolnonexScrollableContainer>();

        show.containerThumbnail = Child(root.transform, "Thumbnail Container");
        // Thumbnails sit 150 below the centre and markers 150 above, clear of the arrows at y = 0.
        show.containerThumbnail.transform.localPosition = new Vector3(0, -150, 0);
        GameObject thumbs = Child(show.containerThumbnail.transform, "Thumbnails");
        thumbs.AddComponent<MaskWindow>();
        thumbs.AddComponent<SolnonexScrollableContainer>();

        show.containerMarker = Child(root.transform, "Marker Container");
        show.containerMarker.transform.localPosition = new Vector3(0, 150, 0);

        show.markerOnTexture = new Texture2D(2, 2);
        show.markerOffTexture = new Texture2D(2, 2);
        show.imageBackgroundSize = new Vector2(200, 100);
        show.thumbnailBackgroundSize = new Vector2(300, 100);
        for (int i = 0; i < count; i++)
        {
            ImageComponent image = Image(images.transform, "Image " + i);
            // Images do not take touches themselves, so a touch on them goes to the swipe
            // receiver.
            image.touchableSelf = false;
            image.isRestrict = true;
            Image3D thumb = Quad(thumbs.transform, "Thumb " + i, true);
            thumb.Init(new Texture2D(10, 10), new UserData(10, 10, false));
            SolnonexScrollable scroll = thumb.gameObject.AddComponent<SolnonexScrollable>();
            // A thumbnail drag longer than 10 scrolls the strip horizontally; with WithoutSlide
            // activation, such a drag does not select.
            scroll.threshold = 10;
            scroll.type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
            thumb.gameObject.AddComponent<SolnonexButtonBase>().Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEndWithoutSlide;
            Quad(show.containerMarker.transform, "Marker " + i);
            // One entry per item keeps listDescriptions as long as the image list.
            show.listDescriptions.Add(null);
        }
        show.swipeOrientation = SlideshowComponent.SwipeOrientation.HORIZONTAL;
        root.SetActive(true);
        // Two frames let the component set up its lists and show item 1.
        Frames(2);
        return show;
    }

    private static Image3D Arrow(Transform parent, string name, float x)
    {
        Image3D arrow = Quad(parent, name, true);
        // At z = -10 the arrows lie in front of the image quads at z = 0, so a tap there hits the
        // arrow.
        arrow.transform.localPosition = new Vector3(x, 0, -10);
        arrow.originalSize = new Vector2(40, 40);
        arrow.gameObject.AddComponent<SolnonexButtonBase>().Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEnd;
        return arrow;
    }

    private static ImageComponent Image(Transform parent, string name)
    {
        ImageComponent image = AddImageComponent(Child(parent, name));
        image.mainImage.gameObject.AddComponent<SolnonexButtonBase>();
        image.SetTexture(new Texture2D(20, 10), new UserData(20, 10, false));
        return image;
    }
}
