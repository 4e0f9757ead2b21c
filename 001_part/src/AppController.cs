/*
 * Boots the runtime and routes navigation between pages. Start runs as a coroutine: it sets bundle
 * base paths per platform and loads the shared bundles. It then fetches and applies the master
 * XML, reads the BuildInfo resource to parse app and package XML into the hierarchy, and holds
 * start-up behind license and minimum-version dialogs. Finally it shows the splash screen and
 * enables the DownloadManager that Awake kept disabled. Navigation state lives in static Current*
 * properties: OpenLocation resolves them from a location string, and GoLocationUp walks back up
 * through them. RefreshViewport letterboxes the camera only once appControllerStarted is set, and
 * the external-scene methods swap RuntimeScene for a page's own scene and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using UnityEngine;
using UnityEngine.SceneManagement;

using TouchScript.Utils;

/// <summary>
/// Start marks this GameObject DontDestroyOnLoad, so the instance and the LocationOpen subscribers
/// persist across the RuntimeScene and external-scene loads it triggers. CloseExternalScene spares
/// only objects under its root.
/// </summary>
public class AppController : MonoBehaviour
{
    #region SDK related
    public static readonly string UnifyVersion = "2.0-rc8";
    public static readonly string UnifyURLScheme = "unify";
    #endregion

    /// <summary>
    /// Backing delegate for LocationOpen. OpenLocation raises it with BEFOREOPEN after
    /// CurrentChapter and CurrentPackage are set but before the lesson and page are chosen. It
    /// raises it again with OPENED once the new page is current, unless that page is an INDEX page.
    /// </summary>
    private EventHandler<LocationOpenEventArgs> LocationOpenInvoker;

    public event EventHandler<LocationOpenEventArgs> LocationOpen
    {
        add { LocationOpenInvoker += value; }
        remove { LocationOpenInvoker -= value; }
    }

    #region Self Instantiation
    private static AppController _instance    = null;
    /// <summary>
    /// Returns null in edit mode outside play. Otherwise the first access finds the controller with
    /// FindObjectOfType and caches it. That lookup is the only place the static hierarchyManager
    /// field is assigned, so code reading hierarchyManager depends on instance having been read at
    /// least once. If no controller is found, _instance stays null and the search repeats on the
    /// next access.
    /// </summary>
    public static AppController instance
    {
        get {
            if (Application.isEditor && !Application.isPlaying)
            {
                return null;
            }
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(AppController)) as AppController;
                hierarchyManager = HierarchyManager.instance;
            }
            return _instance;
        }
    }
    #endregion

    #region Device Display Variables

    /// <summary>
    /// This is the camera RefreshViewport letterboxes. It is taken from Camera.main on the first
    /// RefreshViewport pass that gets past its guards, and Update keeps calling RefreshViewport
    /// while it is still null.
    /// </summary>
    public static Camera m_sCameraInUse = null;
    #endregion

    #region Platform info variables
    /// <summary>
    /// Base URL for bundle and XML fetches. Start sets it per platform, and
    /// GetAndParseNotebookHeader later switches it between the built-in and persistent-storage
    /// paths according to the package's build mode.
    /// </summary>
    public static string m_sBundleBasePath;
    /// <summary>
    /// Copy of the platform path made in Start, kept so the built-in path can be restored after a
    /// downloaded package has switched m_sBundleBasePath.
    /// </summary>
    public static string m_sBuiltInBundleBasePath;
    public static string m_sPersistentStorageBundleBasePath;
    public static List<Subject> m_sSubjectsUsed;

    public static bool IsScormActive = false;
    #endregion

    #region Orientation State Switch
    /// <summary>
    /// Autorotation flags saved by ForceDeviceOrientation and written back by
    /// ResetDeviceOrientation; they are only read while orientationIsForced is true.
    /// </summary>
    private static bool lastAutorotateToPortrait = false;
    private static bool lastAutorotateToPortraitUpsideDown = false;
    private static bool lastAutorotateToLandscapeLeft = false;
    private static bool lastAutorotateToLandscapeRight = false;
    private static bool lastNavControllerAutoRotation = false;
    #endregion

    /// <summary>
    /// First gate checked by GoLocationUp; EnableBackButton sets it.
    /// </summary>
    private static bool backButtonEnabled = true;

    #region Handle Web->Editor->DeviceApp launcher Variables
    /// <summary>
    /// Start location. OpenApplicationStartLocation prefers it when it resolves to a node.
    /// GoLocationUp treats it as the top level: Back at this location quits the app, and Back from
    /// anywhere else returns here.
    /// </summary>
    public string m_OpenLocation = "";
    /// <summary>
    /// Together with m_LoadedAsset, this is how LoadAssetBundle passes its request to
    /// DownloadBundle and gets the result back; null selects the bundle's main asset.
    /// </summary>
    public string m_AssetName = "";
    public UnityEngine.Object m_LoadedAsset;
    public bool appControllerStarted = false;

    public UISplashScreen splashScreen;
    #endregion

    public UIPersistent uiPersistent;
    public UICalibrator uiCalibrator;

    #region Generic bundle manager variables
    private WWW m_NotebookBundle;
    private XmlDocument m_XmlNotebookDoc;
    #endregion

    #region Download Manager
    /// <summary>
    /// Awake finds or adds this and keeps it disabled until Start finishes, so its Unity update
    /// callbacks stay off while the master XML and BuildInfo are processed.
    /// </summary>
    [HideInInspector] public DownloadManager downloadManager = null;
    #endregion

    #region Asynchronous scene load member
    private AsyncOperation m_ExternalSceneAsync;
    #endregion

    #region Version comparison variables
    /// <summary>
    /// Parsed app XML from GetAndParseAppXml. pkgXmlDocs holds each package XML keyed by its file
    /// name without extension, and a later package with the same prefix replaces the earlier one.
    /// </summary>
    public XmlDocument appXmlDoc;
    public Dictionary<string, XmlDocument> pkgXmlDocs;
    /// <summary>
    /// Rebuilt from the Alias resource on each Start. It is null until then and empty when the
    /// resource is missing.
    /// </summary>
    public Dictionary<string, string> aliasMap = null;
    /// <summary>
    /// Ignore-whitespace pattern: "digits" takes the leading dotted numbers and "fix" the rest.
    /// For example, "2.0-rc8" gives digits "2.0" and fix "-rc8", and "3.1.4 beta" gives
    /// digits "3.1.4" and fix "beta" once trimmed.
    /// </summary>
    public static readonly string VersionPattern = @"^(?<digits> (\d+ \.?)+) (?<fix> .*)";
    /// <summary>
    /// Built in Start from VersionPattern. ParseAppVersion and ParseMasterVersion use it, so they
    /// can only run after that point.
    /// </summary>
    public Regex versionRegex;

    private string _appFullVersion = "";
    public string appFullVersion { get { return _appFullVersion; } }

    private string _appVersion = "";
    public string appVersion { get { return _appVersion; } }

    private string _appVersionPostfix = "";
    public string appVersionPostfix { get { return _appVersionPostfix; } }

    private string _appVersionFix = "";
    public string appVersionFix { get { return _appVersionFix; } }

    private string _appBuildNumber = "";
    public string appBuildNumber { get { return _appBuildNumber; } }

    /// <summary>
    /// Digits and remainder of MasterData.MinimumVersionRequired, filled by ParseMasterVersion.
    /// They stay empty when that value doesn't match the pattern, and an empty masterVersion never
    /// counts as greater than the app version.
    /// </summary>
    public string masterVersion = "";
    public string masterVersionFix = "";
    #endregion

    #region HierarchyManager-related
    public enum IOSStatusBarStyle
    {
        Default = 0,
        Opaque = 1,
        Translucent = 2
    };

    public enum OSStatusBar
    {
        None,
        iOS,
        Android,
        Both
    }

    public static HierarchyManager hierarchyManager = null;
    public static string currentAppPrefix;

    public NodeDescriptionMap appDescriptionMap;
    #endregion

    #region Relevant data
    /// <summary>
    /// Navigation state. OpenLocation and GetAndParseNotebookHeader set these, and
    /// ClearCurrentLocation resets the Current* entries other than CurrentApp. CurrentApp is set
    /// from BuildInfo's App line.
    /// </summary>
    public static HierarchyNode CurrentApp { get; private set; }
    public static HierarchyNode CurrentPackage { get; private set; }
    public static HierarchyNode LastPackage { get; private set; }
    public static Subject CurrentSubject { get; private set; }
    public static Subject LastSubject { get; private set; }
    public static int CurrentFront { get; private set; }
    public static int LastFront { get; private set; }
    public static HierarchyNode CurrentChapter { get; private set; }
    public static HierarchyNode LastChapter { get; private set; }
    public static Lesson CurrentLesson { get; private set; }
    public static Lesson LastLesson { get; private set; }
    public static Page CurrentPage { get; private set; }
    public static Page LastPage { get; private set; }
    /// <summary>
    /// The location text of the last successful open; UpdateCurrentLocation can resync it from
    /// CurrentPage. OpenLocation returns early when asked for this same location, unless the
    /// current page is an INDEX page.
    /// </summary>
    public static string CurrentLocation { get; private set; }
    public static bool RunningExternalScene { get; private set; }
    public static Page CurrentMasterPage { get; set; }
    public static bool isApplicationFirstRun { get; private set; }
    public static bool isApplicationVersionFirstRun { get; private set; }
    /// <summary>
    /// Public switch that makes GoLocationUp do nothing; OpenLocation clears it each time it
    /// finishes opening a page.
    /// </summary>
    public static bool lockLocationUp = false;
    #endregion

    #region Setup Variables for Virtual Container 
    #region horizontal setup (Notebook View)
    public static readonly int ChaptersToShow = 3;
    public static readonly int LessonsToShow = 1;
    public static readonly int HorizontalPageXSpace = 1800;
    #endregion

    #region Shared Bundle info
    public static readonly string SharedDllsAssetBundleName = "shared_dlls.unity3d";
    public static readonly string SharedImaxAssetsAssetBundleName = "shared_imax_assets.unity3d";
    /// <summary>
    /// Platforms that never load the shared bundles; a base path containing 'iOS' skips them too.
    /// </summary>
    public static RuntimePlatform[] BadPlatforms = new RuntimePlatform[] { RuntimePlatform.IPhonePlayer };
    #endregion

    #region Flasher scene info
    public static readonly string FlashScenePath = "Assets/Unify/Scenes/Flasher.unity";
    #endregion

    #region Generic Editor Setup Functions
    public static int VerticalHeight { get { return (int)(MasterData.PageDimensions.y); } }
    public static int HorizontalHeight { get { return (int)(MasterData.SidePageDimensions.y); } }

    public static float DefaultVerticalAspect { get { return (MasterData.PageDimensions.x / (float)(VerticalHeight)); } }
    public static float DefaultHorizontalAspect { get { return (MasterData.SidePageDimensions.x / (float)(HorizontalHeight)); } }

    /// <summary>
    /// Width is rebuilt as height times aspect and rounded, which gives the configured width
    /// against a truncated height. For a 768.4 x 1024 page: height 1024, aspect about 0.7504, width
    /// 768.
    /// </summary>
    public static int VerticalWidth { get { return Mathf.RoundToInt(VerticalHeight * DefaultVerticalAspect); } }
    public static int HorizontalWidth { get { return Mathf.RoundToInt(HorizontalHeight * DefaultHorizontalAspect); } }
    #endregion

    /// <summary>
    /// Target sizes RefreshViewport fits into the screen: portrait from PageDimensions, landscape
    /// from SidePageDimensions.
    /// </summary>
    public static Vector2 CameraVerticalSize { get { return new Vector2(VerticalWidth, VerticalHeight); } }
    public static Vector2 CameraHorizontalSize { get { return new Vector2(HorizontalWidth, HorizontalHeight); } }

    #region Misc
    public static XmlDocument NotebookXml { get { return instance.m_XmlNotebookDoc; } }
    /// <summary>
    /// When true, OpenLocation stops before opening chapter or content pages, but it still opens
    /// menu nodes because the menu branch returns first. OpenNotebook, ClearCurrentLocation and
    /// GoLocationUp reset it to false.
    /// </summary>
    public bool BlockOpenLocation { get; set; }

    #endregion

    /// <summary>
    /// Lookup order: the Camera.main that Update captured, then the lesson controller's camera,
    /// then the current Camera.main.
    /// </summary>
    public static Camera mainCameraInUse
    {
        get {
            if (sceneMainCamera != null)
            {
                return sceneMainCamera;
            }
            else if (LessonAppController.instance != null && LessonAppController.instance.mainCameraInUse != null)
            {
                return LessonAppController.instance.mainCameraInUse;
            }
            else
            {
                return Camera.main;
            }
        }
    }

    /// <summary>
    /// Captured by Update and kept while that camera object lives. A destroyed Unity object
    /// compares equal to null, so a new Camera.main is captured after a scene change.
    /// </summary>
    private static Camera sceneMainCamera = null;
    /// <summary>
    /// True between ForceDeviceOrientation and ResetDeviceOrientation. While it is set,
    /// RefreshViewport does nothing and Update won't auto-close an external scene.
    /// </summary>
    public static bool orientationIsForced { get; private set; }

    #endregion

    /// <summary>
    /// Searches the children, inactive ones included, for a DownloadManager and adds one to this
    /// object if none exists. It then disables it; Start enables it again near its end.
    /// </summary>
    void Awake()
    {
        downloadManager = GetComponentsInChildren<DownloadManager>(true).FirstOrDefault();
        if (downloadManager == null)
        {
            UnifyDebugger.LogError("AppController: DownloadManager not found, adding one");
            downloadManager = gameObject.AddComponent<DownloadManager>();
        }

        if (downloadManager == null)
        {
            UnifyDebugger.LogError("AppController: DownloadManager not found, tried to add another but failed as well. Run to the hills!");
            return;
        }

        downloadManager.enabled = false;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // Start is a coroutine, and each yield below lets frames pass while downloads complete. An
        // early yield break (empty master XML, or quitting) skips everything after it, leaving
        // appControllerStarted false and the DownloadManager disabled.
        TimeManager.SetDiff();
        UnifyDebugger.Log("AppController.Start()");
        appControllerStarted = false;
        TextManager.LoadLanguage(SystemLanguage.Portuguese.ToString());

        // ExplicitCapture makes only the named groups capture, and IgnorePatternWhitespace lets
        // VersionPattern contain spaces for layout.
        RegexOptions options = RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture;
        versionRegex = new Regex(VersionPattern, options);

        // Clears Unity's asset bundle cache on every start.
        Caching.CleanCache();

        // Keeps this object through the level loads triggered later by the splash callback,
        // OpenLocation and the external-scene methods.
        DontDestroyOnLoad(gameObject);

        BlockOpenLocation = false;

        CurrentLocation = string.Empty;

        #region OS-specific Bundle messaging
        if (Application.isEditor)
        {
            UnifyDebugger.Log("AppController: AppController running in UnityEditor");
            // The loader file is consumed: it is read once and then deleted. A later run without
            // the loader gets the warning and no base path from the file.
            if(File.Exists(@"BundleBasePathForLoader"))
            {
                m_sBundleBasePath = IDEFileUtil.ReadAllText(@"BundleBasePathForLoader");
                File.Delete(@"BundleBasePathForLoader");
            }
            else
            {
                UnifyDebugger.LogWarning("Para melhor compatibilidade, inicie o aplicativo a partir da opcao Tools/Run From Loader");
            }

            m_sPersistentStorageBundleBasePath = @"file:///" + Application.persistentDataPath + @"/";
        }
        else if (Application.isWebPlayer)
        {
            UnifyDebugger.Log("AppController: AppController running in Web");
            m_sBundleBasePath = Application.dataPath + "/StreamingAssets/Bundles/";
        } 
        else
        {
            UnifyDebugger.Log("AppController: AppController running in Mobile");
            if (Application.platform == RuntimePlatform.Android)
            {
                m_sBundleBasePath = Application.streamingAssetsPath + "/Bundles/";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_sBundleBasePath = @"file://" + Application.streamingAssetsPath + "/Bundles/";
            }
            else
            {
                m_sBundleBasePath = @"file://" + Application.streamingAssetsPath + "/Bundles/";
            }

            m_sPersistentStorageBundleBasePath = @"file://" + Application.persistentDataPath + @"/";
        }
        #endregion

        #region Assetbundle base path info loggings
        UnifyDebugger.Log("AppController: Using AssetBundlePath = " + m_sBundleBasePath);
        // Saved before any package switches m_sBundleBasePath; GetAndParseNotebookHeader restores
        // it for built-in packages.
        m_sBuiltInBundleBasePath = m_sBundleBasePath;

        if (!string.IsNullOrEmpty(m_sPersistentStorageBundleBasePath))
        {
            UnifyDebugger.Log("AppController: Using PersistentStorageBundleBasePath = " + m_sPersistentStorageBundleBasePath);
        }
        #endregion

        #region Get shared bundles
        bool skipSharedBundles = false;
        // When not skipped, the two shared bundles are fetched one after the other, and a failure
        // of either is only logged.
        if (!string.IsNullOrEmpty(m_sBundleBasePath) && m_sBundleBasePath.Contains("iOS"))
        {
            skipSharedBundles = true;
            UnifyDebugger.Log("AppController: Skipping shared bundle loading because bundle base path contains 'iOS'");
        }

        skipSharedBundles = skipSharedBundles || BadPlatforms.Any(b => b == Application.platform);

        if (!skipSharedBundles)
        {
            #region SharedDLLS bundle
            WWW sharedBundleDLLs = new WWW(m_sBundleBasePath + SharedDllsAssetBundleName);
            yield return sharedBundleDLLs;

            if (string.IsNullOrEmpty(sharedBundleDLLs.error))
            {
                UnityEngine.Object[] dllObjs = sharedBundleDLLs.assetBundle.LoadAllAssets(typeof(TextAsset));
            }
            else
            {
                UnifyDebugger.Log("AppController: Error while retrieving shared dll bundle");
            }
            #endregion

            #region SharedIMAX bundle
            WWW sharedBundleIMax = new WWW(m_sBundleBasePath + SharedImaxAssetsAssetBundleName);
            yield return sharedBundleIMax;

            if (string.IsNullOrEmpty(sharedBundleIMax.error))
            {
                UnityEngine.Object[] imaxAssetsObjs = sharedBundleIMax.assetBundle.LoadAllAssets();
            }
            else
            {
                UnifyDebugger.Log("AppController: Error while retrieving shared imax assets bundle");
            }
            #endregion
        } 
        else
        {
            UnifyDebugger.Log("AppController: shared bundle loading skipped");
        }
        #endregion

        #region Invoking the DownloadManager to get MasterXML and process it OFFLINE
        UnifyDebugger.Log("AppController: Invoking DownloadManager to retrieve MasterXML contents (Offline)");
        // Waits for the DownloadManager coroutine, which leaves its result in MasterXmlContents.
        yield return StartCoroutine(downloadManager.RetrieveMasterXMLContent());
        UnifyDebugger.Log("AppController: Finished retrieving Master contents");

        // Without master XML, Start ends here.
        if (string.IsNullOrEmpty(downloadManager.MasterXmlContents))
        {
            UnifyDebugger.LogError("FATAL ERROR: MasterXML content is null or empty");
            yield break;
        }

        UnifyDebugger.Log("AppController: Invoking LoadMasterXml from MasterData");

        MasterData.calledFromEditor = false;
        MasterData.LoadMasterXml(downloadManager.MasterXmlContents);

        // The remote master is tried only outside the web player and when the loaded master names
        // a remote URL. ParseMasterVersion runs after this step finishes, so it reads MasterData
        // as it stands afterwards.
        if (!Application.isWebPlayer && !string.IsNullOrEmpty(MasterData.m_sRemoteUrl))
        {
            UnifyDebugger.Log("AppController: Master URL exists: trying to fetch new content information");

            yield return StartCoroutine(downloadManager.DownloadAndLoadRemoteMasterIfExists());
        }
        else
        {
            UnifyDebugger.Log("AppController: Will not try to download new Master/RemoteNotebooks because URL does not exist or is in WebPlayer or marked to not downloadmaster on start");
        }

        #region Minimum version enforcing
        // Fills masterVersion and masterVersionFix. They are compared with the app version further
        // down, once BuildInfo has supplied that version.
        ParseMasterVersion(MasterData.MinimumVersionRequired);
        #endregion
        #endregion


        #region Device Sleeptimeout handling
        // A configured timeout of 0 means the screen never sleeps; any other value goes to
        // Screen.sleepTimeout unchanged.
        if (MasterData.DeviceSleepTimeout != 0)
        {
            Screen.sleepTimeout = MasterData.DeviceSleepTimeout;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        UnifyDebugger.Log("AppController: Using sleepTimeout = " + (Screen.sleepTimeout == SleepTimeout.NeverSleep ? "NeverSleep" : Screen.sleepTimeout.ToString()));
        #endregion


        #region BuildInfo fetch via Resources folder
        // The hierarchy is cleared so the App and Pkg lines below rebuild it. Lines are handled in
        // file order, and each XML fetch finishes before the next line is read.
        HierarchyManager.instance.Clear();

        TextAsset buildInfo = Resources.Load(@"BuildInfo", typeof(TextAsset)) as TextAsset;
        if (buildInfo != null)
        {
            StringReader reader = new StringReader(buildInfo.text);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                #region Current App and XML
                // Each key is removed with Replace, which strips every occurrence in the line and
                // not only the prefix. 'VersionPostfix:' does not start with 'Version:', so those
                // two keys never collide.
                if (line.StartsWith("App:"))
                {
                    string appPrefix = line.Replace("App:", "");
                    currentAppPrefix = appPrefix;
                    MasterData.m_sCurrentBook = MasterData.GetBookByPrefix(appPrefix);

                    string appXmlPath = m_sBundleBasePath + appPrefix + ".xml";

                    UnifyDebugger.Log("Opening APP(" + appXmlPath + ") for parsing");

                    // Builds the app-level nodes, then picks the top-level node whose prefix
                    // matches. CurrentApp is null when the app XML fails or has no such node.
                    yield return StartCoroutine(GetAndParseAppXml(appXmlPath));

                    CurrentApp = hierarchyManager.nodeTree.GetChildNodes(null).Where(n => n.data.prefix == currentAppPrefix).FirstOrDefault();
                }
                #endregion

                #region Loaded package bundle and XML
                else if (line.StartsWith("Pkg:"))
                {
                    // The file name comes straight from the line: 'Pkg:math1' reads math1.xml
                    // under the current base path, and math1 is also the key stored in pkgXmlDocs.
                    string packageXmlPath = m_sBundleBasePath + line.Replace("Pkg:", "") + ".xml";
                    UnifyDebugger.Log("Opening PKG(" + packageXmlPath + ") for parsing");

                    yield return StartCoroutine(GetAndParsePackageXml(packageXmlPath));
                }
                #endregion

                #region Download package
                else if (line.StartsWith("DownloadPkg:"))
                {
                    string pkgPrefix = line.Replace("DownloadPkg:", "");
                    UnifyDebugger.Log("Adding PKG(" + pkgPrefix + ") to DownloadManager");
                    // Only hands the prefix to the DownloadManager, which stays disabled until
                    // Start ends.
                    downloadManager.IncludeDownloadPackage(pkgPrefix);
                }
                #endregion

                #region App version
                else if (line.StartsWith("Version:"))
                {
                    string version = line.Replace("Version:", "");
                    UnifyDebugger.Log("App version: " + version);

                    // ParseAppVersion splits the text into _appVersion and _appVersionFix, which
                    // the update check and the first-run key use. The full text is kept separately
                    // for display.
                    ParseAppVersion(version);

                    _appFullVersion = version;
                    uiPersistent.appVersion = version;
                }
                else if (line.StartsWith("VersionPostfix:"))
                {
                    string versionPostfix = line.Replace("VersionPostfix:", "");
                    UnifyDebugger.Log("App version postfix: " + versionPostfix);

                    _appVersionPostfix = versionPostfix;
                    uiPersistent.appVersionPostfix = versionPostfix;
                }
                else if (line.StartsWith("BuildNumber:"))
                {
                    string buildNumber = line.Replace("BuildNumber:", "");
                    UnifyDebugger.Log("App build number: " + buildNumber);

                    uiPersistent.appBuildNumber = buildNumber;
                    _appBuildNumber = buildNumber;
                }
                else if (line.StartsWith("Timestamp:"))
                {
                    string timestampStr = line.Replace("Timestamp:", "");
                    UnifyDebugger.Log("BuildInfo timestamp: " + timestampStr);
                    DateTime timestamp = DateTime.Parse(timestampStr);
                }
                else if (line.StartsWith("UnityVersion:"))
                {
                    string unityVersion = line.Replace("UnityVersion:", "");
                    UnifyDebugger.Log("BuildInfo unityVersion: " + unityVersion);
                }
                else if (line.StartsWith("MachineName:"))
                {
                    string machineName = line.Replace("MachineName:", "");
                    UnifyDebugger.Log("BuildInfo machineName: " + machineName);
                }
                else if (line.StartsWith("UserName:"))
                {
                    string userName = line.Replace("UserName:", "");
                    UnifyDebugger.Log("BuildInfo userName: " + userName);
                }
                #endregion
                else
                {
                    UnifyDebugger.Log("Found unrecognized BuildInfo entry: '" + line + "', ignoring");
                }
            }
            reader.Close();
        }
        else
        {
            // Without BuildInfo no app or package XML is parsed and the version fields stay empty,
            // but Start carries on.
            UnifyDebugger.LogError("BuildInfo file not found, runtime does not know what to do...");
        }
        #endregion

        // block keeps the coroutine in the wait loop until a dialog callback clears it. quit,
        // copied from shouldQuit in that callback, decides whether the app exits. A negative
        // status is an error that quits after OK, so -3 prefixes the body with 'Error 3: '. A
        // positive status is a warning.
        bool block = false;
        bool quit = false;
        bool shouldQuit = false;
        if (MasterData.LicenseStatus != 0)
        {
            bool showDialog = true;

            block = true;
            string messageTitle = MasterData.LicenseStatusMessageTitle;
            string messageBody = MasterData.LicenseStatusMessageBody;
            string messageButton = "OK";
            if (MasterData.LicenseStatus < 0)
            {
                shouldQuit = true;

                if (string.IsNullOrEmpty(messageTitle))
                {
                    messageTitle = "Invalid License";
                }
                if (string.IsNullOrEmpty(messageBody))
                {
                    messageBody = "The license for this software is invalid. Application will quit.";
                }
                messageBody = "Error " + Mathf.Abs(MasterData.LicenseStatus).ToString() + ": " + messageBody;
            }
            else
            {
                shouldQuit = false;
                
                if (string.IsNullOrEmpty(messageTitle))
                {
                    messageTitle = "Warning";
                }
                if (string.IsNullOrEmpty(messageBody))
                {
                    // A warning with no body shows nothing and doesn't hold start-up.
                    showDialog = false;
                    block = false;
                }
            }

            if (showDialog)
            {
                PIDialogBox dialogBox = PlatformManagerFactory.GetDialogBox();
                dialogBox.ShowAlertDialogWithSingleButton(messageTitle, messageBody, messageButton, (action) =>
                {
                    block = false;
                    quit = shouldQuit;
                });
            }

            Debug.Log("Nondefault license status: " + MasterData.LicenseStatus.ToString());
        }
        // The coroutine spins once per frame until the dialog callback clears block.
        while (block)
        {
            yield return new WaitForEndOfFrame();
        }
        // The app quits one second after the callback, and the coroutine ends, so nothing further
        // runs.
        if (quit)
        {
            yield return new WaitForSeconds(1f);
            Application.Quit();
            yield break;
        }

        string applicationDownloadURL;
        string buttonDownload;
        // Prompts only when the master's minimum digits are strictly greater than the app digits;
        // suffixes such as '-rc8' take no part. A required update offers only the download button,
        // which opens the URL and then quits.
        if (IsVersionGreater(masterVersion, _appVersion))
        {
            block = true;
            applicationDownloadURL = MasterData.ApplicationDownloadURL;
            string messageTitle = MasterData.ApplicationDownloadMessageTitle;
            string messageBody = MasterData.ApplicationDownloadMessageBody;
            buttonDownload = MasterData.ApplicationDownloadMessageButtonDownload;
            string buttonLater = MasterData.ApplicationDownloadMessageButtonLater;

            PIDialogBox dialogBox = PlatformManagerFactory.GetDialogBox();
            if (MasterData.UpdateRequired)
            {
                dialogBox.ShowAlertDialogWithSingleButton(messageTitle, messageBody, buttonDownload, (action) =>
                {
                    Application.OpenURL(applicationDownloadURL);
                    block = false;
                    quit = true;
                });
            }
            else
            {
                // In the optional update, "Download" opens the URL; either button closes the dialog
                // and start-up continues.
                dialogBox.ShowAlertDialogWithMultipleButtons(messageTitle, messageBody, new string[] { buttonDownload, buttonLater }, (action) =>
                {
                    if (action == buttonDownload)
                    {
                        Application.OpenURL(applicationDownloadURL);
                    }
                    block = false;
                });
            }
        }
        // Same wait and quit handling as for the license dialog, reusing block and quit.
        while (block)
        {
            yield return new WaitForEndOfFrame();
        }
        if (quit)
        {
            yield return new WaitForSeconds(1f);
            Application.Quit();
            yield break;
        }


        #region First run and new version check
        // An absent stored value marks the very first run. A stored value that differs from digits
        // plus remainder marks the first run of this version and is then overwritten. For
        // '2.0-rc8' the stored text is '2.0-rc8'; for '3.1.4 beta' it is '3.1.4beta', with the
        // space dropped by the trims.
        string appVersionFull = PlayerPrefs.GetString("AppController.appVersionFull", "");
        if (string.IsNullOrEmpty(appVersionFull))
        {
            isApplicationFirstRun = true;
        }

        if (_appVersion + _appVersionFix != appVersionFull)
        {
            isApplicationVersionFirstRun = true;
            PlayerPrefs.SetString("AppController.appVersionFull", _appVersion + _appVersionFix);
            PlayerPrefs.Save();
        }
        #endregion


        #region Alias management
        TextAsset aliasFile = Resources.Load(@"Alias", typeof(TextAsset)) as TextAsset;
        // The map is replaced on every start and left empty when the resource is missing.
        aliasMap = new Dictionary<string, string>();
        if (aliasFile != null)
        {
            StringReader reader = new StringReader(aliasFile.text);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] aliasPair = line.Split('=');
                // A line without '=', such as a blank one, is skipped, and a repeated key keeps
                // its last value. Text after a second '=' is dropped.
                if (aliasPair.Length < 2) continue;
                aliasMap[aliasPair[0]] = aliasPair[1];
            }
            reader.Close();
        }
        else
        {
            UnifyDebugger.Log("Alias file not found");
        }
        #endregion

        // Applies the master orientation now that MasterData is loaded. The RefreshViewport call
        // inside it still returns early, because appControllerStarted becomes true only further
        // down.
        RefreshOrientation();

        #region Splash screen management
        // The splash is skipped under SCORM or when MasterData.runtimeExceptionFound is set.
        // Otherwise the next scene in build order loads additively once the splash finishes.
        if (!IsScormActive && !MasterData.runtimeExceptionFound)
        {
            splashScreen.ShowSplashScreen(() =>
            {
                Application.LoadLevelAdditive(Application.loadedLevel + 1);
            });
        }
        #endregion

        #region Debug message
        UnifyDebugger.Log("AppController: AppController Start finished");
        #endregion

        // From here on RefreshViewport is allowed to adjust the camera.
        appControllerStarted = true;

        #region Additional components
        if (downloadManager != null)
        {
            downloadManager.enabled = true;
        }
        #endregion

        #region QualitySettings adjustments
        // vSync is turned off so that targetFrameRate governs the frame rate.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = MasterData.TargetFrameRate;
        #endregion

        RegisterManager.InitRegisterDataIfPossible();
    }
    #region Version comparison methods
    /// <summary>
    /// On a non-matching string the previous values stay, which are empty at start. A trailing dot
    /// can remain in the digits: '2.0.beta' gives '2.0.' and 'beta', which IsVersionGreater reads
    /// as 2, 0, 0.
    /// </summary>
    private void ParseAppVersion(string version)
    {
        Match match = versionRegex.Match(version);
        if (!match.Success)
        {
            UnifyDebugger.LogError("Version received is not a match: " + version);
            return;
        }

        _appVersion = match.Groups["digits"].Value.Trim();
        _appVersionFix = match.Groups["fix"].Value.Trim();

        UnifyDebugger.Log(string.Format("App version: Digits='{0}' fix='{1}'", _appVersion, _appVersionFix));
    }

    /// <summary>
    /// Same parsing as ParseAppVersion, filling the master fields instead.
    /// </summary>
    private void ParseMasterVersion(string version)
    {
        Match match = versionRegex.Match(version);
        if (!match.Success)
        {
            UnifyDebugger.LogError("Version received is not a match: " + version);
            return;
        }

        masterVersion = match.Groups["digits"].Value.Trim();
        masterVersionFix = match.Groups["fix"].Value.Trim();

        UnifyDebugger.Log(string.Format("Master version: Digits='{0}' fix='{1}'", masterVersion, masterVersionFix));
    }

    /// <summary>
    /// Compara as versões no formato N1.N2. ... Nn, número a número, da esquerda para a direita.
    /// Números ausentes em uma das versões valem 0.
    /// </summary>
    /// <returns><c>true</c> se aVersion for maior que bVersion; <c>false</c> caso contrário.</returns>
    private bool IsVersionGreater(string aVersion, string bVersion)
    {
        UnifyDebugger.Log("Comparing " + aVersion + " and " + bVersion);

        // '2.10' against '2.9' gives [2,10] and [2,9] and returns true at the second number, where
        // a text comparison would not. An empty piece, from an empty string or a trailing dot,
        // counts as 0, so '' against '1' is false.
        string[] stringDigits1 = aVersion.Split('.');
        string[] stringDigits2 = bVersion.Split('.');

        int[] digits1;
        int[] digits2;
        // A piece that isn't an integer makes the comparison false, which at start-up means no
        // update prompt.
        try
        {
            digits1 = stringDigits1.Select(d => string.IsNullOrEmpty(d) ? 0 : int.Parse(d)).ToArray();
            digits2 = stringDigits2.Select(d => string.IsNullOrEmpty(d) ? 0 : int.Parse(d)).ToArray();
        }
        catch (Exception e)
        {
            UnifyDebugger.LogError("Failed to convert digits to int: " + e.Message);
            return false;
        }

        int max = Mathf.Max(digits1.Length, digits2.Length);
        for (int i = 0; i < max; i++)
        {
            int digit1;
            if (i >= digits1.Length)
            {
                digit1 = 0;
            }
            else
            {
                digit1 = digits1[i];
            }

            int digit2;
            if (i >= digits2.Length)
            {
                digit2 = 0;
            }
            else
            {
                digit2 = digits2[i];
            }

            if (digit1 > digit2)
            {
                return true;
            }
            else if (digit1 < digit2)
            {
                return false;
            }
        }

        // Equal versions are not greater.
        return false;
    }
    #endregion

    /// <summary>
    /// Passes the value to the calibrator; ResetUIDragThreshold calls its overload with no
    /// argument.
    /// </summary>
    public void SetUIDragThreshold(float thresholdCentimeters)
    {
        uiCalibrator.SetDragThreshold(thresholdCentimeters);
    }

    public void ResetUIDragThreshold()
    {
        uiCalibrator.SetDragThreshold();
    }

    /// <summary>
    /// Without force only this controller's gate changes; force also sets
    /// MasterData.BackNavigationActive, the second gate GoLocationUp checks.
    /// </summary>
    public void EnableBackButton(bool enable, bool force = false)
    {
        backButtonEnabled = enable;
        if (force)
        {
            MasterData.BackNavigationActive = enable;
        }
    }

    #region Orientation Functions
    /// <summary>
    /// Does nothing in the editor. It saves the four autorotate flags and the NavController
    /// autorotation, turns them all off, then sets the requested orientation. The device stays in
    /// that orientation until ResetDeviceOrientation restores the saved flags.
    /// </summary>
    public static void ForceDeviceOrientation(ScreenOrientation targetOrientation)
    {
        if (!Application.isEditor)
        {
            lastAutorotateToPortrait = Screen.autorotateToPortrait;
            lastAutorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
            lastAutorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
            lastAutorotateToLandscapeRight = Screen.autorotateToLandscapeRight;

            if (NavController.instance != null)
            {
                lastNavControllerAutoRotation = NavController.instance.useAutoRotation;
                NavController.instance.useAutoRotation = false;
            }
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.orientation = targetOrientation;

            orientationIsForced = true;
        }
    }

    /// <summary>
    /// Restores the saved flags and returns the screen to AutoRotation, but only if an orientation
    /// was forced.
    /// </summary>
    public static void ResetDeviceOrientation()
    {
        if (orientationIsForced)
        {
            Screen.autorotateToPortrait = lastAutorotateToPortrait;
            Screen.autorotateToPortraitUpsideDown = lastAutorotateToPortraitUpsideDown;
            Screen.autorotateToLandscapeLeft = lastAutorotateToLandscapeLeft;
            Screen.autorotateToLandscapeRight = lastAutorotateToLandscapeRight;
            Screen.orientation = ScreenOrientation.AutoRotation;

            if (NavController.instance != null)
            {
                NavController.instance.useAutoRotation = lastNavControllerAutoRotation;
            }

            orientationIsForced = false;
        }
    }

    /// <summary>
    /// When nothing is forced, applies the master's portrait or landscape autorotation and refits
    /// the viewport as portrait; any other master orientation leaves the screen settings alone.
    /// When an orientation is forced, it only restores the saved state, and the master orientation
    /// waits for a later call.
    /// </summary>
    public void RefreshOrientation()
    {
        if (!orientationIsForced)
        {
            switch (MasterData.ScreenOrientation)
            {
                case MasterData.PageOrientation.Portrait:
                    Screen.autorotateToPortrait = true;
                    Screen.autorotateToPortraitUpsideDown = true;
                    Screen.autorotateToLandscapeLeft = false;
                    Screen.autorotateToLandscapeRight = false;
                    Screen.orientation = ScreenOrientation.AutoRotation;
                    break;
                case MasterData.PageOrientation.Landscape:
                    Screen.autorotateToLandscapeLeft = true;
                    Screen.autorotateToLandscapeRight = true;
                    Screen.autorotateToPortrait = false;
                    Screen.autorotateToPortraitUpsideDown = false;
                    Screen.orientation = ScreenOrientation.AutoRotation;
                    break;
            }

            RefreshViewport(true);
        }
        else
        {
            ResetDeviceOrientation();
        }
    }
    #endregion

    #region Callbacks from Unity Player
    /// <summary>
    /// Precedence: a received MessageReceiver action is executed first, and returns here if it asks
    /// to block. Then comes m_OpenLocation if it names a node, then the AUTOPATH resource unless
    /// SCORM is active, then m_OpenLocation again. Otherwise the scene after the active one loads.
    /// </summary>
    public void OpenApplicationStartLocation()
    {
        if (MessageReceiver.instance.actionReceived && MessageReceiver.instance.ExecuteLastActionReceived() && MessageReceiver.instance.shouldBlockAppOpenLocation)
        {
            return;
        }

        if (!string.IsNullOrEmpty(m_OpenLocation))
        {
            UnifyDebugger.Log("Will try to use AppController defined OpenLocation: " + m_OpenLocation);
            if (hierarchyManager.nodeTree.GetNodeByURI(m_OpenLocation) == null)
            {
                UnifyDebugger.LogError("Location used in AppController is not valid for current context: '" + m_OpenLocation + "', using AUTOPATH's location");
            }
            else
            {
                UnifyDebugger.Log("Using AppController defined OpenLocation: " + m_OpenLocation);
                OpenLocation(m_OpenLocation);
                return;
            }
        }

        TextAsset autoPath = Resources.Load(@"AUTOPATH", typeof(TextAsset)) as TextAsset;
        if (autoPath && !MasterData.IsScormActive)
        {
            UnifyDebugger.Log("AppController: Opening AutoPath:" + autoPath.text);
            instance.OpenLocation(autoPath.text);
        }
        else if (!string.IsNullOrEmpty(instance.m_OpenLocation.Trim()))
        {
            UnifyDebugger.Log("AppController: Opening location from Login: " + instance.m_OpenLocation);
            instance.OpenLocation(instance.m_OpenLocation);
        }
        else
        {
            Scene activeScene = SceneManager.GetActiveScene();
            Scene nextScene = SceneManager.GetSceneAt(activeScene.buildIndex + 1);
            UnifyDebugger.Log("AppController: Will load scene: " + nextScene.name);
            SceneManager.LoadScene(nextScene.name);
        }
    }
    #endregion

    #region Core functionality
    void Update()
    {
        #region Backspace actions for Android
        // Escape, the Android back key, goes up one level, except on side pages or while page zoom
        // is active.
        if (CurrentPage == null || !CurrentPage.isSidePage)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !PageZoomBehaviour.instance.IsZoomActive)
            {
                GoLocationUp();
            }
        }
        #endregion

        #region External scene exit changed
        if (RunningExternalScene)
        {
            // An external scene closes on Space, or on a device once the screen turns portrait.
            // Both require that the orientation isn't forced and that the page allows auto-return.
            if (Input.GetKeyDown(KeyCode.Space) || ((!Application.isEditor && !Application.isWebPlayer) && (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)))
            {
                if (!orientationIsForced && CurrentPage.HPageAutoReturn)
                {
                    CloseExternalScene();
                }
            }
        }
        #endregion

        #region Edge-case Camera Handling
        // Keeps retrying until RefreshViewport gets past its guards and records a camera.
        if (Camera.main && m_sCameraInUse == null)
        {
            RefreshViewport(true);
        }

        if ((Camera.main != null) && (sceneMainCamera == null))
        {
            sceneMainCamera = Camera.main;
        }
        #endregion
    }
    #endregion

    #region Notebook management methods
    // Making sure app openlocation's are effective
    void OpenNotebook(HierarchyNode pkgNode, string locationToOpen = "")
    {
        // A package switch always clears BlockOpenLocation before the header step changes the base
        // path and CurrentPackage.
        BlockOpenLocation = false;
        GetAndParseNotebookHeader(pkgNode, locationToOpen);
    }

    public void UpdateCurrentLocation()
    {
        if (CurrentPage != null)
        {
            CurrentLocation = CurrentPage.Location;
        }
    }

    /// <summary>
    /// Leaves CurrentApp and the Last* values untouched.
    /// </summary>
    public void ClearCurrentLocation()
    {
        CurrentLocation = string.Empty;
        CurrentPackage = null;
        CurrentSubject = null;
        CurrentFront = 0;
        CurrentChapter = null;
        CurrentLesson = null;
        CurrentPage = null;
        BlockOpenLocation = false;
    }

    /// <summary>
    /// Resolves a location in stages: authentication, query arguments, shortcut translation,
    /// expression evaluation, then hierarchy lookup. Menu-level nodes load a menu and return.
    /// Chapter and content targets pick a lesson and page, raise LocationOpen, and either reload
    /// RuntimeScene or let NavController open the page. Returns false when unauthorized,
    /// unresolved, blocked, or when a page is missing in a preloaded chapter.
    /// </summary>
    public bool OpenLocation(string location)
	{
        if (!LoginController.CheckAuthentication())
        {
            UnifyDebugger.LogWarning(TextManager.GetText("OpenLocation command is not authorized yet. You must log in first."));
            return false;
        }

        if (string.IsNullOrEmpty(location))
        {
            UnifyDebugger.Log("Received null or empty location in OpenLocation: will replace to App's root");
            // Empty input opens the app root through its prefix.
            location = CurrentApp.data.prefix;
        }
		
		#region Pre-parsing location stage
		// Locations can be stacked to specific app states
		// All the text parsed for commands goes through this stage
        UnifyDebugger.Log("Opening location: " + location);
        
		location = ParseLocationArgs(location);
		
		string pre = location;
		
		#region Shortcut parsing
        // pre starts as the query-stripped location and takes the translation only when the
        // translator recognizes a protocol or location symbols.
        if (LangShortcutTranslator.instance.IsProtocol(location) || LangShortcutTranslator.instance.HaveLocationSymbols(location))
		{
            pre = LangShortcutTranslator.instance.Translate(location);
            UnifyDebugger.Log("Shortcut translated to: " + pre);
		}
		#endregion
		
		#region Expression validation and translation
		string expressionEval;
        // For a valid expression, a non-null result replaces the location. A null result leaves
        // location at its query-stripped value, without the shortcut translation.
        if (ExpressionEvaluator.instance.IsValidExpression(pre))
		{
            UnifyDebugger.Log("Will evaluate expression: " + pre);
            ExpressionEvaluator.instance.Evaluate(pre, out expressionEval);
            UnifyDebugger.Log("Expression evaluated to: " + expressionEval);
            if (expressionEval != null)
			{
				location = expressionEval;
			}
        }
        else
        {
            location = pre;
        }
		#endregion
		
		#endregion

        #region New representation method
        HierarchyNode targetNode = HierarchyManager.instance.nodeTree.GetNodeByURI(location);

        #region Content parameterization remaining location processing
        Lesson lessonFromParamLocation = null;
        int paramPageNum = 1;
        Page ParamPage = null;
        // For content nodes, the text after the node's first URI picks the page. Node 'p/c/l' with
        // location 'p/c/l/4' leaves '4', so page 4; 'cover' takes the chapter's cover page; any
        // other text gives page 1. Nothing after the URI keeps page 1 and appends '/cover' to the
        // recorded location.
        if (targetNode != null && targetNode.description.type == HierarchyNodeDescription.NodeType.Content)
        {
            string remainingLocation = location.Replace(targetNode.uri.First(), string.Empty);
            if (!string.IsNullOrEmpty(remainingLocation))
            {
                remainingLocation = IDEPathUtil.RemoveStartingSlash(remainingLocation);
                if (remainingLocation.ToLower() == "cover")
                {
                    HierarchyNode chapterNode = HierarchyManager.instance.nodeTree.GetParentChapter(targetNode);
                    ParamPage = chapterNode.data.chapter.CoverPage;
                }
                else if (!int.TryParse(remainingLocation, out paramPageNum))
                {
                    paramPageNum = 1;
                }
            }
            else
            {
                location += "/cover";
            }
        }
        #endregion

        #region Chapter path handling
        // With chapter URI 'p/c', location 'p/c/u2/summary' leaves 'u2/summary', selecting the
        // lesson whose Unit is 'u2' and the chapter's summary page; 'p/c/u2' gives page 1. Only
        // chapters of CurrentPackage are searched. An unknown unit leaves the lesson null, and the
        // chapter's default lesson is used later.
        if (targetNode == null)
        {
            // In case of null targetNode, there's a high probability it's a Chapter path,
            // which basically calls for the "default" page of the URI
            
            HierarchyNode[] chapters = hierarchyManager.nodeTree.GetChildChapters(CurrentPackage);
            HierarchyNode chapterNode = chapters.Where(c => location.StartsWith(c.uri.First())).FirstOrDefault();
            
            if (chapterNode == null)
            {
                UnifyDebugger.LogError("Failed to get Chapter from Location: " + location);
                return false;
            }
            
            string chapterURI = chapterNode.uri.First();
            string difference = IDEPathUtil.RemoveStartingSlash(location.Replace(chapterURI, string.Empty));
            string[] diffs = difference.Split('/');
            
            Lesson lesson = chapterNode.data.chapter.LessonList.Where(l => l.Unit == diffs.First()).FirstOrDefault();
            
            lessonFromParamLocation = lesson;
            targetNode = chapterNode;
            
            string pagePart = diffs.Length > 1 ? diffs[1] : string.Empty;
            if (pagePart == "cover")
            {
                ParamPage = chapterNode.data.chapter.CoverPage;
            }
            else if (pagePart == "summary")
            {
                ParamPage = chapterNode.data.chapter.SummaryPage;
            }
            else if (!int.TryParse(pagePart, out paramPageNum))
            {
                paramPageNum = 1;
            }
        }
        else if (targetNode.description.type == HierarchyNodeDescription.NodeType.Content)
        {
            lessonFromParamLocation = targetNode.data.lesson;
        }
        #endregion
        
        // notebookNode is the target's package when the node carries a package map, and null
        // otherwise. A different package is opened first, which moves the old CurrentPackage into
        // LastPackage.
        HierarchyNode notebookNode = null;
        if (targetNode.description.packageDescriptionMap != null)
        {
            notebookNode = hierarchyManager.nodeTree.GetParentPackage(targetNode);
        }
        
        if (CurrentPackage != notebookNode)
        {
            if (notebookNode != null)
            {
                OpenNotebook(notebookNode);
            }
        }
        
        // A node that is neither chapter nor content is a menu level. Nodes within the app
        // description's depth use the app map, and deeper ones use their package's map. This
        // branch returns before the BlockOpenLocation check and raises no LocationOpen event.
        if (targetNode.description.type != HierarchyNodeDescription.NodeType.Chapter && targetNode.description.type != HierarchyNodeDescription.NodeType.Content)
        {
            if (targetNode.description.depth <= HierarchyManager.instance.appDescriptionMap.GetMaxDepth())
            {
                MenuManager.instance.LoadHierarchyStructure(HierarchyManager.instance.appDescriptionMap);
            }
            else
            {
                MenuManager.instance.LoadHierarchyStructure(targetNode.description.packageDescriptionMap);
            }
            MenuManager.instance.LoadMenu(targetNode);
            
            CurrentLocation = location;
            return true;
        }
        #endregion
        
        #region WaitingOpenLocation treatment
        if (BlockOpenLocation)
        {
            UnifyDebugger.Log("Blocked Opening Location: " + location);
            return false;
        }
		#endregion
		
        #region Early returns
        if (targetNode.description.type != HierarchyNodeDescription.NodeType.Chapter && targetNode.description.type != HierarchyNodeDescription.NodeType.Content)
        {
            UnifyDebugger.LogError("OpenLocation called with a non-Chapter/Content node: " + location);
            return false;
        }

        // Asking again for the open location does nothing, unless the current page is an INDEX
        // page, which is opened again.
        if (location == CurrentLocation && CurrentPage.Type != Page.PageType.INDEX)
        {
            return true;
        }
        #endregion
        
        // Chapter and package are set before BEFOREOPEN, so handlers see the new chapter while
        // CurrentLocation still holds the previous location.
        HierarchyNode chapterNodeOfTarget = hierarchyManager.nodeTree.GetParentChapter(targetNode);
        CurrentChapter = chapterNodeOfTarget;
        CurrentPackage = notebookNode;
        
        #region BeforeOpen invoker
        if (NavController.hasInstance)
        {
            NavController.instance.OnPreOpenPage();
        }

        LocationOpenEventArgs e = new LocationOpenEventArgs(LocationOpenEventArgs.LocationOpenState.BEFOREOPEN, CurrentLocation, location);
        if (LocationOpenInvoker != null)
        {
            LocationOpenInvoker(this, e);
        }
        #endregion
        
        bool wasRunningExternalScene = false;
        // The external scene is closed without its own reload, because the end of this method
        // reloads RuntimeScene when this flag is set.
        if (RunningExternalScene)
        {
            CloseExternalScene(false);
            wasRunningExternalScene = true;
        }
        
        // isSidePage is false on every path here, so a page opened through OpenLocation is never
        // marked as a side page.
        int framePageNumber = paramPageNum;
        bool isSidePage = false;
        
        #region Lesson determination
        if (lessonFromParamLocation != null)
        {
            CurrentLesson = lessonFromParamLocation;
        }
        else
        {
            CurrentLesson = chapterNodeOfTarget.data.chapter.GetDefaultLesson();
        }
        #endregion
        
        #region Page determination (now can come from Param location if exists)

        // An explicit cover or summary page takes precedence over the page number.
        Page pageToOpen;
        if (ParamPage == null)
        {
            pageToOpen = CurrentLesson.GetPageByNumber(framePageNumber);
        }
        else
        {
            pageToOpen = ParamPage;
        }
        
        if (pageToOpen != null)
        {
            CurrentPage = pageToOpen;
        }
        else
        {
            // A missing page number in a normal chapter is built as a new Page and opened. In a
            // preloaded chapter the new Page still replaces CurrentPage, but the method returns
            // false before CurrentLocation changes or OPENED is raised.
            if (!CurrentChapter.data.chapter.isChapterPreLoad)
            {
                CurrentPage = new Page(framePageNumber, CurrentLesson);
            }
            else
            {
                CurrentPage = new Page(framePageNumber, CurrentLesson);
                CurrentPage.isSidePage = isSidePage;
                UnifyDebugger.LogWarning("OpenLocation: PageNum[" + framePageNumber + "] NOT FOUND in Lesson: " + location);
                return false;
            }
        }
        #endregion

        CurrentPage.isSidePage = isSidePage;
        string prevLocation = CurrentLocation;
        CurrentLocation = location;

        #region AfterOpen Handling
        if (CurrentPage.Type != Page.PageType.INDEX)
        {
            e = new LocationOpenEventArgs(LocationOpenEventArgs.LocationOpenState.OPENED, prevLocation, location);
            if (LocationOpenInvoker != null)
            {
                LocationOpenInvoker(this, e);
            }
        }
        #endregion
        
        // Leaving an external scene, or having no NavController, frees the lesson cache and
        // reloads RuntimeScene; otherwise NavController opens CurrentPage in place.
        if (wasRunningExternalScene || NavController.instance == null)
        {
            BundleCacheManager.instance.FreeLessonsCache(true);
            Application.LoadLevel(@"RuntimeScene");
        }
        else
        {
            StartCoroutine(NavController.instance.OpenPageCoroutine());
        }
        
        lockLocationUp = false;
        
        return true;
    }

    private string ParseLocationArgs(string location)
    {
        // 'p/c/l/2?mode=quiz & level=2' saves mode=quiz and level=2, both trimmed, and returns
        // 'p/c/l/2'. Only text between the first '?' and any second one is read, and a repeated
        // key is saved once per occurrence, in order.
        string[] split = location.Split(new Char[]{'?'});
        if (split.Length > 1)
        {
            string parametersStr = split[1];
            string[] parameters = parametersStr.Split(new Char[]{'&'});
            foreach (string param in parameters) 
            {
                string[] keyvalue = param.Split(new Char[]{'='});
                string key = keyvalue[0].Trim();
                string value = keyvalue[1].Trim();
                
                UnifyDebugger.Log("Registering LocationArg: " + key + "=" + value);
                RegisterManager.SaveSystemRegister(key, value);
            }
        }
        return split[0];
    }

    /// <summary>
    /// Does nothing if either back gate is off, the user isn't authenticated, a side page is open
    /// or lockLocationUp is set. With a start location set, Back only moves to it or quits there.
    /// Otherwise pages past the first return to the chapter's summary or cover, and other locations
    /// walk the path upward.
    /// </summary>
    public void GoLocationUp()
    {
        if (!backButtonEnabled) return;
        
        if (!MasterData.BackNavigationActive || !LoginController.CheckAuthentication()) return;
        
        if ((CurrentPage != null && CurrentPage.isSidePage) || (lockLocationUp)) return;
        
        BlockOpenLocation = false;
        
        #region Application Start Location check
        if (!string.IsNullOrEmpty(m_OpenLocation.Trim()))
        {
            if (CurrentLocation == m_OpenLocation)
            {
                UnifyDebugger.Log("Application will quit by user intervention at OpenLocation");
                Application.Quit();
            }
            else
            {
                OpenLocation(m_OpenLocation);
            }
            return;
        }
        #endregion

        #region Page-related goUp processings

        // An Index above 1 returns to the chapter's summary page when ShowSummaryPage is set, and
        // to its cover otherwise.
        if (CurrentPage != null && CurrentPage.Index > 1)
        {
            if (MasterData.ShowSummaryPage)
            {
              OpenLocation(CurrentChapter.data.chapter.SummaryPage.Location);
            }
            else
            {
              OpenLocation(CurrentChapter.data.chapter.CoverPage.Location);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(CurrentLocation))
            {
                #region New Navigation logic
                //      Content Path Check
                HierarchyNode currentLocationNode = HierarchyManager.instance.nodeTree.GetNodeByURI(CurrentLocation);
                string levelUpLocation = string.Empty;
                // A chapter path that is not a node (chapter/lessonUnit/page) goes up as content does.
                if (currentLocationNode == null || currentLocationNode.description.type == HierarchyNodeDescription.NodeType.Content)
                {
                    // 'p/c/l/3' opens 'p/c/l/cover'. 'p/c/l/cover' trims to 'p/c' here and then to
                    // 'p' below, which is opened. Any other last part, and any non-content node,
                    // keeps the whole location and drops only its last segment, so 'p/c' opens
                    // 'p'.
                    int closingIndex = CurrentLocation.LastIndexOf("/");
                    if (closingIndex + 1 < CurrentLocation.Length)
                    {
                        string lastLocationPart = CurrentLocation.Substring(closingIndex + 1);
                        int intTest;
                        bool canCastToInt = int.TryParse(lastLocationPart, out intTest);
                        if (canCastToInt)
                        {
                            levelUpLocation = CurrentLocation.Remove(closingIndex + 1);
                            levelUpLocation += "cover";
                            OpenLocation(levelUpLocation);
                            return;
                        }
                        else if (lastLocationPart == "cover")
                        {
                            levelUpLocation = CurrentLocation.Remove(closingIndex);
                            closingIndex = levelUpLocation.LastIndexOf("/");
                            levelUpLocation = levelUpLocation.Remove(closingIndex);
                        }
                    }
                }
                if (string.IsNullOrEmpty(levelUpLocation))
                {
                    levelUpLocation = CurrentLocation;
                }

                int chapterParentClosingIndex = levelUpLocation.LastIndexOf("/");

                if (NavController.instance != null)
                {
                    NavController.instance.UnloadAllChapters();
                }

                // A location with no '/' after its first character opens nothing, although the
                // chapters were already unloaded above.
                if (chapterParentClosingIndex > 0)
                {
                    string chapterParentLocation = levelUpLocation.Remove(chapterParentClosingIndex);
                    OpenLocation(chapterParentLocation);
                }
                #endregion
            }
            else
            {
                // Back with no current location quits the app.
                UnifyDebugger.Log("Application will quit by user intervention");
                Application.Quit();
            }
        }
        #endregion
    }
    #endregion

    #region Specified sub-methods for assetbundle loading
    /// <summary>
    /// The result comes back through m_LoadedAsset rather than the enumerator, so callers read it
    /// after yielding on this coroutine. A failed download or no matching name leaves it null.
    /// </summary>
    public IEnumerator LoadAssetBundle(string url, string assetName)
    {
        m_AssetName = assetName;
        m_LoadedAsset = null;
        yield return StartCoroutine(DownloadBundle(url));

        if (m_LoadedAsset == null)
        {
            UnifyDebugger.Log("Failed to load asset");
        }
        else
        {
            UnifyDebugger.Log("Asset loaded");
        }
    }
    /// <summary>
    /// Returns the two-argument overload's enumerator, so it must also be started with
    /// StartCoroutine; null asks for the bundle's main asset.
    /// </summary>
    public IEnumerator LoadAssetBundle(string url)
    {
        return LoadAssetBundle(url, null);
    }

    private IEnumerator DownloadBundle(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        AssetBundle bundle = www.assetBundle;
        if (bundle == null)
        {
            UnifyDebugger.Log("Error loading the bundle");
            yield break;
        }

        if (m_AssetName == null)
        {
            m_LoadedAsset = bundle.mainAsset;
        }
        else
        {
            // When several assets share the name, the last one listed wins.
            UnityEngine.Object[] list = bundle.LoadAllAssets();
            foreach (UnityEngine.Object o in list)
            {
                if (o.name == m_AssetName)
                {
                    m_LoadedAsset = o;
                }
            }
        }
    }
    #endregion

    #region External Scene methods
    /*
        Returns the percentage progression in the external scene loading operation.
        Accounts for both assetbundle loading and asynchronous scene loading to be 50% each.
    */
    public float GetExternalSceneProgress()
    {
        // Bundle progress 1.0 and scene progress 0.5 give 0.75. With no stored async operation the
        // scene half counts as 0, so the result reaches at most 0.5.
        float asyncSceneProgress = 0.0f;
        if (m_ExternalSceneAsync != null)
        {
            asyncSceneProgress = m_ExternalSceneAsync.progress;
        }
        return (BundleCacheManager.instance.GetExternalSceneBundleProgress() + asyncSceneProgress) / 2.0f;
    }

    /// <summary>
    /// Static entry point. The coroutine runs on the singleton and ends at once if the current page
    /// has no external scene.
    /// </summary>
    public static void OpenExternalScene()
    {
        instance.StartCoroutine(instance.OpenExternalSceneCorotine());
    }

    private IEnumerator OpenExternalSceneCorotine()
    {
        if (CurrentPage == null || !CurrentPage.hasExternalScene)
        {
            yield break;
        }
        else
        {
            // Order: the page is shown and rendered, the subject and lesson caches are released,
            // and the scene's bundle is opened before the scene loads. RunningExternalScene comes
            // from Application.isLoadingLevel right after LoadLevel, which tells whether the load
            // was queued.
            Page page = CurrentPage;
            page.Show(true);
            yield return new WaitForEndOfFrame(); // make sure current page is rendered. can cause unpredictable (access) results in web player
			
            // This is the only acceptable place to unload subject (a very heavy resource structure)
            CurrentSubject.Unload();

            BundleCacheManager.instance.FreeLessonsCache(true);

            yield return new WaitForEndOfFrame(); // make sure cleanup is performed. extremely important in web player
			
            yield return StartCoroutine(BundleCacheManager.instance.OpenExternalSceneBundle(page));

            if (!string.IsNullOrEmpty(page.SwfLocation))
            {
				// The SWF path is attached to the controller's own object, which DontDestroyOnLoad
				// keeps through the level load.
				instance.gameObject.AddComponent<SwfFileLocation>().swfLocation = page.SwfLocation;
            }
			
            Application.LoadLevel(page.ExternalSceneName);
            if (!Application.isLoadingLevel)
            {
                UnifyDebugger.LogWarning("Fail to load External Scene " + page.ExternalSceneName + " from " + page.Location);
                RunningExternalScene = false;
            }
            else
            {
                RunningExternalScene = true;
                UnifyDebugger.Log("External Scene Loaded: " + page.ExternalSceneName + " from " + page.Location);
            }
        }
    }

    // not using multi-file AssetBundles yet, so we have to cleanup stereo rig in exhibit assetbundle ourselves
    public static bool CloseExternalScene()
    {
        return CloseExternalScene(true);
    }

    /// <summary>
    /// Returns false when no external scene runs. Otherwise it destroys every active Transform
    /// whose root isn't this controller, keeping the controller's hierarchy, then unloads the scene
    /// bundle. Destroy takes effect at the end of the frame.
    /// </summary>
    public static bool CloseExternalScene(bool goPreviousPage)
    {
        if (!RunningExternalScene)
        {
            return false;
        }

        foreach (UnityEngine.Object o in Transform.FindObjectsOfType(typeof(Transform)))
        {
            Transform t = (Transform)o;
            if (t.root != instance.transform)
            {
                Destroy(t.gameObject);
            }
        }
        BundleCacheManager.instance.UnloadExternalScene();
        CurrentPage.isSidePage = false;
		
        RunningExternalScene = false;

        if (goPreviousPage)
        {
            // The current page is reopened by reloading RuntimeScene, as OpenLocation does when it
            // leaves an external scene; OpenLocation itself would skip the unchanged location.
            BundleCacheManager.instance.FreeLessonsCache(true);
            Application.LoadLevel(@"RuntimeScene");
        }
        return true;
    }
    #endregion

    #region NotebookHeader-related methods
    void GetAndParseNotebookHeader(HierarchyNode pkgNode)
    {
        GetAndParseNotebookHeader(pkgNode, string.Empty);
    }

    void GetAndParseNotebookHeader(HierarchyNode pkgNode, string locationToOpen)
    {
        // Built-in packages read from the path saved in Start, and downloaded ones from persistent
        // storage; any other build mode keeps the current base path.
        if (pkgNode.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.BuiltIn)
        {
            m_sBundleBasePath = m_sBuiltInBundleBasePath;
        }
        else if (pkgNode.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.Download)
        {
            m_sBundleBasePath = m_sPersistentStorageBundleBasePath;
        }

        // LastPackage takes the previous CurrentPackage even when it is the same node.
        LastPackage = CurrentPackage;
        CurrentPackage = pkgNode;

        #region Dispatch ProgressBarBehavior loading
        // Just load Progress stuff if it's in a new notebook, since some animations are unintendly reinitialized
        // if progress bar groups are reprocessed with the same notebook
        if (LastPackage != CurrentPackage)
        {
            ProgressBehaviour.LoadPackageProgressGroups(CurrentPackage);
        }
        #endregion
    }
    #endregion
	/// <summary>
	/// Letterboxes m_sCameraInUse to the page aspect. Returns early while an orientation is forced,
	/// before Start finishes, when MasterData.LetterBox is off, or during an external scene. It
	/// also returns when the screen is wider than tall but the orientation reports portrait.
	/// </summary>
	public static void RefreshViewport(bool forcePortrait = false)
	{
        if (orientationIsForced)
        {
            return;
        }

        if (instance == null || (instance != null && !instance.appControllerStarted))
		{
			return;
		}

		if (!MasterData.LetterBox)
		{
			return;
		}
		
		if (RunningExternalScene)
		{
			return;
		}
		
		bool isLandscape = false;
		if (Screen.width > Screen.height) 
		{
			isLandscape = true;
		}
		
		if (isLandscape)
		{
			if (Screen.orientation == ScreenOrientation.Portrait || 
                Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
				return;
			}
		}

		// forcePortrait fits the portrait page size even on a landscape screen.
		if (forcePortrait)
		{
			isLandscape = false;
		}
		
		if (m_sCameraInUse == null)
		{
			m_sCameraInUse = Camera.main;
		}		
		
		Vector2 displayDimensions = new Vector2(Screen.width, Screen.height);
		Vector2 requiredDimensions;
		if (!isLandscape)
		{
			requiredDimensions = CameraVerticalSize;
		}
		else 
		{
			requiredDimensions = CameraHorizontalSize;
		}
		
		float displayAspect = displayDimensions.x / displayDimensions.y;
		Vector3 relativePos = new Vector3(0, 0, m_sCameraInUse.gameObject.transform.localPosition.z);
		Rect rect = new Rect(0, 0, 1, 1);
		
		// Portrait page 768 x 1024 (0.75) on a 1024 x 768 screen (1.333): reference 576 x 768,
		// width 576/1024 = 0.5625, x = 0.21875, giving bars left and right. On 1080 x 2400 (0.45):
		// reference 1800 x 2400, height 1080/1800 = 0.6, y = 0.2, giving bars top and bottom.
		// Equal aspects keep the full rect.
		float requiredAspect = requiredDimensions.x / requiredDimensions.y;
		Vector2 referenceDimensions = requiredDimensions * (displayDimensions.y / requiredDimensions.y);
		if( displayAspect < requiredAspect )
		{
			rect.height = displayDimensions.x / referenceDimensions.x;
			rect.y = (1.0f - rect.height) * 0.5f;
		}
		else if( displayAspect > requiredAspect )
		{
			rect.width = referenceDimensions.x / displayDimensions.x;
			rect.x = (1.0f - rect.width) * 0.5f;
		}
		m_sCameraInUse.gameObject.transform.localPosition = relativePos;
		// Half the page height as orthographic size makes the page height fill the viewport rect;
		// the camera's local x and y were reset to 0 and z kept.
		m_sCameraInUse.orthographicSize = requiredDimensions.y * 0.5f;
		m_sCameraInUse.rect = rect;
	}

	#region Package XML processing/parsing
	/// <summary>
	/// On a fetch error this logs and stops without touching the hierarchy; otherwise the file name
	/// without extension becomes the package prefix.
	/// </summary>
	public IEnumerator GetAndParsePackageXml(string filePath)
    {
        WWW www = new WWW(filePath);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            UnifyDebugger.LogError("Failed to GetAndParsePackageXml: " + filePath);
            yield break;
        }
        
        string pkgPrefix = Path.GetFileNameWithoutExtension(filePath);
        ParsePackageXml(www.text, pkgPrefix);
    }
    
    /// <summary>
    /// The document is stored first. The hierarchy description is then parsed before the structure
    /// is built from the same text, and a repeated prefix replaces the stored document.
    /// </summary>
    public void ParsePackageXml(string xmlContent, string pkgPrefix)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xmlContent);

        if (pkgXmlDocs == null)
        {
            pkgXmlDocs = new Dictionary<string, XmlDocument>();
        }
        pkgXmlDocs[pkgPrefix] = doc;

        HierarchyManager.instance.ParsePackageHierarchyFromXml(xmlContent);
        HierarchyManager.instance.CreateStructureFromXml(xmlContent);
    }
	#endregion
    
    #region App XML processing/parsing
    /// <summary>
    /// appXmlDoc is set as soon as the text loads, even when parsing the hierarchy description then
    /// fails; in that case no structure is built.
    /// </summary>
    IEnumerator GetAndParseAppXml(string filePath)
    {
        WWW www = new WWW(filePath);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            UnifyDebugger.LogError("Failed to GetAndParseAppXml: " + filePath);
            yield break;
        }
        
        appXmlDoc = new XmlDocument();
        appXmlDoc.LoadXml(www.text);
        
        if (!HierarchyManager.instance.ParseAppHierarchyDescription(www.text))
        {
            UnifyDebugger.LogError("Failed to parse app hierarchy");
            yield break;
        }
        
        HierarchyManager.instance.CreateStructureFromXml(www.text);
    }
    #endregion
    
    public string _activeComponentView = string.Empty;
    /// <summary>
    /// Assigning a new value refreshes every ViewBehaviour under NavController's master root,
    /// inactive ones included. Assigning the same value, having no NavController, or writing
    /// _activeComponentView directly refreshes nothing.
    /// </summary>
    public string activeComponentView
    {
        get { return _activeComponentView; }
        set
        {
            if (value != _activeComponentView)
            {
                _activeComponentView = value;
                if (NavController.instance != null)
                {
                    ViewBehaviour[] views = NavController.instance.masterRootContainer.GetComponentsInChildren<ViewBehaviour>(true);
                    foreach (ViewBehaviour view in views)
                    {
                        view.Refresh();
                    }
                }
            }
        }
    }
}
