using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J3: turning pages on the example start and its sample book (DEMO/PKG1/CH1/L1, pages 1 and 2),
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

    /// <summary>Copies the sample content with these Master.xml settings added, starts it and runs
    /// until the first page is open.</summary>
    void StartBook()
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
        ForgetPageZoom();
        Start.Build(content, Path.Combine(folder, "data"));
        Screen.SetSize(768, 1024);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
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
