// The start: does the engine's part for the sample book in content/ (the Application paths, the
// Resources folder, the scenes the code loads, the page bundles and the objects the scene files
// held), then steps frames and prints the log. See README.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The shipped player loaded the first scene and its objects from the build; here Build does it.
/// Scenes (build indices in this order): "Loader" (AppController and what it finds on its object,
/// BundleCacheManager), "Login" (LoginController; AppController loads it additively as
/// loadedLevel + 1 after the splash) and "RuntimeScene" (NavController with its roots, CameraRoot,
/// SOLNONEX_Manager, CardboardManager, the HUD; AppController.OpenLocation loads it by name), then the scenes the
/// menus and the screen saver load by name (Menus.cs). Build only prepares; Run,
/// RunUntil and RunUntilOpen step the frames.
/// </summary>
public static partial class Start
{
    public const string LoaderScene = "Loader";
    public const string LoginScene = "Login";
    public const string RuntimeScene = "RuntimeScene";

    /// <summary>The sample book's bundles: one per page, built by the authoring editor as
    /// &lt;package&gt;/&lt;lesson&gt;_p&lt;n&gt;.unity3d holding the page prefab "PageV".</summary>
    static readonly string[][] PageBundles =
    {
        new[] { "PKG1/L1_p1", "Page one" },
        new[] { "PKG1/L1_p2", "Page two" },
    };

    /// <summary>Every PageChange the NavController raised, as "STATE location", oldest first.</summary>
    public static readonly List<string> PageChanges = new List<string>();

