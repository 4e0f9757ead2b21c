/*
 * These tests drive screen-level components, either in a program started from copied sample
 * content or in components wired by hand after LoadMinimalMaster. The engine is advanced with
 * Frames, or with Steps, which runs EngineHost.Step a fixed number of times, so elapsed time
 * equals count times dt. Fields are assigned while the host object is inactive where activation
 * reads them. Assertions then check scenes, textures, layout values or callbacks after a known
 * amount of simulated time.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Screen saver, splash, version overlay, orientation and viewport, cover back button,
/// page-change fade and the time source.</summary>
public class ScreenTests : EngineTest
{
    /// <summary>From the start, with the screen saver on and its component on the app's object:
    /// idle time replaces the page scene with the screen saver's, and a click opens its location
    /// (with its argument) in a page scene built again.</summary>
    [Fact]
    public void ScreenSaverStartsAfterIdleTimeAndOpensItsLocationOnClick()
    {
        // The setting is inserted just before the closing Settings tag of the copied master.
        string content = CopySampleContent(master => master.Replace("</Settings>", "<ScreenSaverEnabled>true</ScreenSaverEnabled></Settings>"));
        Start.Build(content, Persistent);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        ScreenSaver.instance.openLocation = SecondPage + "?from=saver"; // the start's, after its default 120 s

        // 15 steps of 10 s is 150 s, past the 120 s idle time, but the held button means no idle
        // time builds up.
        Input.SetMouseButton(0, true); // a held button keeps the app awake
        Steps(15, 10f);
        Assert.NotEqual("ScreenSaver", SceneManager.GetActiveScene().name);
        Input.SetMouseButton(0, false);
        // After release, 130 s of idle time passes the 120 s limit.
        Steps(13, 10f);
        Assert.Equal("ScreenSaver", SceneManager.GetActiveScene().name);

        // The count is taken before the click, so RunUntilOpen only considers page changes made
        // after it.
        int since = Start.PageChanges.Count;
        Input.SetMouseButton(0, true);
        Steps(1, 0.1f);
        Input.SetMouseButton(0, false);
        // The query argument from=saver ends up in the system register from.
        Assert.Equal("saver", RegisterManager.LoadSystemRegister("from"));
        Assert.True(Start.RunUntilOpen(SecondPage, 600, since));
    }

    [Fact]
    public void SplashShowsEachTextureForItsPeriodShowsTheLogoThenCallsBack()
    {
        LoadMinimalMaster("<SplashscreenForeground>Light</SplashscreenForeground><PoweredByPosition>Right</PoweredByPosition>"
            + "<PoweredByAnimated>false</PoweredByAnimated>");
        GameObject root = UiChild(null, "Splash");
        UISplashScreen splash = root.AddComponent<UISplashScreen>();
        splash.canvasGroup = root.AddComponent<CanvasGroup>();
        GameObject image = UiChild(root.transform, "Image");
        splash.rawImage = image.AddComponent<RawImage>();
        splash.imageAspectFitter = image.AddComponent<AspectRatioFitter>();
        splash.PoweredByUnifyBottom = UiChild(root.transform, "Bottom").AddComponent<Image>();
        splash.PoweredByUnifyRight = UiChild(root.transform, "Right").AddComponent<Image>();
        splash.PoweredByUnifyFree = UiChild(root.transform, "Free").AddComponent<Image>();
        // A known width lets the right-hand logo's offset of -120 be checked.
        splash.PoweredByUnifyRight.rectTransform.sizeDelta = new Vector2(120f, 40f);
        Texture2D first = new Texture2D(4, 3), second = new Texture2D(2, 2);
        splash.splashTextures = new Texture[] { first, second };
        splash.showPeriod = 0.5f;
        Frames(1);
        Assert.Same(first, splash.rawImage.texture);
        // Before ShowSplashScreen, the first texture, 4x3, is already shown with aspect 4/3.
        Assert.Equal(4f / 3f, splash.imageAspectFitter.aspectRatio, 3);

        int calls = 0;
        splash.ShowSplashScreen(() => calls++);
        // 0.6 s is past the 0.5 s period, so the second texture, 2x2, is shown and the aspect
        // becomes 1.
        Steps(6, 0.1f);
        Assert.Same(second, splash.rawImage.texture);
        Assert.Equal(1f, splash.imageAspectFitter.aspectRatio, 3);
        Assert.True(splash.PoweredByUnifyRight.enabled && splash.PoweredByUnifyRight.sprite != null);
        Assert.False(splash.PoweredByUnifyBottom.enabled || splash.PoweredByUnifyFree.enabled);
        // The logo is shifted left by its own 120 width.
        Assert.Equal(new Vector2(-120f, 0f), splash.PoweredByUnifyRight.rectTransform.anchoredPosition);
        Assert.Equal(0, calls);
        // A further 0.7 s, 1.3 s in total, brings exactly one callback.
        Steps(7, 0.1f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void VersionOverlayShowsTheVersionsInItsCorner()
    {
        LoadMinimalMaster("<SplashscreenForeground>Light</SplashscreenForeground>");
        GameObject root = UiChild(null, "Persistent");
        // The object stays inactive until its fields are assigned.
        root.SetActive(false);
        UIPersistent overlay = root.AddComponent<UIPersistent>();
        overlay.canvasGroup = root.AddComponent<CanvasGroup>();
        GameObject versions = UiChild(root.transform, "Versions");
        overlay.verticalLayoutGroup = versions.AddComponent<VerticalLayoutGroup>();
        overlay.appVersionText = UiChild(versions.transform, "App").AddComponent<Text>();
        overlay.unifyVersionText = UiChild(versions.transform, "Unify").AddComponent<Text>();
        overlay.position = UIPersistent.Position.BOTTOM_RIGHT;
        overlay.positionOffset = new Vector2(10f, 20f);
        root.SetActive(true);
        Frames(1);

        // As AppController.Start hands them over from BuildInfo.
        overlay.appVersion = "1.2";
        overlay.appVersionPostfix = "beta";
        overlay.appBuildNumber = "45";

        // The format is v, the version, the postfix, then the build number in brackets.
        Assert.Equal("v1.2beta [45]", overlay.appVersionText.text);
        Assert.Equal("U" + AppController.UnifyVersion, overlay.unifyVersionText.text);
        Assert.Equal(UISplashScreen.LightColor, overlay.appVersionText.color);
        RectTransform corner = (RectTransform)versions.transform;
        Assert.Equal(new Vector2(1f, 0f), corner.anchorMin);
        // BOTTOM_RIGHT anchors at (1,0). The x offset of 10 is mirrored to -10 and y keeps 20.
        Assert.Equal(new Vector2(-10f, 20f), corner.anchoredPosition);
        Assert.Equal(TextAnchor.LowerRight, overlay.verticalLayoutGroup.childAlignment);
    }

    /// <summary>A portrait book with LetterBox started on a landscape screen: the page keeps its
    /// shape between bars from the first frame the camera is there.</summary>
    [Fact]
    public void APortraitBookWithLetterBoxStartsLetterboxedOnALandscapeScreen()
    {
        string content = CopySampleContent(master => master.Replace("</Settings>", "<LetterBox>True</LetterBox></Settings>"));
        Start.Build(content, Persistent);
        // The screen size is set after Build but before the page opens.
        Screen.SetSize(1024, 768);
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        Camera camera = Camera.main;

        // A portrait book allows only the two portrait orientations.
        Assert.True(Screen.autorotateToPortrait && Screen.autorotateToPortraitUpsideDown);
        Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight);
        Assert.Equal(0.5625f, camera.rect.width, 4);  // 768 * (768 / 1024) = 576 of 1024 pixels
        // The 0.4375 left over is split evenly: 0.21875 on each side centres the page.
        Assert.Equal(0.21875f, camera.rect.x, 4);
        // The bars are only at the sides; the full height is used.
        Assert.Equal(1f, camera.rect.height, 4);
        Assert.Equal(512f, camera.orthographicSize, 3);
    }

    [Fact]
    public void CoverBackButtonSitsInItsCornerAndGoesUp()
    {
        LoadMinimalMaster("<CoverBackBehaviour>SHOW</CoverBackBehaviour><CoverBackPosition>TOP_LEFT</CoverBackPosition>"
            + "<CoverBackOffset>(4.00, 6.00)</CoverBackOffset><BackNavigationActive>true</BackNavigationActive>");
        AppController controller = StartedAppController();
        // With no current location the app is at the top of the book, where back quits.
        controller.ClearCurrentLocation();
        GameObject panel = UiChild(null, "Panel");
        // Inactive, so parentPanel and the prefab are set before the component runs.
        GameObject host = Inactive("CoverBack");
        CoverBackButton cover = host.AddComponent<CoverBackButton>();
        cover.parentPanel = (RectTransform)panel.transform;
        // The 64x32 icon texture sets the button's size.
        cover.backButtonPrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject button = UiChild(null, "Back");
            UiChild(button.transform, "Icon").AddComponent<RawImage>().texture = new Texture2D(64, 32);
            return button;
        }).AddComponent<Button>();
        host.SetActive(true);

        Button back = panel.GetComponentInChildren<Button>();
        RectTransform rect = (RectTransform)back.transform;
        Assert.Equal(new Vector2(64f, 32f), rect.rect.size);
        Assert.Equal(new Vector2(0f, 1f), rect.anchorMin);
        // Anchored top-left: x is half the width, 32, plus offset 4; y is minus half the height,
        // -16, plus offset 6.
        Assert.Equal(new Vector2(32f + 4f, -16f + 6f), rect.anchoredPosition);

        back.onClick.Invoke(); // at the top of the book, back leaves the app
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void PageChangeFadeRisesToItsColourOverFramesAndFadesOut()
    {
        // Alpha 128 of 255, over a 0.5 s fade.
        LoadMinimalMaster("<PageChangeFadeColor>(255, 255, 255, 128)</PageChangeFadeColor><PageChangeFadeTime>0.5</PageChangeFadeTime>");
        // A main camera must exist before the fade controller is read.
        MainCamera();
        CameraFadeController fade = CameraFadeController.instance;
        Image background = fade.transform.Find("BackgroundImage").GetComponent<Image>();
        Assert.Equal(0f, background.color.a);

        fade.DoFade();
        // 0.25 s is halfway through the fade, so alpha is partial.
        Steps(5, 0.05f);
        float half = background.color.a;
        // 0.55 s is past 0.5, so alpha reaches 128/255, about 0.502.
        Steps(6, 0.05f);
        float full = background.color.a;
        // 0.7 s more brings alpha back to 0, while red stays 1 from the 255 channel.
        Steps(14, 0.05f);

        Assert.InRange(half, 0.1f, 0.4f);
        Assert.Equal(128f / 255f, full, 2);
        Assert.Equal(0f, background.color.a, 3);
        Assert.Equal(1f, background.color.r);
    }

    [Fact]
    public void TimeFallsBackToTheLocalClockWhenTheTimeServerIsOut()
    {
        StartedAppController(); // SetDiff asks the time server (unreachable here) through the AppController
        // Reachability is changed here and restored in finally so later tests are not affected.
        Application.SetInternetReachability(NetworkReachability.NotReachable);
        try
        {
            // Both clocks must be within 5 s of the local system time.
            Assert.InRange((TimeManager.GetUtcTime(true) - DateTime.UtcNow).TotalSeconds, -5, 5);
            Assert.InRange((TimeManager.GetTime(true) - DateTime.Now).TotalSeconds, -5, 5);
        }
        finally
        {
            Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        }
    }

    private static Camera MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        Camera camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        return camera;
    }

    private static void Steps(int count, float dt)
    {
        for (int i = 0; i < count; i++) EngineHost.Step(dt);
    }
}
