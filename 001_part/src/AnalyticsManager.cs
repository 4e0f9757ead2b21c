using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

/**
 * This is the authoritative script for sending analytics data from a Unify app to Google Analytics (GA).
 * It is a MonoBehaviour and, differently from specific caveats, should not be inherited nor used by any other script.
 */
public class AnalyticsManager : MonoBehaviour {
 
	/**
     * Available dispatch periods in seconds.
     */
	public enum DispathFrequency
	{
		/// <summary>
		/// Values are dispatch periods in seconds. Immediately, at 0, means no batching period.
		/// </summary>
		Immediately = 0,
		Often = 300,
		Sparse = 1800,
		Hourly = 3600
	}

	private static AnalyticsManager _instance;		// Singleton access pointer.

	private bool _initialized = false;				// Tells if it was already initialized.

	private AnalyticsParameter lastParameters;		// The parameters of a given event logged.
	private Stopwatch pageTimer = new Stopwatch();	// Timer for logging each page "view time"
	private Stopwatch pausedTimer = new Stopwatch();// Timer for measuring elapsed time while the application is paused.

	private bool eventsAreSet = false;
	private bool paused = false;

	static AnalyticsManager() { }

	/**
     * Public accessor for the singleton instance.
     */
	public static AnalyticsManager instance {
		get {
			return _instance;
		}
	}

	/**
     * Accessor for the _initialized variable
     */
	public bool initialized {
		get {
			return _initialized;
		}
	}

	/*
	 * *************************************
	 * **** START OF MONOBEHAVIOUR FLOW ****
	 * *************************************
	 */
	private void Awake() {
		// Keeps only the first instance. A later duplicate removes its own component, and because
		// eventsAreSet stays false, its OnDestroy does nothing.
		if (_instance != null) {
			UnifyDebugger.LogWarning ("Destroying AnalyticsManager duplicate." );
			Destroy (this);
		} else {
			_instance = this;
			// NavController may be created after this object, so the page-change subscription is
			// made when NavController reports that it was instantiated.
			NavController.onInstantiatedEvent += SubscribeToNavController;
			NavController.onDestroyedEvent += UnsubscribeToNavController;
			eventsAreSet = true;
		}
	}

	private void SubscribeToNavController() {
		if (NavController.instance != null) NavController.instance.PageChange += OnPageChange;
	}

	private void UnsubscribeToNavController() {
		if (NavController.instance != null) NavController.instance.PageChange -= OnPageChange;
	}

	private void SetNextAnalyticsPageData() {
		// The timer starts before the screen event is sent, so view time counts from the page
		// opening.
		pageTimer.Start ();
		if (lastParameters != null) {
			// A non-null value here means the previous page never went through
			// LogLastAnalyticsData with isPartial false. Its parameters are overwritten.
			UnifyDebugger.LogError ("Analytics page parameters from last page were not sent. It should probabily not happen. Check the AnalyticsManager script.");
		}

		lastParameters = new AnalyticsParameter();

		lastParameters.location = AppController.CurrentLocation == null ? "NOT AVAILABLE" : AppController.CurrentLocation;
		// Falls back to "NOT AVAILABLE" when there is no location, no package or no package data,
		// so the package bit is always set.
		lastParameters.packageName = (AppController.CurrentLocation == null || (AppController.CurrentPackage == null ||  AppController.CurrentPackage.data == null)) ? "NOT AVAILABLE" : AppController.CurrentPackage.data.prefix;
		// Stored 1-based. With no current page it is 0, which leaves the page-number bit unset.
		lastParameters.pageNumber = AppController.CurrentPage == null ? 0 : AppController.CurrentPage.Index + 1;

		string screenLocation = lastParameters.location;
		lastParameters.eventDescriptor = "PAGE_VIEW";

		// "NONE" is used in place of a missing key or token, so these fields always count as set.
		if (!string.IsNullOrEmpty (ValidationHashCheck.editorKey)) {
			lastParameters.editorKey = ValidationHashCheck.editorKey;
		} else {
			lastParameters.editorKey = "NONE";
		}
		if (!string.IsNullOrEmpty (ValidationHashCheck.userToken)) {
			lastParameters.userToken = ValidationHashCheck.userToken;
		} else {
			lastParameters.userToken = "NONE";
		}

		AnalyticsEvents.OnLogScreenEventTrigger (screenName: screenLocation, eventParameters: lastParameters);
	}