    /// <summary>content/ next to the program (copied there by the build).</summary>
    public static string DefaultContentFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "content"); }
    }

    static GameObject s_ChapterRoot, s_MasterRoot, s_ScreenShot, s_CardboardMain;

    /// <summary>
    /// Forgets any earlier run, points the Application paths and Resources at contentFolder
    /// (persistent data goes to persistentFolder, by default a new temporary folder), registers the
    /// page bundles and the scenes and queues the Loader scene, which the first frame loads.
    /// </summary>
    public static void Build(string contentFolder, string persistentFolder = null)
    {
        EngineHost.Reset();
        Resources.Clear();
        AssetBundle.Clear();
        PageChanges.Clear();

        string content = Path.GetFullPath(contentFolder);
        if (persistentFolder == null)
            persistentFolder = Path.Combine(Path.GetTempPath(), "unify-example", Guid.NewGuid().ToString("N"));
        Application.SetPaths(content, Path.Combine(content, "StreamingAssets"), persistentFolder, Path.Combine(persistentFolder, "Temp"));
        Resources.SetFolder(Path.Combine(content, "Resources"));

        foreach (string[] page in PageBundles)
            AssetBundle.Register(Application.streamingAssetsPath + "/Bundles/" + page[0] + ".unity3d", BuildPage(page[1]));

        s_ChapterRoot = EngineHost.BuildPrefab(BuildChapterRoot);
        s_MasterRoot = EngineHost.BuildPrefab(() => Add<PageMovementController>(new GameObject("MasterRoot")).gameObject);
        s_ScreenShot = EngineHost.BuildPrefab(() => Add<PageMovementBehaviour>(Quad("ScreenShot", null, true)).gameObject);
        s_CardboardMain = EngineHost.BuildPrefab(BuildCardboardMain);
        Resources.Register("DialogWindows/AlertDialog", EngineHost.BuildPrefab(BuildAlertDialog));
        RegisterServicePrefabs();
        RegisterPageArt();

        EngineHost.RegisterScene(LoaderScene, BuildLoaderScene);
        EngineHost.RegisterScene(LoginScene, BuildLoginScene);
        EngineHost.RegisterScene(RuntimeScene, BuildRuntimeScene);
        RegisterMenuScenes();
        SceneManager.LoadScene(LoaderScene);
    }

    /// <summary>Steps frames until Application.Quit or maxFrames; returns the frames run.</summary>
    public static int Run(int maxFrames)
    {
        return EngineHost.Run(maxFrames);
    }

    /// <summary>Steps frames until done() holds (checked before each frame), Application.Quit or
    /// maxFrames; returns done().</summary>
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done() && !EngineHost.QuitRequested; i++)
            EngineHost.Step();
        return done();
    }

    /// <summary>Steps until the NavController raised PageChange OPEN for location (after the
    /// PageChange entry at index since) and no page load holds navigation.</summary>
    public static bool RunUntilOpen(string location, int maxFrames, int since = 0)
    {
        return RunUntil(() => PageChanges.IndexOf("OPEN " + location, since) >= 0 && !AppController.instance.BlockOpenLocation, maxFrames);
    }

    /// <summary>AppController.OpenLocation(location), then RunUntilOpen; false when OpenLocation
    /// refused the location or the page did not open within maxFrames.</summary>
    public static bool Open(string location, int maxFrames)
    {
        int since = PageChanges.Count;
        return AppController.instance.OpenLocation(location) && RunUntilOpen(location, maxFrames, since);
    }

    // Parts of the scenes and Resources built in the other files of the start.
    static partial void RegisterServicePrefabs();
    static partial void RegisterPageArt();
    static partial void RegisterMenuScenes();
    static partial void BuildServices(GameObject app);
    static partial void BuildHud(GameObject camera);

    // ---- Scenes: the objects each scene file held, with the references it set -----------------

    static void BuildLoaderScene()
    {
        Console.WriteLine("[Start] scene " + LoaderScene);
        GameObject app = new GameObject("AppController");
        app.SetActive(false);
        Add<DownloadManager>(app);
        Add<BundleManager>(app);
        Add<MessageReceiver>(app);
        Add<MenuManager>(app);
        AppController controller = Add<AppController>(app);

        GameObject splashObject = UI("SplashScreen", app);
        UISplashScreen splash = Add<UISplashScreen>(splashObject);
        splash.canvasGroup = Add<CanvasGroup>(splashObject);
        GameObject splashImage = UI("Image", splashObject);
        splash.rawImage = Add<RawImage>(splashImage);
        splash.imageAspectFitter = Add<AspectRatioFitter>(splashImage);
        splash.PoweredByUnifyBottom = Add<Image>(UI("PoweredByBottom", splashObject));
        splash.PoweredByUnifyRight = Add<Image>(UI("PoweredByRight", splashObject));
        splash.PoweredByUnifyFree = Add<Image>(UI("PoweredByFree", splashObject));
        splash.splashTextures = new Texture[] { new Texture2D(4, 3) };
        controller.splashScreen = splash;

        GameObject persistentObject = UI("Persistent", app);
        UIPersistent persistent = Add<UIPersistent>(persistentObject);
        persistent.canvasGroup = Add<CanvasGroup>(persistentObject);
        GameObject versions = UI("Versions", persistentObject);
        persistent.verticalLayoutGroup = Add<VerticalLayoutGroup>(versions);
        persistent.appVersionText = Add<Text>(UI("AppVersion", versions));
        persistent.unifyVersionText = Add<Text>(UI("UnifyVersion", versions));
        controller.uiPersistent = persistent;

        GameObject eventSystem = new GameObject("EventSystem");
        eventSystem.transform.SetParent(app.transform, false);
        UICalibrator calibrator = Add<UICalibrator>(eventSystem);
        calibrator.sceneEventSystem = Add<EventSystem>(eventSystem);
        Add<StandaloneInputModule>(eventSystem);
        controller.uiCalibrator = calibrator;

        // Removes itself unless Master.xml enables it; its timer runs from the start.
        Add<ScreenSaver>(app).runTimmerOnStart = true;
        BuildServices(app);
        app.SetActive(true);
        Add<BundleCacheManager>(new GameObject("BundleCacheManager"));
    }

    static void BuildRuntimeScene()
    {
        Console.WriteLine("[Start] scene " + RuntimeScene);
        GameObject cameraRoot = new GameObject("CameraRoot");
        cameraRoot.tag = "CameraRoot";
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.SetParent(cameraRoot.transform, false);
        // In front of every layer depth (LayerManager: -50 to -2950) and seeing the pages at z 0.
        cameraObject.transform.localPosition = new Vector3(0f, 0f, -3000f);
        Camera camera = Add<Camera>(cameraObject);
        camera.farClipPlane = 6000f;
        camera.orthographic = true;
        camera.orthographicSize = MasterData.PageDimensions.y * 0.5f;
        Quad("LeftHideQuad", cameraRoot, false);
        Quad("RightHideQuad", cameraRoot, false);
        Quad("Background", cameraRoot, false);

        new GameObject("SOLNONEX_Manager");
        // The VR and 360 views set their rig up through the scene's CardboardManager (outside the
        // editor none is made for them).
        Add<CardboardManager>(new GameObject("CardboardManager")).cardboardMainPrefab = s_CardboardMain;

        GameObject navObject = new GameObject("NavController");
        navObject.SetActive(false);
        NavController nav = Add<NavController>(navObject);
        nav.chapterRootPrefab = s_ChapterRoot;
        nav.masterRootPrefab = s_MasterRoot;
        nav.screenShotPrefab = s_ScreenShot;
        nav.PageChange += OnPageChange;
        navObject.SetActive(true);
        // Built after the NavController, which the HUD's bars look for when they wake.
        BuildHud(cameraObject);
    }

    static void OnPageChange(object sender, PageChangeEventArgs e)
    {
        string entry = e.state + " " + e.Page.Location;
        PageChanges.Add(entry);
        string shown = string.Empty;
        if (e.state == PageChangeEventArgs.PageChangeState.OPEN && e.Page.PageTransform != null)
        {
            foreach (BaseComponent c in e.Page.PageTransform.GetComponentsInChildren<BaseComponent>(true))
            {
                TextComponent text = c as TextComponent;
                shown += (shown.Length == 0 ? " with " : ", ") + c.GetType().Name + " on '" + c.gameObject.name + "'"
                    + (text != null ? " \"" + text.labelMesh.text + "\"" : "") + (c.isActiveAndEnabled ? "" : " (inactive)");
            }
        }
        Console.WriteLine("[Start] PageChange " + entry + shown);
    }

    // ---- Prefabs (bundle and NavController assets) ------------------------------------------

    /// <summary>The page prefab "PageV": its background (PageMovementBehaviour) and two content
    /// components, a TextComponent and a ButtonComponent, each with the child meshes they use.</summary>
    static GameObject BuildPage(string title)
    {
        return EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            GameObject background = Quad("Background", page, true);
            Add<PageMovementBehaviour>(background);

            GameObject label = new GameObject("Title");
            label.transform.SetParent(page.transform, false);
            TextMesh labelMesh = TextChild(label);
            labelMesh.text = title;
            Image3D labelImage = ImageChild(label);
            Add<BoxCollider>(label);
            TextComponent text = Add<TextComponent>(label);
            text.labelMesh = labelMesh;
            text.mainImage = labelImage;

            GameObject buttonObject = new GameObject("NextButton");
            buttonObject.transform.SetParent(page.transform, false);
            buttonObject.transform.localPosition = new Vector3(0f, -300f, 0f);
            TextMesh buttonMesh = TextChild(buttonObject);
            buttonMesh.text = "Next";
            Image3D buttonImage = ImageChild(buttonObject);
            Add<BoxCollider>(buttonObject);
            ButtonComponent button = Add<ButtonComponent>(buttonObject);
            button.labelMesh = buttonMesh;
            button.mainImage = buttonImage;
            return page;
        });
    }

    /// <summary>Resources/DialogWindows/AlertDialog (PIDialogBox_Desktop, used by the licence and
    /// version gates): title, message and the button template the dialog clones per option.</summary>
    static GameObject BuildAlertDialog()
    {
        GameObject root = UI("AlertDialog", null);
        GameObject title = UI("Title", root), message = UI("Message", root), buttons = UI("Buttons", root);
        GameObject button = UI("Button", buttons), buttonText = UI("Text", button);
        Add<Canvas>(root);
        UIAlertDialog dialog = Add<UIAlertDialog>(root);
        dialog.titleText = Add<Text>(title);
        dialog.messageText = Add<Text>(message);
        dialog.buttonContainer = (RectTransform)buttons.transform;
        Add<Text>(buttonText);
        dialog.buttonBase = Add<Button>(button);
        return root;
    }

    /// <summary>Chapter root: the cover page object holding its background PageMovementBehaviour.</summary>
    static GameObject BuildChapterRoot()
    {
        GameObject root = new GameObject("ChapterRoot");
        GameObject cover = new GameObject("Cover");
        cover.transform.SetParent(root.transform, false);
        Add<PageMovementBehaviour>(Quad("Background", cover, true));
        return root;
    }

    /// <summary>The Cardboard stereo rig: its event handler, head and eyes.</summary>
    static GameObject BuildCardboardMain()
    {
        GameObject main = new GameObject("CardboardMain");
        Add<Cardboard>(main);
        Add<CardboardEventHandler>(main);
        GameObject head = new GameObject("Head");
        head.transform.SetParent(main.transform, false);
        Add<CardboardHead>(head);
        GameObject eyes = new GameObject("CbCamera");
        eyes.transform.SetParent(head.transform, false);
        Add<Camera>(eyes);
        foreach (string eye in new[] { "Main Camera Left", "Main Camera Right" })
        {
            GameObject go = new GameObject(eye);
            go.transform.SetParent(eyes.transform, false);
            Add<Camera>(go);
            Add<CardboardEye>(go);
        }
        return main;
    }

    // ---- Small helpers ------------------------------------------------------------------------

    static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    static GameObject UI(string name, GameObject parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    static Text Label(string name, GameObject parent)
    {
        return Add<Text>(UI(name, parent));
    }

    /// <summary>A textured quad (MeshFilter, MeshRenderer with a material), with a BoxCollider
    /// when touchable.</summary>
    static GameObject Quad(string name, GameObject parent, bool touchable)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        Add<MeshFilter>(go);
        Add<MeshRenderer>(go).sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        if (touchable) Add<BoxCollider>(go);
        return go;
    }

    static TextMesh TextChild(GameObject parent)
    {
        GameObject go = new GameObject("Text");
        go.transform.SetParent(parent.transform, false);
        Add<MeshRenderer>(go);
        return Add<TextMesh>(go);
    }

    static Image3D ImageChild(GameObject parent)
    {
        GameObject go = new GameObject("Image");
        go.transform.SetParent(parent.transform, false);
        Add<MeshFilter>(go);
        Add<MeshRenderer>(go);
        return Add<Image3D>(go);
    }
}

