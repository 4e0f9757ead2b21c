using UnityEngine;

/// <summary>
/// Analytics sender. This is a singleton object so anyone can use this and send data to Google Analytics.
/// This creates the session once the settings are received and sends the data when something happens in Unity.
/// </summary>
public class AnalyticsSender : MonoBehaviour 
{
	/// <summary>
	/// The google analytics pluging. Setting this straight from the inspector is discouraged, since the actual app will reference this at runtime. Editing this would, then, change the runtime objects.
	/// </summary>
	public GoogleAnalyticsV4 googleAnalytics;
	
	/// <summary>
	/// Used to check if analytics is set, since this one is in a singleton, and we don't want to record entries before getting parameters from the backend.
	/// </summary>
	private bool analyticsIsSet = false;

	/// <summary>
	/// Used to check if the analytics object has a running session.
	/// </summary>
	private bool sessionStarted = false;

	/// <summary>
	/// The current device Id.
	/// </summary>
	private string currentDeviceID;
	/// <summary>
	/// The current company name.
	/// </summary>
	private string currentCompanyName;

	/// <summary>
	/// The instance of the analytics object. This needs to be created strictly in the Awake method, to make sure that the object instance is valid.
	/// </summary>
	static AnalyticsSender instance = null;

	/// <summary>
	/// Flag setting analytics session status on analytics settings modifications.
	/// </summary>
	public bool toogleSessionStatusOnAnalyticsSettingsChanged = true;


	/// <summary>
	/// Registers the first instance as the singleton and subscribes its handlers to the analytics
	/// events; any later copy is removed so every event is sent exactly once.
	/// </summary>
	void Awake()
	{
		// Unity's overloaded bool operator treats a destroyed instance as false, so a new object
		// can take over after the old one is gone.
		if (!AnalyticsSender.instance) 
		{
			AnalyticsSender.instance = this;
			
			AnalyticsEvents.onSetGoogleAnalyticsSettingsEvent += SetParameters;
			AnalyticsEvents.onLogScreenEvent += OnLogScreen;
			AnalyticsEvents.onLogEventEvent += OnLogEvent;
			AnalyticsEvents.onLogExceptionEvent += OnLogException;
			AnalyticsEvents.onLogTimingEvent += OnLogTiming;
			AnalyticsEvents.onLogTransactionEvent += OnLogTransaction;
			AnalyticsEvents.onLogSocialEvent += OnLogSocial;
			AnalyticsEvents.onLogItemEvent += OnLogItem;

			// Keeps the sender and its open session alive across scene loads, so hits are not lost
			// when the scene changes.
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			UnifyDebugger.LogWarning("Destroying AnalyticsSender duplicate object.");
			// Destroys only this component, not its GameObject, and the duplicate never subscribes
			// to any event.
			Destroy(this);
		}
	}
	
	void OnDestroy()
	{
		// Flushes queued hits before the object goes away, so events logged since the last
		// dispatch are not dropped.
		googleAnalytics.DispatchHits();
	}

	void OnApplicationPause(bool focusStatus)
	{
		// Unity passes true when the app is paused, so hits are flushed while the app can still
		// send them.
		if(focusStatus)
		{
			googleAnalytics.DispatchHits();
		}
	}

