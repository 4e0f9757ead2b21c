/*
 * A Unity component that picks which Master.xml to use (the copy in the bundle path, a copy saved
 * in persistent data, or a remote copy), fetches one XML descriptor per registered package, and
 * keeps a local mirror of each descriptor in persistent data. Start waits for the app controller,
 * reads timeouts from MasterData, then runs PreparePackageUpdates, which compares remote and local
 * descriptors into a list of chapter, content and video items per package. EnqueueDownload and
 * ProcessDownloadQueue then download one package at a time, writing bundles and the updated local
 * descriptor to disk item by item. State shared across coroutines lives in three dictionaries
 * keyed by package prefix, plus the downloadFileFailed and timeouted flags that DownloadFile sets
 * and its callers read after its callback fires. A PlayerPrefs flag per package stays set while an
 * update is incomplete.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using System.Xml;

public class DownloadManager : MonoBehaviour {
  /// <summary>
  /// PlayerPrefs key prefix, joined with the package prefix, e.g. "PackageBlocked_" + "pkgA". A
  /// stored 1 means blocked and 0 means unblocked; IsPackagePPBlocked reads a missing key as
  /// blocked.
  /// </summary>
  public static readonly string DownloadStatePPKey = "PackageBlocked_";
  /// <summary>
  /// ProcessDownloadQueue increments an item's numTries before each attempt and aborts the whole
  /// package when a failed item's count is above this value; until then the item is re-queued
  /// behind the rest.
  /// </summary>
  public static readonly int MaxNumRetry = 3;

  /// <summary>
  /// PreparePackageUpdates sets Ready or NotReady, EnqueueDownload sets Queued or Paused,
  /// ProcessDownloadQueue sets InProgress and then Ready or NotReady, and PauseDownload moves
  /// InProgress to Paused.
  /// </summary>
  public enum PackageDownloadState {
    None = 0,
    NotReady = 1,
    Ready = 2,
    InProgress = 3,
    Queued = 4,
    Paused = 5
  }

  // Timeouts
  private float masterDownloadTimeout;
  /// <summary>
  /// Seconds between automatic retries of the remote Master in Update; copied from MasterData in
  /// Start.
  /// </summary>
  private float masterDownloadRetryInterval;
  /// <summary>
  /// Seconds a single file may go without any change in reported progress before DownloadFile stops
  /// waiting on it.
  /// </summary>
  private float downloadTimeout;
  /// <summary>
  /// Budget of stalled time summed over consecutive timed-out items; reaching it aborts the package
  /// even when the retry limit has not been hit.
  /// </summary>
  private float maxTimeBeforeAborting;
  /// <summary>
  /// When true, RetryConnectionRoutine shows an alert dialog after a failed retry, in addition to
  /// raising OnConnectionFail.
  /// </summary>
  public bool showConnectionFailurePopup = true;

  // Timers
  private float currentMasterDownloadRetryInterval;
  /// <summary>
  /// Seconds since the current file's progress last changed; DownloadFile resets it on every
  /// change.
  /// </summary>
  private float currentDownloadTimeout;
  /// <summary>
  /// Accumulates downloadTimeout once per timed-out item and drops back to 0 on any success or on a
  /// failure that was not a timeout.
  /// </summary>
  private float currentTimeBeforeAborting;
  /// <summary>
  /// Overwritten from MasterData in Start, so this initial 500 only holds until then.
  /// </summary>
  private float downloadTimeoutByteThreshold = 500f;
  /// <summary>
  /// Set by DownloadFile when it stopped waiting because of the stall timer; ProcessDownloadQueue
  /// reads it after a failed item and clears it.
  /// </summary>
  private bool timeouted = false;
  /// <summary>
  /// contentId of the item that made the package abort; appended in brackets to the "Download
  /// failed" analytics label.
  /// </summary>
  private string itemFailed = string.Empty;

  // Analytics
  private string currentPackageDownloading = string.Empty;
  /// <summary>
  /// Built at the start of each package download and nulled at the end; OnDestroy and
  /// OnApplicationPause only report while it is non-null.
  /// </summary>
  private AnalyticsParameter analyticsParameters;
  /// <summary>
  /// Started when a package download begins and reset when it ends, so ElapsedMilliseconds measures
  /// one package.
  /// </summary>
  private Stopwatch downloadTimer = new Stopwatch();

  // Download setup
  private List<string> downloadPkgList;
  /// <summary>
  /// Becomes true only after the first PreparePackageUpdates in Start has finished.
  /// </summary>
  private bool started = false;

  // UI Controls
  private PIDialogBox dialogBox = PlatformManagerFactory.GetDialogBox();
  /// <summary>
  /// Guard that keeps ProcessDownloadQueue to one package at a time; EnqueueDownload also reads it
  /// to decide whether to start the queue.
  /// </summary>
  private bool isDownloadingSomething = false;

  // Callbacks
  public event EventHandler<PackageDownloadStateArgs> OnPackageDownloadStateChange;
  /// <summary>
  /// Raised after a failed manual retry, when a dequeued package has no computed updates, and when
  /// a package download fails without being paused.
  /// </summary>
  public event EventHandler<EventArgs> OnConnectionFail;
  public event EventHandler<EventArgs> OnConnectionSuccess;
  public event EventHandler<BackupFlagEventArg> BackupSetFlagRequestEvent;

  /// <summary>
  /// Raised with null args each time PreparePackageUpdates finishes, including the runs started by
  /// RetryConnection and ErasePackage.
  /// </summary>
  public event EventHandler<EventArgs> OnPackagesPrepared;

  // Local variables
  private Queue<string> queuedDownloads;
  /// <summary>
  /// Remote package descriptors parsed from the server, keyed by prefix; a new download replaces
  /// the previous entry.
  /// </summary>
  private Dictionary<string, XmlDocument> remotePackageXmls;
  /// <summary>
  /// In-memory copies of the local mirror descriptors; the Download* coroutines edit them and save
  /// to disk, and a failed item reloads them from disk.
  /// </summary>
  private Dictionary<string, XmlDocument> localPackageXmls;
  /// <summary>
  /// Per-package state, pending items, progress and failure flag; PreparePackageUpdates replaces
  /// each entry with a new one.
  /// </summary>
  private Dictionary<string, PackageDownloadData> packageData;

  // Download state manager for file operations
  private bool downloadFileFailed;

  /// <summary>
  /// Creates the collections. Unity constructs the component itself, so they exist before Start or
  /// any public method runs.
  /// </summary>
  public DownloadManager() {
    downloadPkgList = new List<string>();
    queuedDownloads = new Queue<string>();
    remotePackageXmls = new Dictionary<string, XmlDocument>();
    localPackageXmls = new Dictionary<string, XmlDocument>();
    packageData = new Dictionary<string, PackageDownloadData>();
  }

  // Download root directory (Platform Dependent)
  private static string DownloadRootPath {
    // Persistent data path with a trailing slash, so paths can be built by plain concatenation,
    // e.g. root + "pkgA.xml" for a descriptor and root + "pkgA/intro_p1.unity3d" for a bundle.
    get { return Application.persistentDataPath + "/"; }
  }


  [HideInInspector]
  public bool usingBuiltInMaster = true;

  public bool DownloadedRemoteMaster {
    get { return downloadedRemoteMaster; }
  }
  private string masterXMLPath;
  private bool downloadedRemoteMaster;

  private string _masterXmlContents;
  public string MasterXmlContents {
    get { return _masterXmlContents; }
    set { _masterXmlContents = value; }
  }

  /// <summary>
  /// Empty string on any platform other than iOS, Android or the editor; File.Exists returns false
  /// for an empty path, so the mobile loader then falls back to the bundle copy.
  /// </summary>
  string MasterPathInPersistentStorage {
    get {
      if (Application.platform == RuntimePlatform.IPhonePlayer || 
           Application.platform == RuntimePlatform.Android || 
           Application.isEditor) {
        return Application.persistentDataPath + "/Master.xml";
      }
      UnifyDebugger.LogWarning("DownloadManager: Trying to get MasterPathInPersistentStorage in unsupported platform");
      return string.Empty;
    }
  }

  /// <summary>
  /// Get the current loaded Master.xml filepath
  /// </summary>
  public string GetMasterFilePath() {
    // Outside the editor this returns the path recorded by RetrieveMasterXMLContent, which is null
    // until that coroutine has completed.
    if (Application.isEditor) {
      UnifyDebugger.Log("DownloadManager: Calling 'GetMasterFilePath()' from Editor, use LibraryEditor for retrieving Master path instead, returning hardcoded 'Assets/Master.xml'");
      return "Assets/Master.xml";
    }

    return masterXMLPath;
  }

  /// <summary>
  /// Returns the coroutine without starting it; the caller must yield on it or pass it to
  /// StartCoroutine before MasterXmlContents is filled.
  /// </summary>
  public IEnumerator RetrieveMasterXMLContent() {
    if (Application.isWebPlayer) {
      return RetrieveMasterXMLContent_Web();
    }

    return RetrieveMasterXMLContent_Mobile();
  }

  // On Web, we load the master in the editor, cannot check hashes on the browser
  private IEnumerator RetrieveMasterXMLContent_Web() {
    // On web the bundle copy is always used. Yielding on the WWW waits until the request
    // completes, and on error the contents and path are left as they were.
    WWW masterWWW = new WWW(AppController.m_sBundleBasePath + "Master.xml");
    yield return masterWWW;
    if (!string.IsNullOrEmpty(masterWWW.error)) {
      UnifyDebugger.LogError("DownloadManager: Error downloading Master from '" + AppController.m_sBundleBasePath + "Master.xml' - " + masterWWW.error);
      yield break;
    }

    MasterXmlContents = masterWWW.text;
    masterXMLPath = AppController.m_sBundleBasePath + "Master.xml";
  }

  /// <summary>
  /// Load master from persistent data, if not found, start with 'downloadedRemoteMaster' set to false. If found, check the file in AssetBundles and see if
  /// its version is newer, if it is, erase the file from persistent and reload from AssetBundles with version that comes from the APK, otherwise load it from persistent data.
  /// </summary>
  private IEnumerator RetrieveMasterXMLContent_Mobile() {
    // When a saved copy exists, the bundle copy is also fetched so their versions can be compared
    // before choosing one.
    if (File.Exists(MasterPathInPersistentStorage)) {
      UnifyDebugger.Log("DownloadManager: Found Master.xml in persistent data path");

      XmlDocument persistentMasterDoc = new XmlDocument();
      XmlDocument localMasterDoc = new XmlDocument();
      persistentMasterDoc.Load(MasterPathInPersistentStorage);

      WWW masterWWW = new WWW(AppController.m_sBundleBasePath + "Master.xml");
      yield return masterWWW;
      if (!string.IsNullOrEmpty(masterWWW.error)) {
        UnifyDebugger.LogError("DownloadManager: Error retrieving Master.xml from " + AppController.m_sBundleBasePath + "Master.xml : " + masterWWW.error);
        yield break;
      }

      localMasterDoc.LoadXml(masterWWW.text);
      float persistentVersion = GetMasterVersion(persistentMasterDoc);
      float localVersion = GetMasterVersion(localMasterDoc);

      // Only the integer parts are compared. Persistent 2.5 against bundle 3.0 gives 3 > 2, so the
      // saved file is deleted and the bundle copy is used; persistent 2.9 against bundle 2.1 gives
      // 2 = 2, so the saved copy is kept.
      if (Mathf.FloorToInt(localVersion) > Mathf.FloorToInt(persistentVersion)) {
        File.Delete(MasterPathInPersistentStorage);
        usingBuiltInMaster = true;
        MasterXmlContents = masterWWW.text;
        masterXMLPath = AppController.m_sBundleBasePath + "Master.xml";
      } else {
        MasterXmlContents = File.ReadAllText(MasterPathInPersistentStorage);
        masterXMLPath = MasterPathInPersistentStorage;
      }

    } else {
      UnifyDebugger.Log("DownloadManager: Not found Master.xml in persistent data path, using streaming assets version");
      WWW masterWWW = new WWW(AppController.m_sBundleBasePath + "Master.xml");
      yield return masterWWW;
      if (!string.IsNullOrEmpty(masterWWW.error)) {
        UnifyDebugger.LogError("DownloadManager: Error retrieving Master.xml from " + AppController.m_sBundleBasePath + "Master.xml : " + masterWWW.error);
        yield break;
      }

      usingBuiltInMaster = true;
      MasterXmlContents = masterWWW.text;
      masterXMLPath = AppController.m_sBundleBasePath + "Master.xml";
    }
  }

  /// <summary>
  /// Reads the version attribute of the root Master element and returns 1 when it is absent or does
  /// not parse as a number.
  /// </summary>
  private float GetMasterVersion(XmlDocument masterDoc) {
    float currentMasterVersion;

    XmlAttribute version = masterDoc.SelectSingleNode("/Master").Attributes["version"];
    // Invariant culture makes "2.5" parse the same on devices whose locale uses a comma as the
    // decimal separator.
    if (version == null || !float.TryParse(version.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out currentMasterVersion)) {
      currentMasterVersion = 1f;
    }
    return currentMasterVersion;

  }
  /// <summary>
  /// Posible results after this coroutine:
  /// 1) MasterXmlContents is the same loaded by RetrieveMasterXMLContent
  /// 2) MasterXmlContents was overwritten with a remote Master xml
  /// IMPORTANT: This method will not write anything in persistent data on web, so it will
  /// always use the latest Master in "PicoPicoBundles"
  /// </summary>
  public IEnumerator DownloadAndLoadRemoteMasterIfExists() {
    // Cleared first, so any early exit below leaves it false and Update keeps scheduling retries.
    downloadedRemoteMaster = false;

    if (Application.isWebPlayer) {
      UnifyDebugger.Log("DownloadManager: Bypassing DownloadAndLoadRemoteMasterIfExists() because running in Web");
      yield break;
    }

    // Otherwise process remote master
    yield return StartCoroutine(DownloadRemoteMasterIfExist());
    if (!downloadedRemoteMaster) {
      UnifyDebugger.LogWarning("DownloadManager: Could not download remote Master, request timeout or file not found");
      yield break;
    }

    // Save the master in persistent storage to be reloaded in the next execution of the app
    // Dowloaded Master is loaded in masterxmlcontents
    UnifyDebugger.Log("DownloadManager: Downloaded Master successfully, saving in persistent storage");
    // The downloaded text is saved so RetrieveMasterXMLContent_Mobile can pick it up on the next
    // launch, then handed to MasterData for the current session.
    SaveMasterContentInPersistentStorage();
    MasterData.LoadMasterXml(MasterXmlContents);
  }

  /// <summary>
  /// An empty MasterData.m_sRemoteUrl means there is no remote content, and the method returns
  /// without a request.
  /// </summary>
  private IEnumerator DownloadRemoteMasterIfExist() {
    string baseUrl = MasterData.m_sRemoteUrl;
    if (string.IsNullOrEmpty(baseUrl)) {
      UnifyDebugger.Log("DownloadManager: URL is null or empty in DownloadRemoteMasterIfExists(), that's ok if no downloadable content was built");
      yield break;
    }

    string masterUrl = baseUrl + "Master.xml";
    float timeout = 0f;
    // Enforces a minimum of 2 seconds, which also covers the value 0 the field holds before Start
    // copies the configured timeout.
    masterDownloadTimeout = Mathf.Max(masterDownloadTimeout, 2f);

    WWW masterWWW = GetAuthWWW(masterUrl);
    // Polls once per frame and adds the frame time. With a 5-second timeout at 60 fps the loop
    // gives up after about 300 frames, even if the request is still running.
    while (!masterWWW.isDone && timeout < masterDownloadTimeout) {
      yield return new WaitForEndOfFrame();
      timeout += Time.deltaTime;
    }

    // A request that is still running after the timeout is treated like an error, and the remote
    // Master is not used.
    if (!string.IsNullOrEmpty(masterWWW.error) || !masterWWW.isDone) {
      UnifyDebugger.LogWarning("DownloadManager: Error downloading Master from '" + masterUrl + "': " + masterWWW.error);
      yield break;
    }

    UnifyDebugger.Log("DownloadManager: remote Master.xml downloaded successfully");
    MasterXmlContents = masterWWW.text;
    usingBuiltInMaster = false;
    downloadedRemoteMaster = true;
  }

  /// <summary>
  /// Logs a write error instead of throwing, then raises the backup-flag request for the path
  /// anyway.
  /// </summary>
  private void SaveMasterContentInPersistentStorage() {

    if (File.Exists(MasterPathInPersistentStorage)) {
      UnifyDebugger.Log("DownloadManager: Replacing persistent data Master.xml for downloaded one");
    }

    try {
      File.WriteAllText(MasterPathInPersistentStorage, MasterXmlContents, System.Text.Encoding.UTF8);
    } catch (Exception e) {
      UnifyDebugger.LogError("DownloadManager: Error saving downloaded Master to persistent storage: " + e.Message);
    }

    // Raises BackupSetFlagRequestEvent with enableBackup left at false; nothing happens when no
    // listener is attached.
    SetBackupFlagForFile(MasterPathInPersistentStorage);
  }

  #region Public Methods

  /// <summary>
  /// Packages must be registered before PreparePackageUpdates runs, or they get no packageData
  /// entry and no local descriptor.
  /// </summary>
  public void IncludeDownloadPackage(string pkgPrefix) {
    downloadPkgList.Add(pkgPrefix);
  }

  public bool IsDownloadPackage(string pkgPrefix) {
    return downloadPkgList.Contains(pkgPrefix);
  }

  /// <summary>
  /// Each call adds a fresh GUID as a query parameter so that intermediate caches serve a new copy.
  /// The parameter is joined with "?", so the URL passed in is expected to have no query string of
  /// its own. When MasterData.m_sServerAuth is set, it is sent as the credentials part of an HTTP
  /// Basic Authorization header.
  /// </summary>
  public static WWW GetAuthWWW(string url, bool useAuthIfPossible = true) {
    string avoidcache = Guid.NewGuid().ToString("N");
    string appender = "?rattribavoidcache=";
    
    if (!string.IsNullOrEmpty(MasterData.m_sServerAuth) && useAuthIfPossible) {
      string authHeader = "Basic " + MasterData.m_sServerAuth;
      Dictionary<string, string> headers = new Dictionary<string, string>();
      headers.Add("Authorization", authHeader);
      return new WWW(url + appender + avoidcache, null, headers);
    } else {
      return new WWW(url + appender + avoidcache);
    }
  }

  /// <summary>
  /// Waits frame by frame until AppController reports it has started, because the timeouts and the
  /// remote URL come from MasterData.
  /// </summary>
  private IEnumerator Start() {
    while (!AppController.instance.appControllerStarted) {
      yield return new WaitForEndOfFrame();
    }

    masterDownloadTimeout = MasterData.MasterDownloadTimeout;
    masterDownloadRetryInterval = MasterData.MasterDownloadRetryInterval;
    downloadTimeout = MasterData.DownloadTimeout;
    maxTimeBeforeAborting = MasterData.MaxTimeBeforeDownloadAbort;
    downloadTimeoutByteThreshold = MasterData.DownloadTimeoutByteThreshold;

    started = false;
    yield return StartCoroutine(PreparePackageUpdates());
    started = true;
  }

  /// <summary>
  /// While no remote Master has been downloaded, starts a new attempt every
  /// masterDownloadRetryInterval seconds. For example, with 10 seconds configured, a request goes
  /// out roughly every 10 seconds until one succeeds.
  /// </summary>
  void Update() {
    if (!downloadedRemoteMaster) {
      currentMasterDownloadRetryInterval += Time.deltaTime;
      if (currentMasterDownloadRetryInterval >= masterDownloadRetryInterval) {
        currentMasterDownloadRetryInterval = 0f;
        StartCoroutine(DownloadAndLoadRemoteMasterIfExists());
      }
    }
  }

  /// <summary>
  /// Downloads the remote descriptors first, then sorts each registered package into NotReady or
  /// Ready and raises OnPackagesPrepared.
  /// </summary>
  private IEnumerator PreparePackageUpdates() {
    UnifyDebugger.Log("PreparePackageUpdates");
    yield return StartCoroutine(RetrieveInfoAboutDownloadPackages());

    foreach (string pkgPrefix in downloadPkgList) {
      DownloadItem[] updates = GetUpdates(pkgPrefix);
      // The new entry starts as NotReady, so setting NotReady below raises no change event, while
      // setting Ready does.
      packageData[pkgPrefix] = new PackageDownloadData(updates);

      // When the two descriptors cannot be compared, the stored blocked flag decides the state: an
      // unblocked package is shown from its local descriptor as Ready. An empty update list
      // unblocks the package. Pending updates make a package Ready only when it is not blocked; it
      // then keeps showing its older local content.
      if (updates == null || !downloadedRemoteMaster) {
        UnifyDebugger.LogError("DownloadManager: Failed to get updates for Package '" + pkgPrefix + "': Could not compare files");
        if (IsPackagePPBlocked(pkgPrefix)) {
          SetPackageDownloadState(pkgPrefix, PackageDownloadState.NotReady);
        } else {
          UnifyDebugger.Log("Found unblocked package '" + pkgPrefix + "', setting as Ready");
          AddPackageToHierarchy(pkgPrefix);
          SetPackageDownloadState(pkgPrefix, PackageDownloadState.Ready);
        }
      } else if (updates.Length == 0) {
        // No need for processing Download Queue, Pkg already Ready
        UnifyDebugger.Log("Package '" + pkgPrefix + "' is up-to-date, unblocking");
        SetPackagePPBlocked(pkgPrefix, false);
        SetPackageDownloadState(pkgPrefix, PackageDownloadState.Ready);
        AddPackageToHierarchy(pkgPrefix);
      } else {
        UnifyDebugger.Log("Package '" + pkgPrefix + "' has updates");
        if (IsPackagePPBlocked(pkgPrefix)) {
          SetPackageDownloadState(pkgPrefix, PackageDownloadState.NotReady);
        } else {
          AddPackageToHierarchy(pkgPrefix);
          SetPackageDownloadState(pkgPrefix, PackageDownloadState.Ready);
        }
      }
    }

    // Raised with null arguments, so handlers must not dereference the EventArgs.
    if (OnPackagesPrepared != null) {
      OnPackagesPrepared(this, null);
    }
  }

  // Execute logic after trying to connect to the Master again
  public void RetryConnection() {
    downloadedRemoteMaster = false;
    StartCoroutine(RetryConnectionRoutine());
  }

  private IEnumerator RetryConnectionRoutine() {
    if (downloadedRemoteMaster) {
      yield break;
    }

    UnifyDebugger.Log("DownloadManager: Master not downloaded from server, trying again...");
    yield return StartCoroutine(DownloadAndLoadRemoteMasterIfExists());

    // On failure, shows the alert when enabled and raises OnConnectionFail. On success, packages
    // are prepared again against the new Master before OnConnectionSuccess is raised.
    if (!downloadedRemoteMaster) {
      if (showConnectionFailurePopup) {
        dialogBox.ShowAlertDialogWithSingleButton(TextManager.GetText("Failed to download"), TextManager.GetText("Could not connect to the internet"), TextManager.GetText("OK"), null);
      }

      // Call dode that receive the callback for failing to connect
      if (OnConnectionFail != null) {
        OnConnectionFail(this, null);
      }
    } else {
      yield return StartCoroutine(PreparePackageUpdates());

      // Call code that receive the callback for connection success
      if (OnConnectionSuccess != null) {
        OnConnectionSuccess(this, null);
      }
    }
  }

  /// <summary>
  /// Parse the local package xml into the package hierarchy
  /// </summary>
  /// <param name="pkgPrefix"></param>
  public void AddPackageToHierarchy(string pkgPrefix) {
    // Needs a local descriptor already loaded by RetrieveInfoAboutDownloadPackages; otherwise it
    // logs and hands nothing to AppController.
    if (!localPackageXmls.ContainsKey(pkgPrefix)) {
      UnifyDebugger.LogError("Called AddPackageToHierarchy for package '" + pkgPrefix + "' without local package xml");
      return;
    }

    // Parse the local version of the package xml
    AppController.instance.ParsePackageXml(localPackageXmls[pkgPrefix].OuterXml, pkgPrefix);
  }

  #endregion

  #region State Getters

  /// <summary>
  /// A package with no prepared entry reports NotReady, so callers cannot tell it apart from a
  /// blocked one.
  /// </summary>
  public PackageDownloadState GetPackageDownloadState(string pkgPrefix) {
    if (!packageData.ContainsKey(pkgPrefix) || packageData[pkgPrefix] == null) {
      return PackageDownloadState.NotReady;
    }

    return packageData[pkgPrefix].state;
  }

  public float GetPackageDownloadProgress(string pkgPrefix) {
    if (!packageData.ContainsKey(pkgPrefix) || packageData[pkgPrefix] == null) {
      return 0;
    }

    return packageData[pkgPrefix].progress;
  }

  /// <summary>
  /// Null updates (comparison impossible) and an empty array both count as no updates.
  /// </summary>
  public bool PackageHasUpdates(string pkgPrefix) {
    if (!packageData.ContainsKey(pkgPrefix) || packageData[pkgPrefix] == null) {
      return false;
    }

    if (packageData[pkgPrefix].updates == null) {
      return false;
    }

    return packageData[pkgPrefix].updates.Length > 0;
  }

  /// <summary>
  /// Reports failure whenever the remote Master is missing, whatever the package's own flag says.
  /// </summary>
  public bool PackageDownloadFailed(string pkgPrefix) {
    if (!downloadedRemoteMaster) {
      return true;
    }

    if (!packageData.ContainsKey(pkgPrefix) || packageData[pkgPrefix] == null) {
      return true;
    }

    return packageData[pkgPrefix].failed;
  }

  /// <summary>
  /// Handlers run before the new state is stored, so a handler that calls GetPackageDownloadState
  /// still sees the old state. Setting the current state again is ignored.
  /// </summary>
  public void SetPackageDownloadState(string pkgPrefix, PackageDownloadState state) {
    if (!packageData.ContainsKey(pkgPrefix) || packageData[pkgPrefix] == null) {
      UnifyDebugger.LogError("No package to change state: " + pkgPrefix);
      return;
    }

    if(packageData[pkgPrefix].state == state) {
      return;
    }

    if (OnPackageDownloadStateChange != null) {
      OnPackageDownloadStateChange(this, new PackageDownloadStateArgs(pkgPrefix, state));
    }

    packageData[pkgPrefix].state = state;
  }
  #endregion

  #region Package and Master XML management
  /// <summary>
  /// With a remote Master, a package whose remote descriptor cannot be fetched is skipped entirely,
  /// so it gets no local descriptor in this pass. Without a remote Master, only an existing local
  /// file can be loaded.
  /// </summary>
  private IEnumerator RetrieveInfoAboutDownloadPackages() {
    UnifyDebugger.Log("RetrieveInfoAboutDownloadPackages");
    foreach (string pkgPrefix in downloadPkgList) {
      if (downloadedRemoteMaster) {
        yield return StartCoroutine(RetrieveRemotePackageXml(pkgPrefix));
        if (!remotePackageXmls.ContainsKey(pkgPrefix)) {
          UnifyDebugger.LogError("Failed to retrieve Remote Package xml: " + pkgPrefix);
          continue;
        }
      }

      // A missing local mirror is built from the remote descriptor and then loaded; without a
      // remote descriptor the build fails and only an error is logged.
      if (!LoadLocalPackageXml(pkgPrefix)) {
        CreateLocalPackageXml(pkgPrefix);
        if (!LoadLocalPackageXml(pkgPrefix)) {
          UnifyDebugger.LogError("Tried to create a local package xml but failed: " + pkgPrefix);
        }
      }
    }
  }

  private IEnumerator RetrieveRemotePackageXml(string pkgPrefix) {
    UnifyDebugger.Log("DownloadManager: Retrieving info about download Package (" + pkgPrefix + ")");
    yield return StartCoroutine(DownloadPackageXml(pkgPrefix));
  }

  /// <summary>
  /// The descriptor URL is the remote base plus prefix plus ".xml", e.g. base + "pkgA.xml". On
  /// error the previous remote entry, if any, is kept.
  /// </summary>
  private IEnumerator DownloadPackageXml(string pkgPrefix) {
    string url = MasterData.m_sRemoteUrl + pkgPrefix + ".xml";
    var www = GetAuthWWW(url);
    yield return www;
    if (!string.IsNullOrEmpty(www.error)) {
      UnifyDebugger.LogError("DownloadManager: Error while downloading Package xml (" + pkgPrefix + ") in URL: '" + url + "', failed with error: " + www.error);
      yield break;
    }

    XmlDocument downloadedPackageXml = new XmlDocument();
    downloadedPackageXml.LoadXml(www.text);

    if (remotePackageXmls.ContainsKey(pkgPrefix)) {
      UnifyDebugger.Log("DownloadManager: Replacing remote Package xml (" + pkgPrefix + ")");
      remotePackageXmls.Remove(pkgPrefix);
    }

    remotePackageXmls.Add(pkgPrefix, downloadedPackageXml);
  }

  #endregion

  /// <summary>
  /// Stops the download for the specified package
  /// </summary>
  public void PauseDownload(string pkgPrefix) {
    // Only a running download can be paused. The queue loop sees the new state before its next
    // item, so the item in progress runs to completion first.
    if (GetPackageDownloadState(pkgPrefix) != PackageDownloadState.InProgress) {
      return;
    }

    SetPackageDownloadState(pkgPrefix, PackageDownloadState.Paused);
  }

  /// <summary>
  /// Removes the local descriptor and every downloaded file of the package, then prepares all
  /// packages again.
  /// </summary>
  public void ErasePackage(string pkgPrefix) {
    // Delete the local Package XML which contains the actual state of the download
    if (File.Exists(DownloadRootPath + pkgPrefix + ".xml")) {
      File.Delete(DownloadRootPath + pkgPrefix + ".xml");
    }

    if (!Directory.Exists(DownloadRootPath + pkgPrefix)) {
      UnifyDebugger.Log("DownloadManager: ErasePackage could not find directory to delete: " + DownloadRootPath + pkgPrefix);
    } else {
      IDEFileUtil.DirectoryDelete(DownloadRootPath + pkgPrefix, true);
    }

    // The coroutine runs to its first yield right away. When it continues in later frames, the
    // blocked flag and NotReady state set below are already in place, and the recreated empty
    // mirror makes every chapter count as an update.
    StartCoroutine(PreparePackageUpdates());
    SetPackagePPBlocked(pkgPrefix, true);
    SetPackageDownloadState(pkgPrefix, PackageDownloadState.NotReady);
  }

  #region Local Package XML Methods

  /// <summary>
  /// Simply loads the local xml located in DownloadRootPath
  /// </summary>
  private bool LoadLocalPackageXml(string pkgPrefix) {
    // Returns false only when the file is absent; it replaces any cached copy, which is what lets
    // ProcessDownloadQueue discard unsaved edits by reloading.
    string localPackageXmlPath = DownloadRootPath + pkgPrefix + ".xml";
    if (!File.Exists(localPackageXmlPath)) {
      return false;
    }

    XmlDocument localXml = new XmlDocument();
    localXml.LoadXml(File.ReadAllText(localPackageXmlPath));

    if (localPackageXmls.ContainsKey(pkgPrefix)) {
      UnifyDebugger.Log("DownloadManager: Replacing local Package xml (" + pkgPrefix + ")");
      localPackageXmls.Remove(pkgPrefix);
    }

    localPackageXmls.Add(pkgPrefix, localXml);
    return true;
  }

  /// <summary>
  /// Creates a mirror Xml of the current remote xml located in "this.remotePackageXmls[XML]", this is an empty and clean template
  /// that we can load into the game application.
  /// </summary>
  private void CreateLocalPackageXml(string pkgPrefix) {
    // Builds a mirror from the remote descriptor with PackageHierarchy and VirtualParents copied
    // in full. The Package root and Data elements are copied with their attributes only, and the
    // inner Data/Package element is also copied without children. The mirror therefore has no
    // Chapter nodes, and GetUpdates reports every remote chapter as new.
    if (!remotePackageXmls.ContainsKey(pkgPrefix)) {
      UnifyDebugger.LogError("Cannot create Local Package xml without a Remote Package xml downloaded: " + pkgPrefix);
      return;
    }

    XmlDocument localDoc = new XmlDocument();
    XmlDocument remoteDoc = remotePackageXmls[pkgPrefix];

    XmlNode remotePackageRoot = remoteDoc.SelectSingleNode("/Package");
    XmlNode remoteHierarchy = remoteDoc.SelectSingleNode("/Package/PackageHierarchy");
    XmlNode remoteVirtualParents = remoteDoc.SelectSingleNode("/Package/VirtualParents");
    XmlNode remoteData = remoteDoc.SelectSingleNode("/Package/Data");
    XmlNode remoteDataPackage = remoteData.SelectSingleNode("./Package");

    // ImportNode with deep set to false copies an element and its attributes but not its child
    // nodes.
    XmlNode localPackageRoot = localDoc.ImportNode(remotePackageRoot, false);
    XmlNode localHierarchy = localDoc.ImportNode(remoteHierarchy, true);
    XmlNode localVirtualParents = localDoc.ImportNode(remoteVirtualParents, true);
    XmlNode localData = localDoc.ImportNode(remoteData, false);
    XmlNode localDataPackage = localDoc.ImportNode(remoteDataPackage, false);

    localData.AppendChild(localDataPackage);
    localPackageRoot.AppendChild(localHierarchy);
    localPackageRoot.AppendChild(localVirtualParents);
    localPackageRoot.AppendChild(localData);
    localDoc.AppendChild(localPackageRoot);

    // Save the created xml to persistent storage
    string localPackageXmlPath = DownloadRootPath + pkgPrefix + ".xml";
    // Written with MasterData's writer settings, the same ones SaveLocalPackageXmlFromMemoryToFile
    // uses.
    using (XmlWriter wr = XmlWriter.Create(localPackageXmlPath, MasterData.m_sXMLSettings)) {
      localDoc.Save(wr);
    }
  }

  #endregion

  /// <summary>
  /// Gets a xml with the comparison between what there is in the local Package XML between the remote master version.
  /// </summary>
  private DownloadItem[] GetUpdates(string pkgPrefix) {
    // Returns null when either descriptor is missing, which callers treat as "cannot compare", and
    // an empty array when everything is current.
    List<DownloadItem> updates = new List<DownloadItem>();

    XmlDocument remote;
    if (!remotePackageXmls.TryGetValue(pkgPrefix, out remote)) {
      UnifyDebugger.LogError("Remote Package xml not found for: '" + pkgPrefix + "', cannot compare");
      return null;
    }

    XmlDocument local;
    if (!localPackageXmls.TryGetValue(pkgPrefix, out local)) {
      UnifyDebugger.LogError("Local Package xml not found for: '" + pkgPrefix + "', cannot compare");
      return null;
    }

    XmlNode remotePackage = remote.SelectSingleNode("/Package/Data/Package");
    XmlNode localPackage = local.SelectSingleNode("/Package/Data/Package");

    // Check for chapter updates in remote
    XmlNodeList remoteChapters = remotePackage.SelectNodes("./Chapter");
    foreach (XmlNode remoteChapter in remoteChapters) {
      string chapterPrefix = remoteChapter.Attributes["prefix"].Value;

      XmlNode localChapter = localPackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
      // A chapter missing locally adds the chapter item, then one content item per content, then
      // every video listed under each content, without the storage filter applied to existing
      // chapters.
      if (localChapter == null) {
        // The chapter does not exist, we need to download masterpage and content
        DownloadItem chapterItem = new DownloadItem(DownloadItem.ItemType.Chapter, chapterPrefix);
        updates.Add(chapterItem);
        updates.AddRange(GetContentItems(remoteChapter));

        // Add videos of the content
        XmlNodeList newChapterContents = remoteChapter.SelectNodes("./Content");
        foreach (XmlNode content in newChapterContents) {
          updates.AddRange(GetContentVideos(remoteChapter, content));
        }
        continue;
      }

      // Check if the master pages do not match between our local package xml and the downloaded remote xml
      // If there are updates, download only the masterpage
      bool updateChapter = (remoteChapter.Attributes["masterpage"] == null && localChapter.Attributes["masterpage"] != null)
                            || (remoteChapter.Attributes["masterpage"] != null && localChapter.Attributes["masterpage"] == null)
                            || (remoteChapter.Attributes["masterpage"] != null && localChapter.Attributes["masterpage"] != null
                                                      && remoteChapter.Attributes["masterpage"].Value != localChapter.Attributes["masterpage"].Value)
                            || (remoteChapter.Attributes["masterpagehash"] == null && localChapter.Attributes["masterpagehash"] != null)
                            || (remoteChapter.Attributes["masterpagehash"] != null && localChapter.Attributes["masterpagehash"] == null)
                            || (remoteChapter.Attributes["masterpagehash"] != null && localChapter.Attributes["masterpagehash"] != null
                                                                                   && remoteChapter.Attributes["masterpagehash"].Value.ToLower() != localChapter.Attributes["masterpagehash"].Value.ToLower());
      // A chapter item is added when masterpage or masterpagehash is present on one side only or
      // differs. The hash is compared ignoring case, so "ABC12" matches "abc12", while the
      // masterpage value must match exactly.
      if (updateChapter) {
        updates.Add(new DownloadItem(DownloadItem.ItemType.Chapter, chapterPrefix));
      }

      // Check for contents
      XmlNodeList remoteContents = remoteChapter.SelectNodes("./Content");
      foreach (XmlNode remoteContentNode in remoteContents) {
        string contentPrefix = remoteContentNode.Attributes["prefix"].Value;
        XmlNode localContentNode = localChapter.SelectSingleNode("./Content[@prefix = \"" + contentPrefix + "\"]");
        if (localContentNode == null) {
          updates.Add(GetContentItem(remoteChapter, contentPrefix));
          updates.AddRange(GetContentVideos(remoteChapter, remoteContentNode));
        } else {
          // The timestamps are compared as raw strings, so any textual difference, even in format
          // alone, schedules the content again.
          bool updateContent = remoteContentNode.Attributes["changetimeutc"].Value != localContentNode.Attributes["changetimeutc"].Value;
          if (updateContent)
            updates.Add(GetContentItem(remoteChapter, contentPrefix));

          XmlNodeList remoteVideos = remoteContentNode.SelectNodes("./Videos/Video");
          foreach (XmlNode remoteVideoNode in remoteVideos) {
            // Only videos whose storage attribute equals the name of the Download storage mode are
            // considered for existing content.
            if (remoteVideoNode.Attributes["storage"].Value != VideoInlineComponent.StorageMode.Download.ToString())
              continue;

            string videoPath = remoteVideoNode.Attributes["path"].Value;
            string videoHash = remoteVideoNode.Attributes["hash"].Value;

            XmlNode localVideoNode = localContentNode.SelectSingleNode("./Videos/Video[@path = \"" + videoPath + "\"]");
            // A video is queued when it has no local entry with the same path or when its hash
            // differs, ignoring case.
            bool updateVideo = localVideoNode == null || localVideoNode.Attributes["hash"].Value.ToLower() != remoteVideoNode.Attributes["hash"].Value.ToLower();
            if (updateVideo) {
              updates.Add(GetContentVideo(remoteChapter, remoteContentNode, videoPath));
            }
          }
        }
      }
    }

    // Items come out in discovery order; ProcessDownloadQueue later drops nulls and sorts them by
    // type.
    return updates.ToArray();
  }

  private DownloadItem[] GetContentItems(XmlNode chapter) {
    XmlNodeList remoteContents = chapter.SelectNodes("./Content");
    List<DownloadItem> contents = new List<DownloadItem>();

    // Add package pages and side pages
    foreach (XmlNode content in remoteContents) {
      contents.Add(GetContentItem(chapter, content.Attributes["prefix"].Value));
    }

    return contents.ToArray();
  }

  /// <summary>
  /// Returns null when the chapter has no content with that prefix; ProcessDownloadQueue filters
  /// those nulls out.
  /// </summary>
  private DownloadItem GetContentItem(XmlNode chapter, string contentPrefix) {
    XmlNode content = chapter.SelectSingleNode("./Content[@prefix = \"" + contentPrefix + "\"]");
    if (content == null) {
      return null;
    }

    // The id has the form "chapterPrefix:contentPrefix", e.g. "ch1:intro", which DownloadContent
    // splits back into exactly two parts.
    DownloadItem contentItem = new DownloadItem(DownloadItem.ItemType.Content, chapter.Attributes["prefix"].Value + ":" + contentPrefix);
    return contentItem;
  }

  private DownloadItem[] GetContentVideos(XmlNode chapter, XmlNode content) {
    XmlNodeList remoteVideos = content.SelectNodes("./Videos/Video");
    List<DownloadItem> videos = new List<DownloadItem>();

    foreach (XmlNode video in remoteVideos) {
      videos.Add(GetContentVideo(chapter, content, video.Attributes["path"].Value));
    }

    return videos.ToArray();
  }

  private DownloadItem GetContentVideo(XmlNode chapter, XmlNode content, string videoPath) {
    XmlNode video = content.SelectSingleNode("./Videos/Video[@path = \"" + videoPath + "\"]");
    // The id has the form "chapter:content:path", e.g. "ch1:intro:clip.mp4". DownloadVideo splits
    // on ':' and accepts only three parts.
    DownloadItem videoItem = new DownloadItem(DownloadItem.ItemType.Video, chapter.Attributes["prefix"].Value + ":" + content.Attributes["prefix"].Value + ":" + videoPath);
    videoItem.videoHash = video.Attributes["hash"].Value;
    return videoItem;
  }

  public delegate void DownloadFileFinishedCallback();
  /// <summary>
  /// Downloads one file from the remote base URL plus filePath and writes it to savePath. The
  /// finish callback is invoked on every exit path, so the waiting loops in callers always end, and
  /// success is reported only through downloadFileFailed.
  /// </summary>
  private IEnumerator DownloadFile(string filePath, string savePath, DownloadFileFinishedCallback finishCallback) {
    string url = MasterData.m_sRemoteUrl + filePath;
    // Starts out pessimistic; every early exit below leaves it true.
    downloadFileFailed = true;

    // Refuses to write anywhere outside the persistent download root.
    if (!IsInsideDownloadRoot(savePath)) {
      UnifyDebugger.LogError("DownloadManager: Save path '" + savePath + "' is outside of the download folder, skipping download of '" + url + "'");
      finishCallback();
      yield break;
    }

    WWW www = GetAuthWWW(url);
    currentDownloadTimeout = 0.0f;
    float lastProgress = 0f;
    UnifyDebugger.Log("Using download timeout: " + downloadTimeout);
    float byteThreshold = Mathf.Max(downloadTimeoutByteThreshold, 300f);

    // The stall timer restarts whenever progress changes. With a 10-second timeout, a download
    // that reaches 0.2 after 3 seconds and 0.5 after 9 seconds is only abandoned 10 seconds after
    // the last change.
    while (!www.isDone && currentDownloadTimeout < downloadTimeout) {
      yield return new WaitForEndOfFrame();
      currentDownloadTimeout += Time.deltaTime;

      if (www.progress != lastProgress) {
        UnifyDebugger.Log("Resetting timeout");
        lastProgress = www.progress;
        currentDownloadTimeout = 0f;
      }
    }

    // Recorded separately from the error check, so ProcessDownloadQueue can charge the stalled
    // time against maxTimeBeforeAborting.
    timeouted = currentDownloadTimeout >= downloadTimeout;
    if (timeouted) {
      UnifyDebugger.LogError("Download timeouted for file: " + url);
    }

    // A request abandoned by the stall timer is still running here, so it fails this check
    // together with real HTTP errors.
    if (!string.IsNullOrEmpty(www.error) || !www.isDone) {
      UnifyDebugger.LogError("DownloadManager: Failed to download file in '" + url + "': " + www.error);
      finishCallback();
      yield break;
    }

    SaveFileInPath(www.bytes, savePath);
    finishCallback();
  }

  /// <summary>
  /// GetFullPath resolves segments such as "..", so "root/pkgA/../../x" resolves outside and is
  /// rejected. The root keeps its trailing separator, so a sibling folder like "root2" does not
  /// pass the ordinal prefix test. Paths that GetFullPath cannot resolve make it return false.
  /// </summary>
  private static bool IsInsideDownloadRoot(string path) {
    try {
      string root = Path.GetFullPath(DownloadRootPath);
      string full = Path.GetFullPath(path);
      return full.StartsWith(root, StringComparison.Ordinal);
    } catch (Exception) {
      return false;
    }
  }

  private void SaveFileInPath(byte[] data, string path) {
    // Removes the file name text to get the directory, e.g. ".../pkgA/intro_p1.unity3d" becomes
    // ".../pkgA/", and creates it when missing.
    string rootDir = path.Replace(Path.GetFileName(path), string.Empty);
    if (!Directory.Exists(rootDir)) {
      Directory.CreateDirectory(rootDir);
    }

    try {
      File.WriteAllBytes(path, data);
    } catch (Exception e) {
      UnifyDebugger.LogError("DownloadManager: Failed to save file to path '" + path + "': " + e.Message);
      return;
    }

    // Clears downloadFileFailed only when the file can be seen on disk after the write.
    if (!File.Exists(path)) {
      UnifyDebugger.LogError("DownloadManager: Failed to save file to path '" + path + "', wrote file but it's not there");
    } else {
      downloadFileFailed = false;
    }

    // The backup-flag request is raised only for files that were written successfully.
    if (!downloadFileFailed) {
      SetBackupFlagForFile(path);
    }
  }

  public bool IsPackagePPBlocked(string pkgPrefix) {
    // Default 1 makes a package with no stored flag count as blocked.
    return !(PlayerPrefs.GetInt(DownloadStatePPKey + pkgPrefix, 1) == 0);
  }

  private void SetPackagePPBlocked(string pkgPrefix, bool block) {
    // Saved immediately so the flag survives the app being killed during a download.
    PlayerPrefs.SetInt(DownloadStatePPKey + pkgPrefix, block ? 1 : 0);
    PlayerPrefs.Save();
  }

  public bool IsDownloadingSomething() {
    return isDownloadingSomething;
  }

  #region Downloads Queue management
  /// <summary>
  /// An iterator, so nothing happens until it is started or iterated. NotReady, Paused, and Ready
  /// with pending updates are queued as Queued. InProgress switches to Paused, so calling it twice
  /// toggles a running download. Queued, and Ready without updates, do nothing.
  /// </summary>
  public IEnumerator EnqueueDownload(string pkgPrefix, bool processQueue = true) {
    UnifyDebugger.Log("DownloadManager: called for Package: " + pkgPrefix);
    PackageDownloadState pkgState = GetPackageDownloadState(pkgPrefix);

    if (pkgState == PackageDownloadState.NotReady || (pkgState == PackageDownloadState.Ready && PackageHasUpdates(pkgPrefix)) || pkgState == PackageDownloadState.Paused) {
      if (!queuedDownloads.Contains(pkgPrefix)) {
        queuedDownloads.Enqueue(pkgPrefix);
      }

      SetPackageDownloadState(pkgPrefix, PackageDownloadState.Queued);

      // Passing processQueue false lets a caller queue several packages and then start them all
      // with StartQueuedDownloads.
      if (!isDownloadingSomething) {
        if (processQueue) {
          StartCoroutine(ProcessDownloadQueue());
        }
      }
    } else if (pkgState == PackageDownloadState.InProgress) {
      SetPackageDownloadState(pkgPrefix, PackageDownloadState.Paused);
    }
    yield break;
  }

  /// <summary>
  /// One log file per download, named with the package and time to the minute; a second download of
  /// the same package in the same minute overwrites the first log.
  /// </summary>
  private StreamWriter CreateUpdateLogFileWriter(string pkgPrefix) {
    string pathToUpdateLogsDir = Application.persistentDataPath + "/UpdateLogs/";
    if (!Directory.Exists(pathToUpdateLogsDir)) {
      Directory.CreateDirectory(pathToUpdateLogsDir);
    }
    string dateStr = System.DateTime.Now.ToString("dd-MM-yyyy_HHmm");
    string fileName = "UpdateLog_" + pkgPrefix + "_" + dateStr + ".log";
    SetBackupFlagForFile(pathToUpdateLogsDir + fileName);
    return new StreamWriter(pathToUpdateLogsDir + fileName);
  }

  private void InsertUpdateLogEntry(StreamWriter writer, string entry) {
    string dateStr = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
    writer.WriteLine(dateStr + "    " + entry);
  }

  /// <summary>
  ///  Execute the pending downloads queue, if it was empty, start it. This function cannot be called while
  /// the queue is being executed, you must wait until current pkg is done before you can call the function again.
  /// </summary>
  public void StartQueuedDownloads() {
    // Has no effect while a package is downloading or when the queue is empty, since
    // ProcessDownloadQueue checks both.
    StartCoroutine(ProcessDownloadQueue());
  }

  /// <summary>
  /// Downloads the items of one dequeued package in order, retries failures, stores what is left,
  /// and then starts itself again while packages remain queued.
  /// </summary>
  private IEnumerator ProcessDownloadQueue() {
    if (isDownloadingSomething) {
      UnifyDebugger.LogError("DownloadManager: ProcessDownloadQueue called while already downloading something");
      yield break;
    }

    if (queuedDownloads.Count <= 0) {
      UnifyDebugger.Log("Tried to start downloading with the queue empty");
      yield break;
    }

    // Dequeue Package
    string pkgPrefix = queuedDownloads.Dequeue();
    // Null updates mean the descriptors could not be compared. The package is marked failed and
    // skipped, and the queue moves on.
    if (packageData[pkgPrefix].updates == null) {
      UnifyDebugger.LogError("DownloadManager: No updates could be computed for Package '" + pkgPrefix + "', cannot download");
      SetPackageDownloadState(pkgPrefix, PackageDownloadState.NotReady);
      packageData[pkgPrefix].failed = true;
      if (OnConnectionFail != null) {
        OnConnectionFail(this, null);
      }
      if (queuedDownloads.Count > 0) {
        StartCoroutine(ProcessDownloadQueue());
      }
      yield break;
    }
    currentPackageDownloading = pkgPrefix;
    StreamWriter updateLog = CreateUpdateLogFileWriter(pkgPrefix);

    // Update State
    isDownloadingSomething = true;
    analyticsParameters = new AnalyticsParameter();
    analyticsParameters.location = AppController.CurrentLocation == null ? "NOT AVAILABLE" : AppController.CurrentLocation;
    analyticsParameters.packageName = AppController.CurrentLocation == null || AppController.CurrentPackage == null || AppController.CurrentPackage.data == null ? "NOT AVAILABLE" : AppController.CurrentPackage.data.prefix;
    // Page index is converted to a 1-based number, and 0 means no current page.
    analyticsParameters.pageNumber = AppController.CurrentPage == null ? 0 : AppController.CurrentPage.Index + 1;
    analyticsParameters.eventDescriptor = "PACKAGE_DOWNLOAD";

    if (!string.IsNullOrEmpty(ValidationHashCheck.editorKey)) {
      analyticsParameters.editorKey = ValidationHashCheck.editorKey;
    } else {
      analyticsParameters.editorKey = "NONE";
    }

    if (!string.IsNullOrEmpty(ValidationHashCheck.userToken)) {
      analyticsParameters.userToken = ValidationHashCheck.userToken;
    } else {
      analyticsParameters.userToken = "NONE";
    }

    AnalyticsEvents.OnLogEventEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download started", pkgPrefix, 0, analyticsParameters);
    downloadTimer.Start();

    InsertUpdateLogEntry(updateLog, "Starting...");
    // Blocking before any file is written means an app killed mid-download finds the package
    // blocked and NotReady on the next launch.
    SetPackagePPBlocked(pkgPrefix, true);
    SetPackageDownloadState(pkgPrefix, PackageDownloadState.InProgress);
    packageData[pkgPrefix].failed = false;

    // Start processing updates
    bool failedToPerformUpdate = false;
    currentTimeBeforeAborting = 0f;
    // Null entries are dropped and the rest sorted by the numeric value of the item type. OrderBy
    // is stable, so items of one type keep the order GetUpdates produced.
    DownloadItem[] downloadItems = packageData[pkgPrefix].updates.Where(k => k != null).ToArray();
    downloadItems = downloadItems.OrderBy(k => (int)k.type).ToArray();
    Queue<DownloadItem> downloadQueue = new Queue<DownloadItem>(downloadItems);

    // If there are updates that we could not satisfy, try again
    while (downloadQueue.Count > 0) {
      // Pause is only honoured between items, and the remaining items are kept for a later resume.
      if (GetPackageDownloadState(pkgPrefix) == PackageDownloadState.Paused) {
        failedToPerformUpdate = true;
        InsertUpdateLogEntry(updateLog, "Download paused");
        break;
      }

      // Based on the unfiltered update count. For example, 10 updates with 2 null leaves 8 queued,
      // so progress starts at 0.2; a failed item is re-queued, so the count does not drop on
      // failure.
      packageData[pkgPrefix].progress = 1 - ((float)downloadQueue.Count / (float)packageData[pkgPrefix].updates.Length);
      DownloadItem content = downloadQueue.Dequeue();

      InsertUpdateLogEntry(updateLog, "Dequeued item: type=" + content.type + " contentId=" + content.contentId + " numTries=" + content.numTries);
      content.numTries++;
      content.failed = false;

      bool itemFinished = false;
      InsertUpdateLogEntry(updateLog, "Starting item download routine");

      // Each item runs in its own coroutine, and its callback sets itemFinished; the loop below
      // waits for that rather than yielding on the coroutine.
      switch (content.type) {
        case DownloadItem.ItemType.Chapter:
          StartCoroutine(DownloadChapter(pkgPrefix, content, (item) => {
            itemFinished = true;
            content.failed = item.failed;
          }));
          break;
        case DownloadItem.ItemType.Content:
          StartCoroutine(DownloadContent(pkgPrefix, content, (item) => {
            itemFinished = true;
            content.failed = item.failed;
          }));
          break;
        case DownloadItem.ItemType.Video:
          StartCoroutine(DownloadVideo(pkgPrefix, content, (item) => {
            itemFinished = true;
            content.failed = item.failed;
          }));
          break;
        default:
          UnifyDebugger.LogError("Not initialized DownloadItem received with info: " + content.contentId);
          itemFinished = true;
          break;
      }

      while (!itemFinished && !content.failed) {
        // This type of coroutine check is needed to avoid starting a discussion of waiting between several coroutines within a queue loop
        yield return new WaitForEndOfFrame();
        UnifyDebugger.Log("Waiting in ProcessDownloadQueue");
      }

      InsertUpdateLogEntry(updateLog, "Finished item download routine");

      /// The coroutine could be stopped or fail, forcing the condition, check flags
      if (content.failed) {
        // Reloading from disk drops nodes and attribute changes the failed item made in memory but
        // never saved, such as a chapter node appended before its download failed.
        LoadLocalPackageXml(pkgPrefix);

        // Each consecutive timed-out failure adds one downloadTimeout. With 10 seconds and a
        // 30-second budget, the third consecutive timeout aborts the package; any success, or a
        // failure without a timeout, starts the count again.
        if (timeouted) {
          currentTimeBeforeAborting += downloadTimeout;
          timeouted = false;

          if (currentTimeBeforeAborting >= maxTimeBeforeAborting) {
            failedToPerformUpdate = true;
            UnifyDebugger.Log("Aborting download process because reached maxTimeBeforeAborting (" + maxTimeBeforeAborting + ")");
            downloadQueue.Enqueue(content);
            itemFailed = content.contentId;
            break;
          }
        } else {
          currentTimeBeforeAborting = 0f;
        }

        // Exceeding the retry limit aborts the package. The item goes back into the queue so it is
        // part of the remaining updates saved below.
        if (content.numTries > MaxNumRetry) {
          InsertUpdateLogEntry(updateLog, "Content failed to download: passed max number of retry, aborting update process");
          failedToPerformUpdate = true;

          // Enqueue back the failed pkg
          downloadQueue.Enqueue(content);
          itemFailed = content.contentId;
          break;
        } else {
          InsertUpdateLogEntry(updateLog, "Content failed to download: will enqueue for later retry");
          // Re-queued at the back, so the other pending items are tried before this one again.
          downloadQueue.Enqueue(content);
        }
      } else {
        InsertUpdateLogEntry(updateLog, "Content downloaded successfully: " + content.contentId);
        currentTimeBeforeAborting = 0f;
      }
    }

    if (!failedToPerformUpdate) {
      InsertUpdateLogEntry(updateLog, "Update process complete: unblocking Package and setting to Ready state");
      // The queue is empty at this point, so the stored updates become an empty array and
      // PackageHasUpdates returns false.
      packageData[pkgPrefix].updates = downloadQueue.ToArray();
      packageData[pkgPrefix].failed = false;

      SetPackagePPBlocked(pkgPrefix, false);
      SetPackageDownloadState(pkgPrefix, PackageDownloadState.Ready);

      // Analytics: Download completed
      AnalyticsEvents.OnLogTimingEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download completed", currentPackageDownloading, downloadTimer.ElapsedMilliseconds, analyticsParameters);
      AnalyticsEvents.OnLogEventEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download completed", currentPackageDownloading, downloadTimer.ElapsedMilliseconds, analyticsParameters);
    } else {
      InsertUpdateLogEntry(updateLog, "Update process failed to complete or has been paused by the user, blocking Package");
      // Only items not yet done, including the one that caused the abort, remain as updates, so a
      // later EnqueueDownload resumes from them.
      DownloadItem[] remainingItems = downloadQueue.ToArray();
      packageData[pkgPrefix].updates = remainingItems;

      SetPackagePPBlocked(pkgPrefix, true);
      // A paused package keeps its Paused state, is not marked failed, and raises no failure event
      // or analytics.
      if (GetPackageDownloadState(pkgPrefix) != PackageDownloadState.Paused) {
        SetPackageDownloadState(pkgPrefix, PackageDownloadState.NotReady);
        packageData[pkgPrefix].failed = true;

        if (OnConnectionFail != null) {
          OnConnectionFail(this, null);
        }

        // Analytics: Download fail detected
        AnalyticsEvents.OnLogTimingEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download failed", currentPackageDownloading + " (" + itemFailed + ")", downloadTimer.ElapsedMilliseconds, analyticsParameters);
        AnalyticsEvents.OnLogEventEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download failed", currentPackageDownloading + " (" + itemFailed + ")", downloadTimer.ElapsedMilliseconds, analyticsParameters);
      }
    }

    // Update Current State
    isDownloadingSomething = false;
    currentPackageDownloading = string.Empty;
    analyticsParameters = null;

    downloadTimer.Reset();

    updateLog.Close();
    // Chains to the next queued package after isDownloadingSomething has been cleared, so the
    // guard at the top does not reject it.
    if (queuedDownloads.Count > 0) {
      StartCoroutine(ProcessDownloadQueue());
    }
  }

  /// <summary>
  /// Sends an "interrupted" timing event when the component is destroyed in the middle of a package
  /// download.
  /// </summary>
  private void OnDestroy() {
    if (isDownloadingSomething && downloadTimer.ElapsedMilliseconds > 0 
                               && !string.IsNullOrEmpty(currentPackageDownloading) 
                               && analyticsParameters != null) {
      UnifyDebugger.Log("-----------Download interrupted");
      AnalyticsEvents.OnLogTimingEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download interrupted", currentPackageDownloading, downloadTimer.ElapsedMilliseconds, analyticsParameters);
      AnalyticsEvents.OnLogEventEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download interrupted", currentPackageDownloading, downloadTimer.ElapsedMilliseconds, analyticsParameters);
      downloadTimer.Reset();
    }
  }
  /// <summary>
  /// Unity passes true when the application is being paused, so the "background" event is sent on
  /// entering the background while a download runs; the timer is not stopped.
  /// </summary>
  private void OnApplicationPause(bool focusStatus) {
    if (focusStatus && isDownloadingSomething && downloadTimer.ElapsedMilliseconds > 0 
                               && !string.IsNullOrEmpty(currentPackageDownloading) 
                               && analyticsParameters != null) {
      AnalyticsEvents.OnLogTimingEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download background", currentPackageDownloading, downloadTimer.ElapsedMilliseconds, analyticsParameters);
      AnalyticsEvents.OnLogEventEventTrigger(AnalyticsEvents.UnifyEventsTag, "Download background", currentPackageDownloading, downloadTimer.ElapsedMilliseconds, analyticsParameters);
    }
  }



  public delegate void DownloadItemFinishedCallback(DownloadItem item);

  /// <summary>
  /// Copies the chapter's masterpage attributes from remote to local, downloads the masterpage
  /// bundle when one is named, and saves the local descriptor. For package "pkgA" and masterpage
  /// "mp1", the file is base + "pkgA/mp1_p1.unity3d", saved under the same relative path in the
  /// download root.
  /// </summary>
  public IEnumerator DownloadChapter(string pkgPrefix, DownloadItem item, DownloadItemFinishedCallback callback) {
    string chapterPrefix = item.contentId;

    UnifyDebugger.Log("DownloadController: Trying to download Chapter '" + chapterPrefix + "' from '" + pkgPrefix + "'");

    XmlDocument remote;
    if (!remotePackageXmls.TryGetValue(pkgPrefix, out remote)) {
      UnifyDebugger.LogError("DownloadController: Remote not found in DownloadChapter()");
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlDocument local;
    if (!localPackageXmls.TryGetValue(pkgPrefix, out local)) {
      UnifyDebugger.LogError("DownloadController: Local not found in DownloadChapter()");
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlNode remotePackage = remote.SelectSingleNode("/Package/Data/Package");
    XmlNode localPackage = local.SelectSingleNode("/Package/Data/Package");

    XmlNode remoteChapter = remotePackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
    XmlNode localChapter = localPackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
    bool newChapter = false;
    // A missing chapter is appended before its bundle is downloaded; on failure
    // ProcessDownloadQueue reloads the descriptor from disk, which removes it.
    if (localChapter == null) {
      localChapter = local.ImportNode(remoteChapter, false);
      localPackage.AppendChild(localChapter);
      newChapter = true;
    }

    // Compare masterpages in case we need to update
    bool masterPageUpdate = (remoteChapter.Attributes["masterpage"] == null && localChapter.Attributes["masterpage"] != null)
                            || (remoteChapter.Attributes["masterpage"] != null && localChapter.Attributes["masterpage"] == null)
                             || (remoteChapter.Attributes["masterpage"] != null && localChapter.Attributes["masterpage"] != null
                                                      && remoteChapter.Attributes["masterpage"].Value != localChapter.Attributes["masterpage"].Value)
                            || (remoteChapter.Attributes["masterpagehash"] == null && localChapter.Attributes["masterpagehash"] != null)
                            || (remoteChapter.Attributes["masterpagehash"] != null && localChapter.Attributes["masterpagehash"] == null)
                            || (remoteChapter.Attributes["masterpagehash"] != null && localChapter.Attributes["masterpagehash"] != null
                                                                                   && remoteChapter.Attributes["masterpagehash"].Value.ToLower() != localChapter.Attributes["masterpagehash"].Value.ToLower());

    // Attributes are updated in memory first, but they only reach disk through the save at the
    // end, after the bundle is written. A remote chapter without masterpage removes the local
    // attribute and downloads nothing.
    if (masterPageUpdate || newChapter) {
      // We need to change the path to download in both the local and remote version
      if (localChapter.Attributes["masterpage"] == null) {
        // The attributes are created empty so the assignments below always have a target.
        localChapter.Attributes.Append(local.CreateAttribute("masterpage"));
      }
      if (localChapter.Attributes["masterpagehash"] == null) {
        localChapter.Attributes.Append(local.CreateAttribute("masterpagehash"));
      }

      if (remoteChapter.Attributes["masterpage"] != null) {
        localChapter.Attributes["masterpage"].Value = remoteChapter.Attributes["masterpage"].Value;
      } else {
        localChapter.Attributes.Remove(localChapter.Attributes["masterpage"]);
      }

      if (remoteChapter.Attributes["masterpagehash"] != null) {
        localChapter.Attributes["masterpagehash"].Value = remoteChapter.Attributes["masterpagehash"].Value;
      } else {
        localChapter.Attributes.Remove(localChapter.Attributes["masterpagehash"]);
      }

      // Check if downloadable
      if (remoteChapter.Attributes["masterpage"] != null && !string.IsNullOrEmpty(remoteChapter.Attributes["masterpage"].Value)) {
        // Try downloading the masterpage and write it in the specified path like url + chapterPrefix + packageprefix + size
        string masterPageUrl = pkgPrefix + "/" + remoteChapter.Attributes["masterpage"].Value + "_p1.unity3d";
        string masterPagePath = DownloadRootPath + masterPageUrl;

        bool downloadFinished = false;
        StartCoroutine(DownloadFile(masterPageUrl, masterPagePath, () => {
          downloadFinished = true;
        }));

        while (!downloadFinished) {
          yield return new WaitForEndOfFrame();
          UnifyDebugger.Log("Waiting in DownloadChapter");
        }

        // Read right after the callback; valid only because no other DownloadFile runs at the same
        // time.
        if (downloadFileFailed) {
          item.failed = true;
          callback(item);
          yield break;
        }
      }
    }

    // A failed save turns into an item failure, so the queue retries it.
    try {
      SaveLocalPackageXmlFromMemoryToFile(pkgPrefix);
    } catch (Exception e) {
      UnifyDebugger.LogException(e);
      item.failed = true;
      callback(item);
      yield break;
    }

    UnifyDebugger.Log("DownloadController: Updated Chapter ('" + chapterPrefix + "')");
    callback(item);
  }

  /// <summary>
  /// Expects an id of the form "chapter:content". It downloads every page bundle, any side-page
  /// bundles and the optional screenshots bundle, then saves the local descriptor.
  /// </summary>
  public IEnumerator DownloadContent(string pkgPrefix, DownloadItem item, DownloadItemFinishedCallback callback) {
    string[] info = item.contentId.Split(':');
    if (info.Length != 2) {
      UnifyDebugger.LogError("DownloadManager: DownloadContent() was called with invalid item info: " + item.contentId);
      item.failed = true;
      callback(item);
      yield break;
    }
    
    string chapterPrefix = info[0];
    string contentPrefix = info[1];

    UnifyDebugger.Log("DownloadManager: Trying to download Content '" + item.contentId + "'");

    XmlDocument remote;
    if (!remotePackageXmls.TryGetValue(pkgPrefix, out remote)) {
      UnifyDebugger.LogError("DownloadManager: Remote not found in DownloadContent()");
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlDocument local;
    if (!localPackageXmls.TryGetValue(pkgPrefix, out local)) {
      UnifyDebugger.LogError("DownloadManager: Local not found in DownloadContent()");
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlNode remotePackage = remote.SelectSingleNode("/Package/Data/Package");
    XmlNode localPackage = local.SelectSingleNode("/Package/Data/Package");

    XmlNode remoteChapter = remotePackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
    XmlNode localChapter = localPackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
    if (remoteChapter == null || localChapter == null) {
      UnifyDebugger.LogError("DownloadManager: Local or Remote Chapter not found: " + item.contentId);
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlNode remoteContent = remoteChapter.SelectSingleNode("./Content[@prefix = \"" + contentPrefix + "\"]");
    XmlNode localContent = localChapter.SelectSingleNode("./Content[@prefix = \"" + contentPrefix + "\"]");

    // A new content node is copied with its attributes only; an existing one gets the remote
    // changetimeutc. Both changes stay in memory until every bundle has downloaded.
    if (localContent == null) {
      localContent = local.ImportNode(remoteContent, false);
      localChapter.AppendChild(localContent);
    } else {
      localContent.Attributes["changetimeutc"].Value = remoteContent.Attributes["changetimeutc"].Value;
    }

    XmlNodeList remotePages = remoteContent.SelectNodes("./Page");
    // Pages are looked up by id 1 through the number of Page nodes, so 3 pages give _p1, _p2 and
    // _p3.
    int numLessonPages = remotePages.Count;

    UnifyDebugger.Log("DownloadController: Trying to download " + numLessonPages + " Content page bundles");
    for (int i = 1; i <= numLessonPages; i++) {
      XmlNode remotePageNode = remoteContent.SelectSingleNode("./Page[@id = \"" + i + "\"]");
      XmlNode localPageNode = localContent.SelectSingleNode("./Page[@id = \"" + i + "\"]");

      // Only missing page nodes are copied, with their children, but every page bundle is
      // downloaded again on each content update.
      if (localPageNode == null) {
        localPageNode = local.ImportNode(remotePageNode, true);
        localContent.AppendChild(localPageNode);
      }

      // Relative path for both the URL and the local file, e.g. "pkgA/intro_p2.unity3d".
      string pageBundleUrl = pkgPrefix + "/" + contentPrefix + "_p" + i + ".unity3d";
      string pageBundlePath = DownloadRootPath + pageBundleUrl;

      UnifyDebugger.Log("DownloadManager: Trying to download " + pageBundleUrl + " page bundle from '" + pageBundleUrl + "'");

      bool downloadFinished = false;
      StartCoroutine(DownloadFile(pageBundleUrl, pageBundlePath, () => {
        downloadFinished = true;
      }));

      while (!downloadFinished) {
        yield return new WaitForEndOfFrame();
        UnifyDebugger.Log("Waiting in DownloadContent #1");
      }

      if (downloadFileFailed) {
        UnifyDebugger.LogError("DownloadManager: Error while downloading Content page bundle (" + contentPrefix + ")");
        item.failed = true;
        callback(item);
        yield break;
      }

      // Check if there is a SidePage for this page and download
      if (remotePageNode.SelectSingleNode("./SidePage") != null) {
        string sidePageBundleUrl = pkgPrefix + "/" + contentPrefix + "_p" + i + "s.unity3d";
        string sidePageBundlePath = DownloadRootPath + sidePageBundleUrl;

        UnifyDebugger.Log("DownloadManager: Trying to download '" + contentPrefix + "_p" + i + "s' page bundle from '" + pageBundleUrl + "'");

        downloadFinished = false;
        StartCoroutine(DownloadFile(sidePageBundleUrl, sidePageBundlePath, () => {
          downloadFinished = true;
        }));

        while (!downloadFinished) {
          yield return new WaitForEndOfFrame();
          UnifyDebugger.Log("Waiting in DownloadContent #2");
        }

        if (downloadFileFailed) {
          UnifyDebugger.LogError("DownloadManager: Error while downloading Content SidePage bundle (" + contentPrefix + ")");
          item.failed = true;
          callback(item);
          yield break;
        }
      }
    }

    // Finally download one bundle with all screenshots for content
    if (MasterData.ScreenshotsEnabled && numLessonPages > 0) {
      string screenshotBundleUrl = pkgPrefix + "/" + contentPrefix + "_Screenshots.unity3d";
      string screenshotBundlePath = DownloadRootPath + screenshotBundleUrl;

      UnifyDebugger.Log("DownloadController: Trying to download screenshots bundle from '" + screenshotBundleUrl + "'");

      bool downloadFinished = false;
      StartCoroutine(DownloadFile(screenshotBundleUrl, screenshotBundlePath, () => {
        downloadFinished = true;
      }));

      while (!downloadFinished) {
        yield return new WaitForEndOfFrame();
        UnifyDebugger.Log("Waiting in DownloadContent #3");
      }

      if (downloadFileFailed) {
        UnifyDebugger.LogError("DownloadManager: Error while downloading Content screenshots bundle (" + contentPrefix + ")");
        item.failed = true;
        callback(item);
        yield break;
      }
    }

    try {
      SaveLocalPackageXmlFromMemoryToFile(pkgPrefix);
    } catch (Exception e) {
      UnifyDebugger.LogException(e);
      item.failed = true;
      callback(item);
      yield break;
    }

    UnifyDebugger.Log("DownloadController: Content downloaded and LocalPackageXml updated");
    callback(item);
  }

  /// <summary>
  /// Expects an id of the form "chapter:content:path". It needs the content already present
  /// locally, then downloads the file and records its hash.
  /// </summary>
  public IEnumerator DownloadVideo(string pkgPrefix, DownloadItem item, DownloadItemFinishedCallback callback) {
    string[] info = item.contentId.Split(':');
    if (info.Length != 3) {
      UnifyDebugger.LogError("DownloadManager: DownloadVideo() was called with invalid item info: " + item.contentId);
      item.failed = true;
      callback(item);
      yield break;
    }

    string chapterPrefix = info[0];
    string contentPrefix = info[1];
    string videoPath = info[2];

    XmlDocument remote;
    if (!remotePackageXmls.TryGetValue(pkgPrefix, out remote)) {
      UnifyDebugger.LogError("DownloadManager: Remote not found in DownloadContent()");
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlDocument local;
    if (!localPackageXmls.TryGetValue(pkgPrefix, out local)) {
      UnifyDebugger.LogError("DownloadManager: Local not found in DownloadContent()");
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlNode remotePackage = remote.SelectSingleNode("/Package/Data/Package");
    XmlNode localPackage = local.SelectSingleNode("/Package/Data/Package");

    XmlNode remoteChapter = remotePackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
    XmlNode localChapter = localPackage.SelectSingleNode("./Chapter[@prefix = \"" + chapterPrefix + "\"]");
    if (remoteChapter == null || localChapter == null) {
      UnifyDebugger.LogError("DownloadManager: Local or Remote Chapter not found: " + item.contentId);
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlNode remoteContent = remoteChapter.SelectSingleNode("./Content[@prefix = \"" + contentPrefix + "\"]");
    XmlNode localContent = localChapter.SelectSingleNode("./Content[@prefix = \"" + contentPrefix + "\"]");
    // The item fails and is re-queued, so it is tried again after the pending content items.
    if (localContent == null) {
      // This case can happen if the chapter and content both fail to download, but the package remains downloading
      // so the priority is to download again the contents since those are needed for the videos
      UnifyDebugger.Log("Won't download video because it's content has not finished yet: " + item.contentId);
      item.failed = true;
      callback(item);
      yield break;
    }

    XmlNode remoteVideoRoot = remoteContent.SelectSingleNode("./Videos");
    XmlNode localVideoRoot = localContent.SelectSingleNode("./Videos");
    // A missing Videos node is copied without children so that individual Video entries can be
    // added one at a time.
    if (localVideoRoot == null) {
      localVideoRoot = local.ImportNode(remoteVideoRoot, false);
      localContent.AppendChild(localVideoRoot);
    }

    XmlNode remoteVideo = remoteVideoRoot.SelectSingleNode("./Video[@path = \"" + videoPath + "\"]");
    XmlNode localVideo = localVideoRoot.SelectSingleNode("./Video[@path = \"" + videoPath + "\"]");
    // A new Video entry is copied with its path and hash; an existing one takes the remote hash,
    // which GetUpdates compares on the next run.
    if (localVideo == null) {
      localVideo = local.ImportNode(remoteVideo, false);
      localVideoRoot.AppendChild(localVideo);
    } else {
      localVideo.Attributes["hash"].Value = remoteVideo.Attributes["hash"].Value;
    }

    // Files go under a "video" folder of the package, e.g. "pkgA/video/clip.mp4". Subfolders in
    // the path are created by SaveFileInPath.
    string videoFileUrl = pkgPrefix + "/video/" + videoPath;
    string videoFilePath = DownloadRootPath + videoFileUrl;

    bool downloadFinished = false;
    StartCoroutine(DownloadFile(videoFileUrl, videoFilePath, () => {
      downloadFinished = true;
    }));

    while (!downloadFinished) {
      yield return new WaitForEndOfFrame();
      UnifyDebugger.Log("Waiting in DownloadVideo");
    }

    if (downloadFileFailed) {
      UnifyDebugger.LogError("DownloadManager: Failed to download Video in '" + videoFileUrl + "'");
      item.failed = true;
      callback(item);
      yield break;
    }

    try {
      SaveLocalPackageXmlFromMemoryToFile(pkgPrefix);
    } catch (Exception e) {
      UnifyDebugger.LogException(e);
      item.failed = true;
      callback(item);
      yield break;
    }

    callback(item);
  }

  /// <summary>
  /// Saves the current local package optmized xml from memory to persistent storage
  /// IMPORTANT: If you change local dictionary after this, then it wont be saved unless
  /// you call Save() again.
  /// </summary>
  public bool SaveLocalPackageXmlFromMemoryToFile(string pkgPrefix) {
    // Writes the in-memory mirror to root + prefix + ".xml", replacing the file, and returns false
    // when no mirror is loaded for the prefix.
    XmlDocument localXmlDoc;
    if (!localPackageXmls.TryGetValue(pkgPrefix, out localXmlDoc)) {
      UnifyDebugger.LogError("DownloadManager: SaveLocalPackageXmlFromMemoryToFile failed: pkgPrefix not found '" + pkgPrefix + "'");
      return false;
    }

    string localPath = DownloadRootPath + pkgPrefix + ".xml";
    using (XmlWriter wr = XmlWriter.Create(localPath, MasterData.m_sXMLSettings)) {
      localXmlDoc.Save(wr);
    }

    SetBackupFlagForFile(localPath);
    return true;
  }
  #endregion

  #region IO utils
  /// <summary>
  /// Forwards the request to listeners; with none attached, the file is left as it is.
  /// </summary>
  public void SetBackupFlagForFile(string filePath, bool enableBackup = false) {
    if (BackupSetFlagRequestEvent != null) {
      BackupSetFlagRequestEvent(this, new BackupFlagEventArg(filePath, enableBackup));
    }
  }
  #endregion


  #region Inner classes
  /// <summary>
  /// Mutable per-package record shared by the getters, PreparePackageUpdates and
  /// ProcessDownloadQueue.
  /// </summary>
  public class PackageDownloadData {
    public PackageDownloadState state;
    public DownloadItem[] updates;
    public float progress;
    public bool failed;

    /// <summary>
    /// Starts as NotReady with progress 0; updates may be null when the comparison was impossible.
    /// </summary>
    public PackageDownloadData(DownloadItem[] items) {
      updates = items;
      failed = false;
      state = PackageDownloadState.NotReady;
    }
  }
  #endregion

  /// <summary>
  /// Returns a copy, so changes to the array do not affect the registered packages.
  /// </summary>
  public string[] GetDownloadPackageList() {
    if (downloadPkgList == null)
      return null;

    return downloadPkgList.ToArray();
  }
}