/// <summary>Runs the sample book: start-up to the start location, then the second page, back
/// to the first, and a location that doesn't exist. Arguments: [frame limit per step, default
/// 600] [content folder, default content/ beside the program]. Exit code 0 when all ran through.</summary>
public static class Program
{
    const string FirstPage = "DEMO/PKG1/CH1/L1/1";
    const string SecondPage = "DEMO/PKG1/CH1/L1/2";
    const string Missing = "DEMO/PKG1/CH9/L1/1";

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        Start.Build(args.Length > 1 ? args[1] : Start.DefaultContentFolder);

        Console.WriteLine("[Start] J1: running frames until the start location is open");
        if (!Start.RunUntilOpen(FirstPage, frames)) return Fail("the start location did not open");
        Console.WriteLine("[Start] started: version " + AppController.instance.appFullVersion + ", first run " + AppController.isApplicationFirstRun
            + ", licence status " + MasterData.LicenseStatus + ", alias first=" + AppController.instance.aliasMap["first"]);
        foreach (HierarchyNode root in HierarchyManager.instance.nodeTree.GetChildNodes(null)) PrintNode(root, "[Start] hierarchy: ");

        Console.WriteLine("[Start] J2: OpenLocation(\"" + SecondPage + "\")");
        if (!Start.Open(SecondPage, frames)) return Fail("the second page did not open");