	/// <summary>
	/// Sets the parameters requested from the backend.
	/// Google Analytics needs the android tracking code, the iOS tracking code (both of these in this case will receive the same parameters) and the other platforms tracking code.
	/// We also need the bundle identifier, bundle version, the product name, dispatch period which will tell the GA plugin to dispatch the hits after a certain amount of time and the clientID.
	/// </summary>
	/// <param name="parameters">GoogleAnalyticsSettings thtat the model will fetch from the backend.</param>
	public void SetParameters(GoogleAnalyticsSettings parameters)
	{
		// Rejects the settings unless property id, product name and company are all non-empty; in
		// that case an existing session stays running with the old tracker settings.
		if(string.IsNullOrEmpty(parameters.propertyID) || string.IsNullOrEmpty(parameters.productName) || string.IsNullOrEmpty(parameters.company))
		{
			UnifyDebugger.LogError("Error when setting up analytics. clientID or propertyID is/are null.");
			return;
		}

		//if setting new googleAnalytics with a runnnig session
		if(sessionStarted)
		{
			// Ends the running session before the tracker is reconfigured, so hits from the old
			// property are not mixed into the new one.
			OnEndSession();
		}
		
		// The same property id is used on every platform.
		googleAnalytics.androidTrackingCode = parameters.propertyID;
		googleAnalytics.IOSTrackingCode = parameters.propertyID;
		googleAnalytics.otherTrackingCode = parameters.propertyID;
		googleAnalytics.bundleIdentifier = parameters.bundleIdentifier;
		googleAnalytics.bundleVersion = parameters.bundleVersion;
		googleAnalytics.productName = parameters.productName;
		googleAnalytics.dispatchPeriod = parameters.dispatchPeriod;
		// Init must run after all tracking fields are assigned, since it reads them.
		googleAnalytics.Init();

		currentDeviceID = parameters.deviceID;
		currentCompanyName = parameters.company;

		// An empty user id is set explicitly, so a token from an earlier user does not carry over.
		if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
		{
			googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
		}
		else
		{
			googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
		}

		// Must be set before OnStartSession, which refuses to start until settings exist.
		analyticsIsSet = true;
		if(!sessionStarted)
		{
			OnStartSession();
		}
	}

	/// <summary>
	/// Starts the session. Internall used by the analytics sender.
	/// </summary>
	public void OnStartSession()
	{
		// Starts only once, and only after SetParameters has succeeded.
		if(!sessionStarted && analyticsIsSet)
		{
			googleAnalytics.StartSession();
			sessionStarted = true;
		}
	}

	/// <summary>
	/// Stops the session. Internall used by the analytics sender.
	/// </summary>
	public void OnEndSession()
	{
		// Safe to call repeatedly; it does nothing when no session is running.
		if(sessionStarted)
		{
			googleAnalytics.StopSession();
			sessionStarted = false;
		}
	}

