/*
 * Drives one download button for a single package. Touches and SuperTrigger actions become calls
 * on the app-wide DownloadManager, and the manager's state changes come back as textures, a
 * spinner, a progress value and named events. OnEnable takes the manager from AppController and
 * subscribes to its state-change and connection callbacks. Start decides whether the package is
 * built-in, applies the current state and hooks the sibling button's touch. State changes arrive
 * through OnPackageDownloadStateChange, while Update polls the state each frame for the spinner
 * and progress. Events are raised by name through RaiseEvent(string) and through the matching
 * private delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lifecycle order matters here. OnEnable runs before Start, so downloadManager is set before Start
/// queries it. When AppController.instance is null, OnEnable leaves downloadManager null, Start
/// returns before using it, and Update's null check skips polling.
/// </summary>
public class DownloadComponent : BaseComponent
{
	// PROPERTIES
	
	// Package Prefix
	private const string packagePrefixPropertyName = "Package Prefix";
	/// <summary>
	/// Every name/description pair below feeds a SuperTrigger attribute. The action and event names
	/// are also the keys of actionsList and eventsList, so changing one of those strings changes
	/// the key callers must use.
	/// </summary>
	private const string packagePrefixPropertyDesc = "Prefix of the Package that this component will handle";
	
	/// <summary>
	/// Key for every DownloadManager query. When it is null or empty, Start, Update, the state and
	/// connection handlers and most actions return without doing anything.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	public string _packagePrefix; // the private backing store
	
	// Progress (read only)
	private const string progressPropertyName = "Progress";
	private const string progressPropertyDesc = "Progress of the download [0, 1]";
	
	/// <summary>
	/// Only rewritten by UpdateProgress, which runs while the manager reports InProgress. In other
	/// states it keeps the last value read, and nothing here resets it when a new download starts.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	public float _progress; // the private backing store

	// Progress as Text (read only)
	private const string progressTextPropertyName = "Progress Text";
	private const string progressTextPropertyDesc = "Progress of the download [0, 1] converted into string";
	
	// Progress as Text (read only)
	private const string progressPercentageTextPropertyName = "Progress Percentage Text";
	private const string progressPercentageTextPropertyDesc = "Progress percentage of the download [0, 100] converted into string";

	// openLocation
	private const string openLocationPropertyName = "Open Location";
	private const string openLocationPropertyDesc = "The location to open if the package is ready and user presses the button";

	/// <summary>
	/// URI handed to AppController.OpenLocation. OpenLocation also looks it up in the hierarchy
	/// tree to decide whether its parent package is built-in.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	public string _openLocation; // the private backing store
	
	/// <summary>
	/// Chooses which branch of UpdateProgress refreshes progress and raises Progress Changed. Being
	/// public, Unity serializes it even though it is hidden from the inspector.
	/// </summary>
	[HideInInspector]
	public ProgressUpdateFrequency progressUpdateFrequency;

	// set openLocation action
	private const string setOpenLocationActionName = "Set Open Location";
	private const string setOpenLocationActionDesc = "The location to open.";
	/// <summary>
	/// Parameter label for SetOpenLocation. That action takes a string, so it cannot be stored as a
	/// parameterless Action, and it is absent from actionsList.
	/// </summary>
	private const string setOpenLocationActionParam0 = "Location";
	
	// Start Download Action
	private const string startDownloadActionName = "Start Download";
	private const string startDownloadActionDesc = "Description for the <b>Start Download</b> action.";

	// Pause Download Action
	private const string pauseDownloadActionName = "Pause Download";
	private const string pauseDownloadActionDesc = "Description for the <b>Pause Download</b> action.";

	// Erase Package Action
	private const string erasePackageActionName = "Erase Package";
	private const string erasePackageActionDesc = "Description for the <b>Erase Package</b> action.";
	
	// Open Location Action
	private const string openLocationActionName = "Open Location";
	private const string openLocationActionDesc = "Description for the <b>Open Location</b> action.";

	// Check Status Action
	private const string checkStatusActionName = "Check Update Status";
	private const string checkStatusActionDesc = "Description for the <b>Check Update Status</b> action.";
	
	// Download Started Event
	private const string downloadStartedEventName = "Download Started";
	private const string downloadStartedEventDesc = "Description for the <b>Download Started</b> event.";
	
	// Donload Finished Event
	private const string downloadFinishedEventName = "Download Finished";
	private const string downloadFinishedEventDesc = "Description for the <b>Download Finished</b> event.";

	// Donload Paused Event
	private const string downloadPausedEventName = "Download Paused";
	private const string downloadPausedEventDesc = "Description for the <b>Download Paused</b> event.";

	// Donload Queued Event
	private const string downloadQueuedEventName = "Download Queued";
	private const string downloadQueuedEventDesc = "Description for the <b>Download Queued</b> event.";

	// Donload Failed Event
	private const string downloadFailedEventName = "Download Failed";
	private const string downloadFailedEventDesc = "Description for the <b>Download Failed</b> event.";

	// Progress Changed Event
	private const string progressChangedEventName = "Progress Changed";
	private const string progressChangedEventDesc = "Indicates that the progress changed (see Progress Update Frequency in DownloadComponent).";

	// Package Erased Event
	private const string packageErasedEventName = "Package Erased";
	private const string packageErasedEventDesc = "Description for the <b>Package Erased</b> event.";

	// Package Has Update Event
	private const string hasUpdatesEventName = "Package Has Updates";
	private const string hasUpdatesEventDesc = "Description for the <b>Package Has Updates</b> event.";

	// Package Up-to-date Event
	private const string hasNoUpdatesEventName = "Package is Up-to-date";
	private const string hasNoUpdatesEventDesc = "Description for the <b>Package is Up-to-date</b> event.";

	// Donload not ready Event
	private const string downloadNotReadyEventName = "Package is Not Ready";
	private const string downloadNotReadyEventDesc = "Description for the <b>Package is Not Ready</b> event.";

	// Donload in progress Event
	private const string downloadInProgressEventName = "Package Download is in Progress";
	private const string downloadInProgressEventDesc = "Description for the <b>Package Download is in Progress</b> event.";
	
	/// <summary>
	/// Public aliases of the event-name constants. They are the strings handed to RaiseEvent and
	/// the keys of eventsList, so outside code can refer to the same names.
	/// </summary>
	public static readonly string evDownloadStarted = downloadStartedEventName;
	public static readonly string evDownloadFinished = downloadFinishedEventName;
	public static readonly string evDownloadPaused = downloadPausedEventName;
	public static readonly string evDownloadQueued = downloadQueuedEventName;
	public static readonly string evDownloadFailed = downloadFailedEventName;
	public static readonly string evProgressChanged = progressChangedEventName;
	public static readonly string evPackageErased = packageErasedEventName;
	public static readonly string evHasUpdates = hasUpdatesEventName;
	public static readonly string evHasNoUpdates = hasNoUpdatesEventName;
	public static readonly string evDownloadNotReady = downloadNotReadyEventName;
	public static readonly string evDownloadInProgress = downloadInProgressEventName;
	
	/// <summary>
	/// Taken from AppController in OnEnable and not cleared in OnDisable. It stays null when no
	/// AppController exists, which Update checks for.
	/// </summary>
	private DownloadManager downloadManager;
	
	/// <summary>
	/// mainImage shows one of the state textures below, set in OnStateEnter. spinnerImage is
	/// rotated by SpinSpinner, and its renderer is toggled in HideMeshes.
	/// </summary>
	public Image3D mainImage;
	public Image3D spinnerImage;
	
	[HideInInspector]
	public bool showSpinner = true;
	/// <summary>
	/// Degrees per second subtracted from spinnerAngle. At 90 the spinner turns a quarter turn each
	/// second, whatever the frame rate.
	/// </summary>
	[HideInInspector]
	public float spinnerSpeed = 1f;
	
	/// <summary>
	/// One texture per download state, assigned to mainImage in OnStateEnter: NotReady, InProgress,
	/// Paused, Queued and Ready (finishedTexture).
	/// </summary>
	[HideInInspector]
	public Texture notStartedTexture;
	[HideInInspector]
	public Texture inProgressTexture;
	[HideInInspector]
	public Texture pausedTexture;
	[HideInInspector]
	public Texture queuedTexture;
	[HideInInspector]
	public Texture finishedTexture;
	[HideInInspector]
	public Texture spinnerTexture;

	[HideInInspector]
	public Vector3 spinnerPosition;
	[HideInInspector]
	public Vector3 spinnerScale;
	[HideInInspector]
	public bool spinnerVisibleInEditor;
	
	/// <summary>
	/// Grows more negative on each spinning frame and is never wrapped.
	/// </summary>
	private float spinnerAngle = 0f;
	/// <summary>
	/// Whether the spinner should show. It is set true on entering InProgress when showSpinner is
	/// on, and false on entering NotReady, on leaving InProgress and in Start. It reaches the
	/// renderer only through HideMeshes.
	/// </summary>
	bool spinnerVisible = false;

	/// <summary>
	/// Seconds gathered toward the next EverySecond update. When it fires it is reset to zero, not
	/// reduced by one.
	/// </summary>
	private float progressTimer = 0;
	/// <summary>
	/// Highest whole percent already reported in EveryPercent mode.
	/// </summary>
	private int progressAccum = 0;
	
	/// <summary>
	/// Set when StartDownload meets a failed package and asks for a reconnect. OnConnectionSuccess
	/// clears it and calls StartDownload again.
	/// </summary>
	private bool triedToStart = false;

	// for a package with Built-In mode, it's alway Ready
	private bool packageIsBuiltIn = false;

	/// <summary>
	/// Backing delegates for the events declared below. The custom add/remove accessors store
	/// subscribers here so the component can pass these delegates to RaiseEvent and invoke them
	/// itself.
	/// </summary>
	private EventHandler<EventArgs> downloadStartedInvoker;
	private EventHandler<EventArgs> downloadFinishedInvoker;
	private EventHandler<EventArgs> downloadPausedInvoker;
	private EventHandler<EventArgs> downloadQueuedInvoker;
	private EventHandler<EventArgs> downloadFailedInvoker;
	private EventHandler<EventArgs> progressChangedInvoker;
	private EventHandler<EventArgs> packageErasedInvoker;
	private EventHandler<EventArgs> hasUpdatesInvoker;
	private EventHandler<EventArgs> hasNoUpdatesInvoker;
	private EventHandler<EventArgs> downloadNotReadyInvoker;
	private EventHandler<EventArgs> downloadInProgressInvoker;

	// signals (Options -> also call this signal OnXXXX)
	[SuperTriggerEvent(downloadStartedEventName, downloadStartedEventDesc)]
	public event EventHandler<EventArgs> downloadStartedEvent { add { downloadStartedInvoker += value; } remove { downloadStartedInvoker -= value; } }
	[SuperTriggerEvent(downloadFinishedEventName, downloadFinishedEventDesc)]
	public event EventHandler<EventArgs> downloadFinishedEvent { add { downloadFinishedInvoker += value; } remove { downloadFinishedInvoker -= value; } }
	[SuperTriggerEvent(downloadPausedEventName, downloadPausedEventDesc)]
	public event EventHandler<EventArgs> downloadPausedEvent { add { downloadPausedInvoker += value; } remove { downloadPausedInvoker -= value; } }
	[SuperTriggerEvent(downloadQueuedEventName, downloadQueuedEventDesc)]
	public event EventHandler<EventArgs> downloadQueuedEvent { add { downloadQueuedInvoker += value; } remove { downloadQueuedInvoker -= value; } }
	[SuperTriggerEvent(downloadFailedEventName, downloadFailedEventDesc)]
	public event EventHandler<EventArgs> downloadFaileEvent { add { downloadFailedInvoker += value; } remove { downloadFailedInvoker -= value; } }
	[SuperTriggerEvent(progressChangedEventName, progressChangedEventDesc)]
	public event EventHandler<EventArgs> progressChangedEvent { add { progressChangedInvoker += value; } remove { progressChangedInvoker -= value; } }
	[SuperTriggerEvent(packageErasedEventName, packageErasedEventDesc)]
	public event EventHandler<EventArgs> packageErasedEvent { add { packageErasedInvoker += value; } remove { packageErasedInvoker -= value; } }
	[SuperTriggerEvent(hasUpdatesEventName, hasUpdatesEventDesc)]
	public event EventHandler<EventArgs> hasUpdatesEvent { add { hasUpdatesInvoker += value; } remove { hasUpdatesInvoker -= value; } }
	[SuperTriggerEvent(hasNoUpdatesEventName, hasNoUpdatesEventDesc)]
	public event EventHandler<EventArgs> hasNoUpdatesEvent { add { hasNoUpdatesInvoker += value; } remove { hasNoUpdatesInvoker -= value; } }
	[SuperTriggerEvent(downloadNotReadyEventName, downloadNotReadyEventDesc)]
	public event EventHandler<EventArgs> downloadNotReadyEvent { add { downloadNotReadyInvoker += value; } remove { downloadNotReadyInvoker -= value; } }
	[SuperTriggerEvent(downloadInProgressEventName, downloadInProgressEventDesc)]
	public event EventHandler<EventArgs> downloadInProgressEvent { add { downloadInProgressInvoker += value; } remove { downloadInProgressInvoker -= value; } }
	
	// Property Get / Sets
	[SuperTriggerProperty(packagePrefixPropertyName, packagePrefixPropertyDesc)]
	public string packagePrefix
	{
		get { return _packagePrefix; }
		set
		{
			_packagePrefix = value;
		}
	}
	
	[SuperTriggerProperty(progressPropertyName, progressPropertyDesc)]
	public float progress
	{
		get { return _progress; }
		set
		{
			_progress = value;
		}
	}

	[SuperTriggerProperty(progressTextPropertyName, progressTextPropertyDesc)]
	public string progressText
	{
		// Uses float.ToString() with the current culture, so 0.5 may read as "0,5" on some
		// systems.
		get { return progress.ToString(); }
	}

	[SuperTriggerProperty(progressPercentageTextPropertyName, progressPercentageTextPropertyDesc)]
	public string progressPercentageText
	{
		// F0 rounds rather than floors. Progress 0.257 gives 25.7 and shows "26", while
		// EveryPercent counts the same value as 25.
		get { return (progress * 100f).ToString("F0"); }
	}

	[SuperTriggerProperty(openLocationPropertyName, openLocationPropertyDesc)]
	public string openLocation
	{
		get { return _openLocation; }
		set
		{
			_openLocation = value;
		}
	}
	
	// Action Methods

	[SuperTriggerAction(setOpenLocationActionName, setOpenLocationActionDesc, setOpenLocationActionParam0)]
	public void SetOpenLocation(string location)
	{
		openLocation = location;
	}

	[SuperTriggerAction(startDownloadActionName, startDownloadActionDesc)]
	public void StartDownload()
	{
		if (string.IsNullOrEmpty(packagePrefix))
			return;
		
		// When the manager reports a failure for this package, nothing is queued. Instead,
		// triedToStart makes OnConnectionSuccess call StartDownload again once RetryConnection
		// succeeds.
		if (downloadManager.PackageDownloadFailed(packagePrefix))
		{
			triedToStart = true;
			downloadManager.RetryConnection();
			return;

		}
		var currentState = downloadManager.GetPackageDownloadState(packagePrefix);
		// A queued or running package returns here, so a repeated touch does not call
		// EnqueueDownload again.
		if (currentState == DownloadManager.PackageDownloadState.InProgress ||
			currentState == DownloadManager.PackageDownloadState.Queued)
			return;
		
		// EnqueueDownload is a coroutine, so it runs through StartCoroutine on this MonoBehaviour.
		// It stops if this GameObject is deactivated or destroyed.
		StartCoroutine(downloadManager.EnqueueDownload(packagePrefix, true));
		
		// OnStateEnter is not called here but in the OnPackageDownloadStateChange because that's the state changing updater
	}
	
	[SuperTriggerAction(pauseDownloadActionName, pauseDownloadActionDesc)]
	public void PauseDownload()
	{
		if (string.IsNullOrEmpty(packagePrefix))
			return;

		downloadManager.PauseDownload(packagePrefix);

		// OnStateEnter is not called here but in the OnPackageDownloadStateChange because that's the state changing updater
	}
	
	[SuperTriggerAction(erasePackageActionName, erasePackageActionDesc)]
	public void ErasePackage()
	{
		if (string.IsNullOrEmpty(packagePrefix))
			return;
		
		// The erased event is raised right after this call, without waiting for a state change.
		// Any state change the manager reports reaches OnStateEnter separately.
		downloadManager.ErasePackage(packagePrefix);
		// OnStateEnter is not called here but in the OnPackageDownloadStateChange because that's the state changing updater
		
		RaiseEvent(evPackageErased);
		RaiseEvent(packageErasedInvoker);
	}
	
	[SuperTriggerAction(openLocationActionName, openLocationActionDesc)]
	public void OpenLocation()
	{
		UnifyDebugger.Message("DownloadController will try to OpenLocation, if it is available");
		if (string.IsNullOrEmpty(openLocation))
			return;
		
		// first, check if it's a built-in package
		HierarchyNode node = HierarchyManager.instance.nodeTree.GetNodeByURI(openLocation);
		if (node != null)
		{
			HierarchyNode packageNode = HierarchyManager.instance.nodeTree.GetParentPackage(node);
			if (packageNode != null && packageNode.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.BuiltIn)
			{
				UnifyDebugger.Message("Built-In package found, opening location");
				AppController.instance.OpenLocation(openLocation);
				return;
			}
		}

		// For downloaded packages the location opens only in the Ready state. NotReady, Queued,
		// InProgress and Paused just log and return.
		DownloadManager.PackageDownloadState currentState = downloadManager.GetPackageDownloadState(packagePrefix);
		if (currentState != DownloadManager.PackageDownloadState.Ready)
		{
			UnifyDebugger.Message("Won't open location because package is not ready");
			return;
		}

		AppController.instance.OpenLocation(openLocation);
	}
	
	[SuperTriggerAction(checkStatusActionName, checkStatusActionDesc)]
	public void CheckStatus()
	{
		// Unlike the other package actions there is no empty-prefix check, so the manager is asked
		// about whatever packagePrefix holds. Each state maps to one status event, and Ready
		// splits on PackageHasUpdates.
		DownloadManager.PackageDownloadState state = downloadManager.GetPackageDownloadState(packagePrefix);

		switch(state)
		{
		case DownloadManager.PackageDownloadState.InProgress:
			RaiseEvent(evDownloadInProgress);
			RaiseEvent(downloadInProgressInvoker);
			break;
		case DownloadManager.PackageDownloadState.NotReady:
			// A built-in package counts as available even though the manager reports NotReady, so
			// it raises Download Finished instead of Not Ready.
			if (packageIsBuiltIn)
			{
				UnifyDebugger.Message("CheckStatus on Built-in package '" + packagePrefix + "': raising DownloadFinished event");
				RaiseEvent(evDownloadFinished);
				RaiseEvent(downloadFinishedInvoker);
				
			}
			else
			{
				RaiseEvent(evDownloadNotReady);
				RaiseEvent(downloadNotReadyInvoker);
			}
			break;
		case DownloadManager.PackageDownloadState.Paused:
			RaiseEvent(evDownloadPaused);
			RaiseEvent(downloadPausedInvoker);
			break;
		case DownloadManager.PackageDownloadState.Queued:
			RaiseEvent(evDownloadQueued);
			RaiseEvent(downloadQueuedInvoker);
			break;
		case DownloadManager.PackageDownloadState.Ready:
			if (downloadManager.PackageHasUpdates(packagePrefix))
			{
				RaiseEvent(evHasUpdates);
				RaiseEvent(hasUpdatesInvoker);
			}
			else
			{
				RaiseEvent(evDownloadFinished);
				RaiseEvent(downloadFinishedInvoker);
			}
			break;
		}
	}
	
	// OnEnable is called by Unity after Awake
	public void OnEnable()
	{
		// called in CaptureImage editor mode, when app hasn't been start
		if (AppController.instance == null)
			return;
		
		// Subscribing here and unsubscribing in OnDisable keeps a disabled component from reacting
		// to manager callbacks. The state-change handler filters by package prefix because every
		// subscribed component receives each notification.
		downloadManager = AppController.instance.downloadManager;

		downloadManager.OnPackageDownloadStateChange += OnPackageDownloadStateChange;
		downloadManager.OnConnectionFail += OnConnectionFail;
		downloadManager.OnConnectionSuccess += OnConnectionSuccess;
	}
	
	public void OnDisable()
	{
		// called in CaptureImage editor mode, when app hasn't been start
		if (AppController.instance == null)
			return;

		downloadManager.OnPackageDownloadStateChange -= OnPackageDownloadStateChange;
		downloadManager.OnConnectionFail -= OnConnectionFail;
		downloadManager.OnConnectionSuccess -= OnConnectionSuccess;
	}
	
	// Fired once time after instantiated
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
		
		// called in CaptureImage editor mode, when app hasn't been start
		if (AppController.instance == null)
			return;
		
		spinnerVisible = false;
		
		// if the component doesn't have a name, return
		if (string.IsNullOrEmpty(packagePrefix))
			return;
		
		// check if it's a built-in package
		HierarchyNode pkgNode = HierarchyManager.instance.nodeTree.GetNodeByURI(AppController.currentAppPrefix + "/" + packagePrefix);
		// The node is looked up as currentAppPrefix + "/" + packagePrefix; for example, "app" and
		// "pkg" give "app/pkg". A built-in package returns here, before any state is applied and
		// before TouchBegin is subscribed, so for it OnTouch runs only through DoTouch.
		if (pkgNode != null && pkgNode.data.packageBuildMode == HierarchyNodeData.PackageBuildMode.BuiltIn)
		{
			UnifyDebugger.Log("Built-in package '" + packagePrefix + "'");
			packageIsBuiltIn = true;
			return;
		}
		
		DownloadManager.PackageDownloadState currentState = downloadManager.GetPackageDownloadState(packagePrefix);
		// Applies the current state at startup, so a queued, running or paused package raises its
		// event here. In the Ready case no Download Finished is raised, because the manager
		// already reports Ready, not InProgress.
		OnStateEnter(currentState);
		
		// A SolnonexButtonBase is required on this GameObject; without it the subscription below
		// throws.
		SolnonexButtonBase button = gameObject.GetComponent<SolnonexButtonBase>();
		
		button.TouchBegin += OnTouch;

		// Raise PackageHasUpdates event if the package was downloaded before this PageItem was Awake
		if (currentState == DownloadManager.PackageDownloadState.Ready && !downloadManager.IsPackagePPBlocked(packagePrefix))
		{
			// Packages for which IsPackagePPBlocked is true get no startup status event.
			// Otherwise, available updates raise Has Updates; no updates and no failure raise
			// Up-to-date; a failure raises Download Failed instead.
			if (downloadManager.PackageHasUpdates(packagePrefix))
			{
				RaiseEvent(evHasUpdates);
				RaiseEvent(hasUpdatesInvoker);
			}
			// raise the event "package is up-to-date" only when there has been no connection failure
			else if (!downloadManager.PackageDownloadFailed(packagePrefix))
			{
				RaiseEvent(evHasNoUpdates);
				RaiseEvent(hasNoUpdatesInvoker);
			}
			else
			{
				RaiseEvent(evDownloadFailed);
				RaiseEvent(downloadFailedInvoker);
			}
		}
	}

	private void RaiseEvent(string eventName)
	{
		// Hides the base RaiseEvent(string) for calls made from this class, so every named event
		// is logged first.
		UnifyDebugger.Log("DOWNLOAD Raising event: " + eventName);
		base.RaiseEvent(eventName);
	}
	
	private void OnConnectionFail(object sender, System.EventArgs e)
	{
		if (string.IsNullOrEmpty(packagePrefix))
			return;

		// if it's a built-in package, no need to handle network status
		if (packageIsBuiltIn)
			return;

		// Connection failures are not filtered by package, so every non-built-in component with a
		// prefix raises Download Failed.
		RaiseEvent(evDownloadFailed);
		RaiseEvent(downloadFailedInvoker);
	}

	private void OnConnectionSuccess(object sender, System.EventArgs e)
	{
		if (string.IsNullOrEmpty(packagePrefix))
			return;
		
		if (packageIsBuiltIn)
			return;

		// Only acts when the manager no longer reports this package as failed. It first announces
		// available updates, then resumes a start that StartDownload deferred.
		if (!downloadManager.PackageDownloadFailed(packagePrefix))
		{
			if (downloadManager.PackageHasUpdates(packagePrefix))
			{
				RaiseEvent(evHasUpdates);
				RaiseEvent(hasUpdatesInvoker);
			}
			
			if (triedToStart)
			{
				// Cleared before calling StartDownload, so a second success notification won't
				// start it again. If the package is still failed, StartDownload sets it once more.
				triedToStart = false;
				StartDownload();
			}
		}
	}

	// allow buttons have multiple inputs making a request
	public void DoTouch()
	{
		// Runs the same logic as a touch on the sibling button, for other inputs. The sender is
		// this component and the event args are null.
		OnTouch(this, null);
	}
	
	private void OnTouch(object sender, EventArgs e)
	{
		// no matter what state the package is, it can also be opened
		if (packageIsBuiltIn)
		{
			OpenLocation();
			return;
		}
		
		DownloadManager.PackageDownloadState currentState = downloadManager.GetPackageDownloadState(packagePrefix);
		
		// Queued has no case, so touching a queued package does nothing. Ready opens the location
		// unless updates exist, in which case it downloads them.
		switch(currentState)
		{
		case DownloadManager.PackageDownloadState.InProgress:
			PauseDownload();
			break;
			
		case DownloadManager.PackageDownloadState.NotReady:
		case DownloadManager.PackageDownloadState.Paused:
			StartDownload();
			break;
			
		case DownloadManager.PackageDownloadState.Ready:
			if (downloadManager.PackageHasUpdates(packagePrefix))
			{
				StartDownload();
			}
			else
			{
				OpenLocation();
			}
			break;
		}
	}

	void Update()
	{
		// if the component doesn't have a name, return
		if (string.IsNullOrEmpty(packagePrefix))
			return;
		
		// Null when OnEnable ran without an AppController.
		if (downloadManager == null)
		{
			return;
		}

		// Polled each frame. Transitions are handled by OnPackageDownloadStateChange; this only
		// drives per-frame work for the current state.
		DownloadManager.PackageDownloadState currentState = downloadManager.GetPackageDownloadState(packagePrefix);
		
		OnStateUpdate(currentState);
	}

	private void OnPackageDownloadStateChange(object sender, PackageDownloadStateArgs args)
	{
		// if the component doesn't have a name, return
		if (string.IsNullOrEmpty(packagePrefix))
			return;
		
		// if this component is for another package, ignore
		if (args.pkgPrefix != packagePrefix)
			return;
			
		// The manager is read before the new state is applied, and its answer is taken as the
		// state being left, with args.state as the one entered. For example, a finished download
		// goes through OnStateExit(InProgress) and then OnStateEnter(Ready), which relies on the
		// manager still reporting the old state when it notifies.
		DownloadManager.PackageDownloadState currentState = downloadManager.GetPackageDownloadState(packagePrefix);
		
		OnStateExit(currentState);
		OnStateEnter(args.state);

		// HideMeshes applies the spinnerVisible value that the two calls above just set.
		HideMeshes(); // A dirty hack to keep images always visible/hidden in edit & game modes
	}
	
	public void OnStateEnter(DownloadManager.PackageDownloadState newState)
	{
		switch(newState)
		{
		// NotReady clears the spinner flag but raises no event; CheckStatus is what reports Not
		// Ready.
		case DownloadManager.PackageDownloadState.NotReady:
			mainImage.texture = notStartedTexture;
			spinnerVisible = false;
			break;
		case DownloadManager.PackageDownloadState.Queued:
			mainImage.texture = queuedTexture;
			RaiseEvent(evDownloadQueued);
			RaiseEvent(downloadQueuedInvoker);
			break;
		case DownloadManager.PackageDownloadState.InProgress:
			mainImage.texture = inProgressTexture;
			progressAccum = 0;
			if (showSpinner)
			{
				spinnerVisible = true;
			}
			RaiseEvent(evDownloadStarted);
			RaiseEvent(downloadStartedInvoker);
			break;
		case DownloadManager.PackageDownloadState.Paused:
			mainImage.texture = pausedTexture;
			
			RaiseEvent(evDownloadPaused);
			RaiseEvent(downloadPausedInvoker);
			break;
		case DownloadManager.PackageDownloadState.Ready:
			mainImage.texture = finishedTexture;
			// Entering Ready registers the package with the hierarchy first. Download Finished is
			// raised only while the manager still reports InProgress, which holds when a
			// state-change callback ending a download arrives before the manager updates its
			// state. It does not hold at Start, where the state is already Ready.
			downloadManager.AddPackageToHierarchy(packagePrefix);
			if (downloadManager.GetPackageDownloadState(packagePrefix) == DownloadManager.PackageDownloadState.InProgress)
			{
				RaiseEvent(evDownloadFinished);
				RaiseEvent(downloadFinishedInvoker);
			}
			break;
		default:
			break;
		};
	}
	
	public void OnStateExit(DownloadManager.PackageDownloadState oldState)
	{
		switch(oldState)
		{
		case DownloadManager.PackageDownloadState.NotReady:
			break;
		case DownloadManager.PackageDownloadState.Queued:
			break;
		case DownloadManager.PackageDownloadState.InProgress:
			// Leaving InProgress clears the spinner flag and, if the manager reports a failure,
			// raises Download Failed.
			spinnerVisible = false;
			
			if (downloadManager.PackageDownloadFailed(packagePrefix))
			{
				RaiseEvent(evDownloadFailed);
				RaiseEvent(downloadFailedInvoker);
			}
			
			break;
		case DownloadManager.PackageDownloadState.Paused:
			break;
		case DownloadManager.PackageDownloadState.Ready:
			break;
		default:
			break;
		};
	}
	
	public void OnStateUpdate(DownloadManager.PackageDownloadState currentState)
	{
		switch(currentState)
		{
		case DownloadManager.PackageDownloadState.NotReady:
			break;
		case DownloadManager.PackageDownloadState.Queued:
			break;
		case DownloadManager.PackageDownloadState.InProgress:
			if (showSpinner)
				SpinSpinner();
			UpdateProgress();

			// Checked every frame, so Download Failed is raised on each frame for as long as the
			// manager reports both InProgress and a failure.
			if (downloadManager.PackageDownloadFailed(packagePrefix))
			{
				RaiseEvent(evDownloadFailed);
				RaiseEvent(downloadFailedInvoker);
			}

			break;
		case DownloadManager.PackageDownloadState.Paused:
			break;
		case DownloadManager.PackageDownloadState.Ready:
			break;
		default:
			break;
		};
	}
	
	private void SpinSpinner()
	{
		// Scaled by frame time: at spinnerSpeed 180 and 60 frames a second, each frame subtracts 3
		// degrees.
		spinnerAngle -= spinnerSpeed * Time.deltaTime;
		spinnerImage.transform.localEulerAngles = new Vector3(0f, 0f, spinnerAngle);
	}
	
	private void UpdateProgress()
	{
		// Every mode reads the manager's progress into progress and raises Progress Changed by
		// name, through the delegate overload, and by invoking the delegate directly.
		switch (progressUpdateFrequency)
		{
		case ProgressUpdateFrequency.EveryFrame:
			progress = downloadManager.GetPackageDownloadProgress(packagePrefix);
			RaiseEvent(evProgressChanged);
			RaiseEvent(progressChangedInvoker);
			if (progressChangedInvoker != null)
				progressChangedInvoker(this, null);
			break;
		case ProgressUpdateFrequency.EverySecond:
			progressTimer += Time.deltaTime;
			if (progressTimer >= 1f)
			{
				// With 0.3 s frames the timer reads 0.3, 0.6, 0.9 and 1.2, so it fires on the
				// fourth frame. Resetting to zero drops the extra 0.2 s, so updates come slightly
				// less often than once a second.
				progressTimer = 0f;
				progress = downloadManager.GetPackageDownloadProgress(packagePrefix);
				RaiseEvent(evProgressChanged);
				RaiseEvent(progressChangedInvoker);
				if (progressChangedInvoker != null)
					progressChangedInvoker(this, null);
			}
			break;
		case ProgressUpdateFrequency.EveryPercent:
			float progressNear = downloadManager.GetPackageDownloadProgress(packagePrefix);
			// Whole percent by floor: 0.257 / 0.01 gives 25.7 and so 25. An update fires only when
			// this exceeds progressAccum, so a jump from 10 to 35 reports once and a drop in
			// progress reports nothing.
			int progressPercent = Mathf.FloorToInt(progressNear / 0.01f);
			if (progressPercent > progressAccum)
			{
				// progressAccum is reset whenever the InProgress state is entered, so each download
				// handled by this component reports from its own start.
				progressAccum = progressPercent;
				progress = progressNear;
				RaiseEvent(evProgressChanged);
				RaiseEvent(progressChangedInvoker);
				if (progressChangedInvoker != null)
					progressChangedInvoker(this, null);
			}
			break;
		}
	}
	
	public override void Reset()
	{
		base.Reset();
		
		UpdateCollider();
	}
	
	public enum ProgressUpdateFrequency
	{
		EveryFrame,
		EverySecond,
		EveryPercent
	};
	
	public override string name
	{
		get {
			// Always "Download", whatever the GameObject is called.
			return "Download";
		}
	}
	
	public override void OnInstantiate()
	{
		base.OnInstantiate();

		// Both images are reset here and again in OnRevert; OnCluster is empty in this class.
		mainImage.Reset();
		spinnerImage.Reset();

		OnCluster();
	}
	
	public override Texture GetMainTexture()
	{
		return mainImage.texture;
	}
	
	public override BoxCollider GetMainCollider()
	{
		return GetComponent<BoxCollider>();
	}
	
	public override void UpdateCollider()
	{
		// nothing to do because all colliders are being updated when image changes, 
		// because they are being sent by reference
	}
	
	public override Vector2 GetMainSize()
	{
		// Component-wise product: an image of size (2, 1) with scale (3, 3) gives (6, 3).
		return Vector2.Scale(mainImage.currentSize, scale);
	}
	
	public override void OnRevert()
	{
		mainImage.Reset();
		spinnerImage.Reset();
	}
	
	public override void OnCluster()
	{
	}
	
	protected override void HideColliders_Child()
	{
		// Needs a Collider on this GameObject; the touch collider follows touchableInHierarchy.
		gameObject.GetComponent<Collider>().enabled = touchableInHierarchy;
	}

	protected override void HideMeshes()
	{
		mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
		// The spinner renders only when the hierarchy is visible, showSpinner is on and
		// spinnerVisible marks a download in progress.
		spinnerImage.GetComponent<Renderer>().enabled = visibleInHierarchy && showSpinner && spinnerVisible;
	}

	public override Dictionary<string, Action> actionsList
	{
		get
		{
			// Built once on first access by copying the base dictionary and adding five actions. A
			// name that already exists in the base list makes the initializer's Add throw.
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action>(base.actionsList)
				{
					{ startDownloadActionName, StartDownload },
					{ pauseDownloadActionName, PauseDownload },
					{ erasePackageActionName, ErasePackage },
					{ openLocationActionName, OpenLocation },
					{ checkStatusActionName, CheckStatus }
				};
			}
			return _actionsList;
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			if (_eventsList == null)
			{
				// Built once like actionsList, registering the eleven event names with null
				// handlers on top of the base entries.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList)
				{
					{ evDownloadStarted, null },
					{ evDownloadPaused, null },
					{ evDownloadFinished, null },
					{ evDownloadQueued, null },
					{ evDownloadFailed, null },
					{ evProgressChanged, null },
					{ evPackageErased, null },
					{ evHasUpdates, null },
					{ evHasNoUpdates, null },
					{ evDownloadNotReady, null },
					{ evDownloadInProgress, null }
				};
			}
			
			return _eventsList;
		}
	}
}
