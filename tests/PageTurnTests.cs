using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Turning pages on the example start and its sample book (DEMO/PKG1/CH1/L1, pages 1 and 2),
/// with a copy of its content whose Master.xml turns on keyboard navigation, border taps and zoom.
/// Screen 768x1024 showing the 768x1024 page.
/// </summary>
public class PageTurnTests : EngineTest
{
    public override void Dispose()
    {
        base.Dispose();
        ForgetPageZoom();
    }

    /// <summary>What a book with keyboard navigation, border taps and zoom adds to the sample
    /// Master.xml (the sample navigates vertically and swipes with one finger).</summary>
    static readonly string[] Settings =
    {
        "<KeyboardNavigationActive>True</KeyboardNavigationActive>", "<MinDistanceToNextPage>0.3</MinDistanceToNextPage>",
        "<FlickMaxTime>0.4</FlickMaxTime>", "<FlickMinDistance>0.7</FlickMinDistance>", "<UsesZoom>True</UsesZoom>",
        "<ZoomPinchThreshold>2</ZoomPinchThreshold>", "<MaxZoom>4</MaxZoom>", "<DoubleTapZoomIn>True</DoubleTapZoomIn>",
        "<DoubleTapZoomMultiplier>2</DoubleTapZoomMultiplier>", "<DoubleTapZoomRadius>1</DoubleTapZoomRadius>",
        "<BorderTapMode>Sides</BorderTapMode>", "<BorderTapScreenPercentage>0.1</BorderTapScreenPercentage>",
    };

    [Fact]
    public void ArrowKeysTurnToTheNextPageAndBack()
    {
        StartBook();

        int since = Start.PageChanges.Count;
        Key(KeyCode.DownArrow);
        Assert.True(Start.RunUntilOpen(SecondPage, 300, since));
        Assert.Equal(SecondPage, AppController.CurrentLocation);

        since = Start.PageChanges.Count;
        Key(KeyCode.UpArrow);
        Assert.True(Start.RunUntilOpen(FirstPage, 300, since));
        Assert.Contains("CLOSE " + SecondPage, Start.PageChanges.Skip(since));
    }

    [Fact]
    public void ASwipeUpTurnsToTheNextPageAndASwipeDownBack()
    {
        StartBook();

        int since = Start.PageChanges.Count;
        Swipe(new Vector2(384, 300), new Vector2(384, 900), 12);
        Assert.True(Start.RunUntilOpen(SecondPage, 300, since));

        since = Start.PageChanges.Count;
        Swipe(new Vector2(384, 800), new Vector2(384, 200), 12);
        Assert.True(Start.RunUntilOpen(FirstPage, 300, since));
    }

    [Fact]
    public void OnADeviceWithACommaDecimalMarkOnlyATapWithinTheBottomBorderTurnsThePage()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            StartBook();

            // The bottom border is the lowest 10% of the screen, 102 px.
            int since = Start.PageChanges.Count;
            Tap(new Vector2(384, 300));
            Assert.False(Start.RunUntilOpen(SecondPage, 60, since));
            Tap(new Vector2(384, 80));
            Assert.True(Start.RunUntilOpen(SecondPage, 300, since));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ATapOnTheBottomBorderTurnsToTheNextPageAndOnTheTopBorderBack()
    {
        StartBook();

        // Within the 10% borders, clear of the closed HUD's 50-unit strips at the page edges.
        int since = Start.PageChanges.Count;
        Tap(new Vector2(384, 80));
        Assert.True(Start.RunUntilOpen(SecondPage, 300, since));

        Start.Run(30);
        since = Start.PageChanges.Count;
        Tap(new Vector2(384, 950));
        Assert.True(Start.RunUntilOpen(FirstPage, 300, since));
    }