	/// <summary>
	/// Sends a screen hit. Hits are dropped silently until a session has started. An empty screen
	/// name is replaced with "NONE" and a warning.
	/// </summary>
	public void OnLogScreen (string screenName,AnalyticsParameter eventParameters=null) 
	{
		// Hits logged before the backend settings arrive are discarded, not queued.
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			AppViewHitBuilder hitBuilder = new AppViewHitBuilder();
			if(!string.IsNullOrEmpty(screenName))
			{
				hitBuilder=hitBuilder.SetScreenName(screenName);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics screen hit without screenName set.");
				hitBuilder=hitBuilder.SetScreenName("NONE");
			}
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				// Metrics are sent only when their text parses as a number, for example "12" is
				// sent but "12s" is skipped; the original string is sent, not the parsed value.
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}

			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			// Dimensions 4 to 6 are set on every hit, after any optional parameters.
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());

			googleAnalytics.LogScreen(hitBuilder);

			// In immediate mode every hit is flushed right away; otherwise the plugin flushes on
			// its dispatch period.
			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
	
	/// <summary>
	/// Sends an event hit. A negative value means none and is not sent, so the default of -1 leaves
	/// it off; an empty label is also left off.
	/// </summary>
	public void OnLogEvent (string category, string action , string label = "" ,long value = -1 , AnalyticsParameter eventParameters=null) 
	{
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			EventHitBuilder hitBuilder = new EventHitBuilder();
			if(!string.IsNullOrEmpty(category))
			{
				hitBuilder=hitBuilder.SetEventCategory(category);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics event hit without category set.");
				hitBuilder=hitBuilder.SetEventCategory("NONE");
			}
			if(!string.IsNullOrEmpty(action))
			{
				hitBuilder=hitBuilder.SetEventAction(action);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics event hit without action set.");
				hitBuilder=hitBuilder.SetEventAction("NONE");
			}
			if(!string.IsNullOrEmpty(label))
			{
				hitBuilder=hitBuilder.SetEventLabel(label);
			}
			if(value >= 0)
			{
				hitBuilder=hitBuilder.SetEventValue(value);
			}
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}

			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());
			
			googleAnalytics.LogEvent(hitBuilder);

			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
	
	/// <summary>
	/// Sends an exception hit. An empty description becomes "NONE".
	/// </summary>
	public void OnLogException (string description,bool isFatal,AnalyticsParameter eventParameters=null) 
	{
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			ExceptionHitBuilder hitBuilder = new ExceptionHitBuilder();
			if(!string.IsNullOrEmpty(description))
			{
				hitBuilder=hitBuilder.SetExceptionDescription(description);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics exception hit without description set.");
				hitBuilder=hitBuilder.SetExceptionDescription("NONE");
			}

			// The builder's return value is not kept here, unlike the other setters.
			hitBuilder.SetFatal(isFatal);
			
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}
			
			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());
			
			googleAnalytics.LogException(hitBuilder);

			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
	
	/// <summary>
	/// Sends a timing hit. A negative interval, the default, is left off; an empty name is omitted
	/// rather than replaced.
	/// </summary>
	public void OnLogTiming (string category, string name, string label ="", long interval = -1,AnalyticsParameter eventParameters=null) 
	{
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			TimingHitBuilder hitBuilder = new TimingHitBuilder();
			if(!string.IsNullOrEmpty(category))
			{
				hitBuilder=hitBuilder.SetTimingCategory(category);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics timing hit without category set.");
				hitBuilder=hitBuilder.SetTimingCategory("NONE");
			}
			if(!string.IsNullOrEmpty(name))
			{
				hitBuilder=hitBuilder.SetTimingName(name);
			}
			if(!string.IsNullOrEmpty(label))
			{
				hitBuilder=hitBuilder.SetTimingLabel(label);
			}
			if(interval >= 0)
			{
				hitBuilder=hitBuilder.SetTimingInterval(interval);
			}
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}
			
			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());
			
			googleAnalytics.LogTiming(hitBuilder);

			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
	
	/// <summary>
	/// Sends a social hit. Network, action and target are all required, and any that is empty
	/// becomes "NONE".
	/// </summary>
	public void OnLogSocial (string network, string action, string target,AnalyticsParameter eventParameters=null) 
	{
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			SocialHitBuilder hitBuilder = new SocialHitBuilder();
			if(!string.IsNullOrEmpty(network))
			{
				hitBuilder=hitBuilder.SetSocialNetwork(network);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics social hit without network set.");
				hitBuilder=hitBuilder.SetSocialNetwork("NONE");
			}
			if(!string.IsNullOrEmpty(action))
			{
				hitBuilder=hitBuilder.SetSocialAction(action);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics social hit without action set.");
				hitBuilder=hitBuilder.SetSocialAction("NONE");
			}
			if(!string.IsNullOrEmpty(target))
			{
				hitBuilder=hitBuilder.SetSocialTarget(target);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics social hit without target set.");
				hitBuilder=hitBuilder.SetSocialTarget("NONE");
			}
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}
			
			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());
			
			googleAnalytics.LogSocial(hitBuilder);

			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
	
	/// <summary>
	/// Sends a transaction hit. Tax, revenue and shipping are sent only when they are zero or more;
	/// the -1 defaults mean not given.
	/// </summary>
	public void OnLogTransaction (string transactionId,string affiliation, string currencyCode ="", double tax= -1.0f, double revenue = -1.0f, double shipping = -1.0f,AnalyticsParameter eventParameters=null) 
	{
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			TransactionHitBuilder hitBuilder = new TransactionHitBuilder();
			if(!string.IsNullOrEmpty(transactionId))
			{
				hitBuilder=hitBuilder.SetTransactionID(transactionId);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics transaction hit without transactionId set.");
				hitBuilder=hitBuilder.SetTransactionID("NONE");
			}
			if(!string.IsNullOrEmpty(affiliation))
			{
				hitBuilder=hitBuilder.SetAffiliation(affiliation);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics transaction hit without affiliation set.");
				hitBuilder=hitBuilder.SetAffiliation("NONE");
			}
			if(!string.IsNullOrEmpty(currencyCode))
			{
				hitBuilder=hitBuilder.SetCurrencyCode(currencyCode);
			}
			if(tax >= 0)
			{
				hitBuilder=hitBuilder.SetTax(tax);
			}
			if(revenue >= 0)
			{
				hitBuilder=hitBuilder.SetRevenue(revenue);
			}
			if(shipping >= 0.0f)
			{
				hitBuilder=hitBuilder.SetShipping(shipping);
			}
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}
			
			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());

			googleAnalytics.LogTransaction(hitBuilder);

			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
	
	/// <summary>
	/// Sends an item hit for a transaction. Price and quantity are sent only when they are zero or
	/// more.
	/// </summary>
	public void OnLogItem (string transactionId,string name, string sku,string category ="", string currencyCode ="", double price = -1.0f, long quantity = -1,AnalyticsParameter eventParameters=null) 
	{
		if(sessionStarted)
		{
			//set here user id on tracker inside analyticsSender this is the best way to guarantee that every hit will contain user id field
			if(!string.IsNullOrEmpty(ValidationHashCheck.userToken))
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,ValidationHashCheck.userToken);
			}
			else
			{
				googleAnalytics.SetOnTracker(Fields.USER_ID,string.Empty);
			}
			
			ItemHitBuilder hitBuilder = new ItemHitBuilder();
			if(!string.IsNullOrEmpty(transactionId))
			{
				hitBuilder=hitBuilder.SetTransactionID(transactionId);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics item hit without transactionId set.");
				hitBuilder=hitBuilder.SetTransactionID("NONE");
			}
			if(!string.IsNullOrEmpty(name))
			{
				hitBuilder=hitBuilder.SetName(name);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics item hit without name set.");
				hitBuilder=hitBuilder.SetName("NONE");
			}
			if(!string.IsNullOrEmpty(sku))
			{
				hitBuilder=hitBuilder.SetSKU(sku);
			}
			else
			{
				UnifyDebugger.LogWarning("Found a analytics item hit without sku set.");
				hitBuilder=hitBuilder.SetSKU("NONE");
			}
			if(!string.IsNullOrEmpty(category))
			{
				hitBuilder=hitBuilder.SetCategory(category);
			}
			if(!string.IsNullOrEmpty(currencyCode))
			{
				hitBuilder=hitBuilder.SetCurrencyCode(currencyCode);
			}
			if(price >= 0)
			{
				hitBuilder=hitBuilder.SetPrice(price);
			}
			if(quantity >= 0)
			{
				hitBuilder=hitBuilder.SetQuantity(quantity);
			}
			if(eventParameters != null)
			{
				if(eventParameters.HasLocation())
				{
					hitBuilder=hitBuilder.SetCustomDimension(1,eventParameters.location);
				}
				if(eventParameters.HasPackageName())
				{
					hitBuilder=hitBuilder.SetCustomDimension(3,eventParameters.packageName);
				}
				if(eventParameters.HasUserToken())
				{
					hitBuilder=hitBuilder.SetCustomDimension(7,eventParameters.userToken);
				}
				if(eventParameters.HasEditorKey())
				{
					hitBuilder=hitBuilder.SetCustomDimension(8,eventParameters.editorKey);
				}
				if(eventParameters.HasEventDescriptor())
				{
					hitBuilder=hitBuilder.SetCustomDimension(9,eventParameters.eventDescriptor);
				}
				if(eventParameters.HasStringValue())
				{
					hitBuilder=hitBuilder.SetCustomDimension(11,eventParameters.stringValue);
				}
				int castResult=0;
				if(eventParameters.HasTimeValue() && int.TryParse(eventParameters.timeValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(1,eventParameters.timeValue);
				}
				if(eventParameters.HasIntValue() && int.TryParse(eventParameters.intValue,out castResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(2,eventParameters.intValue);
				}
				float floatCastResult=0.0f;
				if(eventParameters.HasCurrencyValue() && float.TryParse(eventParameters.currencyValue,out floatCastResult))
				{
					hitBuilder=hitBuilder.SetCustomMetric(3,eventParameters.currencyValue);
				}
			}
			
			//these 3 are custom dimensions and hard coded, that's why i've used a magic number
			hitBuilder=hitBuilder.SetCustomDimension(4,currentDeviceID);
			hitBuilder=hitBuilder.SetCustomDimension(5,currentCompanyName);
			hitBuilder=hitBuilder.SetCustomDimension(6,Application.platform.ToString());
			
			googleAnalytics.LogItem(hitBuilder);

			if(MasterData.AnalyticsDispathFrequency == AnalyticsManager.DispathFrequency.Immediately)
			{
				googleAnalytics.DispatchHits();
			}
		}
	}
}