        Console.WriteLine("[Start] J2: OpenLocation(\"" + FirstPage + "\")");
        if (!Start.Open(FirstPage, frames)) return Fail("the first page did not open again");

        Console.WriteLine("[Start] J2: OpenLocation(\"" + Missing + "\")");
        bool refused = !AppController.instance.OpenLocation(Missing);
        Start.Run(2);
        Console.WriteLine("[Start] " + (refused ? "refused" : "NOT refused") + "; current location: " + AppController.CurrentLocation);
        return refused ? 0 : Fail("a missing location was not refused");
    }

    static void PrintNode(HierarchyNode node, string indent)
    {
        string lesson = node.data.lesson == null ? "" : ", " + node.data.lesson.PageCount + " pages";
        Console.WriteLine(indent + node.uri[0] + " (" + node.description.type + lesson + ")");
        foreach (HierarchyNode child in HierarchyManager.instance.nodeTree.GetChildNodes(node)) PrintNode(child, indent + "  ");
    }

    static int Fail(string why)
    {
        Console.WriteLine("[Start] FAILED: " + why + (EngineHost.QuitRequested ? " (Application.Quit was called)" : ""));
        foreach (UIAlertDialog dialog in UnityEngine.Object.FindObjectsOfType<UIAlertDialog>())
            Console.WriteLine("[Start] dialog waiting: " + dialog.titleText.text + ": " + dialog.messageText.text);
        return 1;
    }
}