    [Fact]
    public void DoubleTapZoomsInAndBackOutAndAPinchZoomsByItsSpread()
    {
        StartBook();
        Camera camera = AppController.mainCameraInUse;
        Vector2 at = new Vector2(384, 512);

        Tap(at);
        Tap(at);
        Start.Run(30);
        Assert.Equal(256f, camera.orthographicSize, 1);
        Assert.True(PageZoomBehaviour.instance.IsZoomActive);

        Tap(at);
        Tap(at);
        Start.Run(30);
        Assert.Equal(512f, camera.orthographicSize, 1);
        Assert.False(PageZoomBehaviour.instance.IsZoomActive);

        // Two fingers 60 px apart spread to 240 px: a quarter of the size, the most MaxZoom allows.
        Input.BeginTouch(0, new Vector2(354, 512));
        Input.BeginTouch(1, new Vector2(414, 512));
        EngineHost.Step();
        for (int i = 1; i <= 6; i++)
        {
            Input.MoveTouch(0, new Vector2(354 - 15 * i, 512));
            Input.MoveTouch(1, new Vector2(414 + 15 * i, 512));
            EngineHost.Step();
        }
        Assert.Equal(128f, camera.orthographicSize, 1);
        Input.EndTouch(0);
        Input.EndTouch(1);
        Start.Run(2);
        Assert.True(PageZoomBehaviour.instance.IsZoomActive);
        Assert.Equal(FirstPage, AppController.CurrentLocation);
    }

    /// <summary>On the two-chapter book: Space turns the first page to its side page and back; the
    /// chapter keys (left and right on a vertical book) turn to the next chapter's cover, and the
    /// next page there is the first of a chapter with a master page, loaded from its own bundle, whose
    /// element stands once in front of the camera on the chapter's pages and goes with the chapter.</summary>
    [Fact]
    public void SpaceOpensTheSidePageAndTheArrowsTurnToTheChapterWithAMasterPage()
    {
        StartBook(twoChapters: true);

        int since = Start.PageChanges.Count;
        Key(KeyCode.Space);
        Assert.True(Start.RunUntilOpen(FirstPage + "S", 60, since));
        Assert.True(AppController.CurrentPage.SidePageTransform.gameObject.activeInHierarchy);
        Assert.False(AppController.CurrentPage.PageTransform.gameObject.activeInHierarchy);
        since = Start.PageChanges.Count;
        Key(KeyCode.Space);
        Assert.True(Start.RunUntilOpen(FirstPage, 60, since));

        since = Start.PageChanges.Count;
        Key(KeyCode.RightArrow);
        Assert.True(Start.RunUntilOpen("DEMO/PKG1/CH2/L3/cover", 300, since));
        since = Start.PageChanges.Count;
        Key(KeyCode.DownArrow);
        Assert.True(Start.RunUntilOpen("DEMO/PKG1/CH2/L3/1", 300, since));
        Assert.Equal("PageH", AppController.CurrentChapter.data.chapter.masterPage.PagePrefab.name);
        AssertMasterElementInView();
        since = Start.PageChanges.Count;
        Key(KeyCode.DownArrow);
        Assert.True(Start.RunUntilOpen("DEMO/PKG1/CH2/L3/2", 300, since));
        AssertMasterElementInView();

        since = Start.PageChanges.Count;
        Assert.True(AppController.instance.OpenLocation(FirstPage));
        Assert.True(Start.RunUntilOpen(FirstPage, 300, since));
        Assert.Empty(Object.FindObjectsOfType<MasterPageBehaviour>());
    }

    /// <summary>The master page's element is shown once, where the main camera sees it.</summary>
    static void AssertMasterElementInView()
    {
        Vector3 view = Camera.main.WorldToViewportPoint(Object.FindObjectsOfType<MasterPageBehaviour>().Single().transform.position);
        Assert.InRange(view.x, 0f, 1f);
        Assert.InRange(view.y, 0f, 1f);
        Assert.InRange(view.z, Camera.main.nearClipPlane, Camera.main.farClipPlane);
    }