	/*
	 * Sends the last page's view time so far (a timing hit, in milliseconds) and resets the page timer.
	 * This function is *not* thread-safe, but since all variables interacted with are private control variables and
	 * the events involved are mutually exclusive (when one starts the other finished, since they are chained) we
	 * should be fine.
	 */
	private void LogLastAnalyticsData(bool isPartial = false) {
		// Nothing happens when no time has elapsed or no page is pending.
		if (pageTimer.ElapsedMilliseconds != 0 && lastParameters != null) {
			lastParameters.eventDescriptor = "PAGE_VIEW_TIME";
			AnalyticsEvents.OnLogTimingEventTrigger (category: lastParameters.eventDescriptor, name: lastParameters.location, interval: pageTimer.ElapsedMilliseconds, eventParameters: lastParameters);

			pageTimer.Reset ();

			// A partial log, used on pause, keeps the parameters so the same page can continue
			// once the app resumes.
			if (!isPartial) {
				pausedTimer.Reset ();
				lastParameters = null;
			}
		}
	}
	/*
	 * **************************
	 * **** UNITY CALLBACKS *****
	 * **************************
	 */

	/**
     * Callback detecting changes in pages.
     * This callback should not "Log" the action, it should simply setup the next event/packet to be logged.
     */
	private void OnPageChange(object sender, PageChangeEventArgs args) {
		if (args.state == PageChangeEventArgs.PageChangeState.CLOSE) {
			LogLastAnalyticsData ();
		}

		// Only pages opened at the app's current location start a new page record.
		if (args.state == PageChangeEventArgs.PageChangeState.OPEN && (AppController.CurrentLocation == args.Page.Location)) {
			SetNextAnalyticsPageData ();
		}
	}

	/*
	 * Callback triggered at each FRAME.
	 */
	private void Update() {
		// Waits until AppController has started before deciding anything, because the settings
		// depend on its version data.
		if (AppController.instance.appControllerStarted) {
			if( MasterData.SendAnalyticsData == false ) {
				UnifyDebugger.Log( "Analytics data will not be sent." );
				// With sending turned off, the manager removes itself. OnDestroy then logs the
				// pending data and unsubscribes.
				Destroy( this );
			}
			else if (!_initialized) {
				GoogleAnalyticsSettings dispatchSettings = new GoogleAnalyticsSettings ();

				if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
					// Windows builds use WinUniqueIdGenerator. Other platforms strip the dashes
					// from Unity's device id. Both ids are upper-cased.
					dispatchSettings.deviceID = WinUniqueIdGenerator.GetUniqueId ().ToUpper();
				} else dispatchSettings.deviceID = SystemInfo.deviceUniqueIdentifier.Replace ("-", string.Empty).ToUpper();
				
				dispatchSettings.company = Application.companyName;
				dispatchSettings.productName = Application.productName;
				// Debug builds report to the development property so that test traffic stays apart
				// from release data.
				dispatchSettings.propertyID = UnityEngine.Debug.isDebugBuild ? MasterData.AnalyticsDevPropertyID : MasterData.AnalyticsPropertyID;
				dispatchSettings.bundleIdentifier =  Application.bundleIdentifier;
				// Example: appFullVersion "1.2", postfix "b" and build "7" give "1.2b [7]". With
				// an empty postfix the result is just "1.2".
				dispatchSettings.bundleVersion = AppController.instance.appFullVersion + (string.IsNullOrEmpty(
																				   AppController.instance.appVersionPostfix) 
																					? string.Empty : string.Format("{0} [{1}]", AppController.instance.appVersionPostfix, 
																					                               AppController.instance.appBuildNumber));
				dispatchSettings.dispatchPeriod = (int)MasterData.AnalyticsDispathFrequency;

				AnalyticsEvents.OnSetGoogleAnalyticsSettingsEventTrigger (dispatchSettings);
				_initialized = true;
			}
		}
	}

	void OnApplicationPause(bool focusStatus) {
		// In Unity, true means the app is being paused.
		if (focusStatus) {
			if (!paused) {
				paused = true;
				// Logs the view time so far but keeps the page parameters, so the page can
				// continue after resume.
				LogLastAnalyticsData (isPartial: true);
				pausedTimer.Start ();
				pageTimer.Stop ();
			}
		} else {
			if (paused) {
				paused = false;
				// Zero paused time means the pause was not timed. The page timer is not restarted
				// in that case.
				if (pausedTimer.ElapsedMilliseconds <= 0) {
					UnifyDebugger.LogError ("Time registered while the application is paused is not being properly registered. Check the AnalyticsManagerScript.");
				} else {
					pausedTimer.Stop ();
					pageTimer.Start ();
				}
			}
		}
	}

	/**
     * Cleanup (destroy) functions.
     * This callback should not "Log" the action, it should simply setup the next event/packet to be logged. 
     */
	private void OnDestroy() {
		if (eventsAreSet) {
			// The pending page record is closed before unsubscribing.
			LogLastAnalyticsData ();
			NavController.onInstantiatedEvent -= SubscribeToNavController;
			NavController.onDestroyedEvent -= UnsubscribeToNavController;
			eventsAreSet = false;
		}
	}
	/*
	 * **************************
	 * **** END OF REGION   *****
	 * **************************
	 */
}