    /// <summary>Copies the sample content with these Master.xml settings added (and, for a book of
    /// two chapters, its package XML replaced), starts it and runs until the first page is open.</summary>
    void StartBook(bool twoChapters = false)
    {
        string content = CopySampleContent(xml =>
        {
            foreach (string setting in Settings)
            {
                string name = setting.Substring(1, setting.IndexOf('>') - 1);
                int at = xml.IndexOf("<" + name + ">");
                xml = at >= 0
                    ? xml.Remove(at, xml.IndexOf("</" + name + ">") + name.Length + 3 - at).Insert(at, setting)
                    : xml.Replace("</Settings>", setting + "</Settings>");
            }
            return xml;
        });
        if (twoChapters) WriteTwoChapterBook(content);
        ForgetPageZoom();
        Start.Build(content, Path.Combine(folder, "data"));
        if (twoChapters) RegisterTwoChapterBundles();
        Screen.SetSize(768, 1024);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
    }

    /// <summary>The package of a book of two chapters: CH1 with lesson L1 (the sample's two pages,
    /// the first with a side page) and lesson L2 (one page), and CH2 with the master page MP and
    /// lesson L3 (two pages). Its package menu lists the chapters with the SimpleListMenuTemplate.</summary>
    const string TwoChapterPackageXml =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><Package prefix=\"PKG1\"><PackageHierarchy><Package name=\"Package\" depth=\"2\" data=\"name\" />"
        + "<Chapter name=\"Chapter\" depth=\"3\" data=\"name, id\" menuTemplate=\"SimpleListMenuTemplate\" />"
        + "<Content name=\"Content\" depth=\"4\" data=\"name\" /></PackageHierarchy>"
        + "<VirtualParents><VirtualParent>root</VirtualParent></VirtualParents><Data>"
        + "<Package prefix=\"PKG1\" name=\"Sample package\" buildmode=\"BuiltIn\">"
        + "<Chapter prefix=\"CH1\" name=\"Chapter 1\" id=\"1\">"
        + "<Content prefix=\"L1\" name=\"Lesson 1\"><Page id=\"1\"><SidePage /></Page><Page id=\"2\" /></Content>"
        + "<Content prefix=\"L2\" name=\"Lesson 2\"><Page id=\"1\" /></Content></Chapter>"
        + "<Chapter prefix=\"CH2\" name=\"Chapter 2\" id=\"2\" masterpage=\"MP\">"
        + "<Content prefix=\"L3\" name=\"Lesson 3\"><Page id=\"1\" /><Page id=\"2\" /></Content></Chapter>"
        + "</Package></Data></Package>";

    /// <summary>Replaces the package XML of a copy of the sample content with the two-chapter book's.</summary>
    internal static void WriteTwoChapterBook(string content)
    {
        File.WriteAllText(Path.Combine(content, "StreamingAssets", "Bundles", "PKG1.xml"), TwoChapterPackageXml);
    }

    /// <summary>The bundles the two-chapter book adds to the sample's (after Start.Build): the side
    /// page of L1 page 1 ("PageHTemp" with its Background), the pages of L2 and L3 ("PageV" with
    /// its background) and the master page ("PageH" with its camera and MASTER_BG, which holds its element).</summary>
    internal static void RegisterTwoChapterBundles()
    {
        string bundles = Application.streamingAssetsPath + "/Bundles/PKG1/";
        AssetBundle.Register(bundles + "L1_p1s.unity3d", EngineHost.BuildPrefab(() =>
        {
            GameObject side = new GameObject("PageHTemp");
            Child(side.transform, "Background").AddComponent<BoxCollider>();
            return side;
        }));
        RegisterPageBundle("PKG1/L2_p1", page => { });
        RegisterPageBundle("PKG1/L3_p1", page => { });
        RegisterPageBundle("PKG1/L3_p2", page => { });
        AssetBundle.Register(bundles + "MP_p1.unity3d", EngineHost.BuildPrefab(() =>
        {
            GameObject master = new GameObject("PageH");
            Child<MasterPageBehaviour>(Child(master.transform, "MASTER_BG").transform, "Element").masterPagePath = "PKG1/MP_p1";
            Child<Camera>(master.transform, "Camera");
            return master;
        }));
    }

    /// <summary>The page zoom is one object per process, made on first use: a fresh one for each start.</summary>
    static void ForgetPageZoom()
    {
        typeof(PageZoomBehaviour).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineHost.Step();
        Input.SetKey(key, false);
    }
}
