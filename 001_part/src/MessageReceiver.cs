using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class MessageReceiver : MonoBehaviour
{
	/// <summary>
	/// Keys looked up in the push payload dictionary.
	/// </summary>
	public static readonly string contentTypeVariableName = "contenttype";
    public static readonly string contentVariableName = "content";
	public static readonly string messageKeyName = "message";
	public static readonly string forceKeyName = "force";
	// Variable to Singleton MessageReceiver instance
    private static MessageReceiver _instance = null;
	// A singleton to send in the loader to show a web panel
	PIWebPanel webPanel = null;
	// Dialog box used to show push messages and questions
	PIDialogBox dialogBox = null;
	/// <summary>
	/// Pending push action. It is cleared only when ExecuteLastActionReceived actually runs.
	/// </summary>
	private bool _actionReceived = false;
	private bool _isActionAtLauch = false;
	private string _actionContent = string.Empty;
	private MessageActions _actionToExecute = MessageActions.NONE;
	
	private bool updateEnabled = false;
	
	/// <summary>
	/// The contenttype value is parsed by name with a case-sensitive Enum.Parse, so it must match
	/// these names exactly, for example OPEN_URL.
	/// </summary>
	public enum MessageActions
	{
		NONE,
		MESSAGE,
		OPEN_LOCATION,
		OPEN_URL,
		OPEN_BROWSER
	};
	
	public static MessageReceiver instance
	{
		get{
			// Logs, then still returns null; callers receive null if no instance exists.
			if(_instance == null)
				UnifyDebugger.LogError("Someone is trying to access the MessageReceiver but it is not instantiated. It should be set in the loader scene as a DoNotDestroy object.");
			return _instance;
		}
	}
	
	/// <summary>
	/// Sometimes we get a string that encoded mixing
	/// some unicode. To forece to UTF8 use this function. 
	/// </summary>
	/// <returns>The converted string.</returns>
	/// <param name="input">Original string</param>
	public static string ConvertSringToUTF8(string input)
	{
		// Encodes with the platform default encoding and reads those bytes back as UTF-8, so the
		// result depends on Encoding.Default.
		return Encoding.UTF8.GetString(Encoding.Default.GetBytes(input));
	}
	
	/// <summary>
	/// Show the URL received on a web panel
	/// </summary>
	/// <param name="url">string with url to be shown</param>
	void ShowURL(string url)
	{
        if(webPanel == null)
            webPanel = PlatformManagerFactory.GetWebPanel();
		webPanel.OpenPanel(url,WebPanelStatus);
	}
	
	// Callback to webpanel
	void WebPanelStatus(PIWebPanel.PanelStatus status)
	{
		// For a push that launched the app, closing the panel resumes the start location that was
		// held back.
		if(status == PIWebPanel.PanelStatus.HIDE && _isActionAtLauch)
		{
			AppController.instance.OpenApplicationStartLocation();
		}
	}
	
	#region getters
	public bool actionReceived
	{
		get{ return _actionReceived; }
	}
	
	public bool isActionAtLauch
	{
		get{ return _isActionAtLauch; }
	}
	
	public MessageActions actionToExecute
	{
		get{ return _actionToExecute; }
	}
	
	public string actionContent
	{
		get{ return _actionContent; }
	}

	public bool shouldBlockAppOpenLocation { get; private set; }

	#endregion
	
	#region MonoBehaviour
	void Awake()
	{
		// Setup the singleton
        if (_instance == null)
            _instance = this;
        else
		{
			UnifyDebugger.LogError("For some reason another MessageReceiver instance is being created. Duplicated instance will be destroyed.");
            // Destroys only this component, not its GameObject; the first instance stays the
            // singleton.
            Destroy(this);
		}
	}

	// Use this for initialization
	void Start(){}
	
	#endregion
	
	#region Callbacks
	/// <summary>
	/// Registers the callbacks to events received on Push controller
	///
	/// OnReceivePushAction is called when a push is received 
	/// but the app is closed and the user tapped a notification. 
	/// It keeps the information on local variables
	/// to be executed after the app controller is started.
	///
	/// OnReceiveRemotePushActionWhileRunning is called when a push is received while the
	/// application is open or minimized. Displays an alert with the push message and stores
	/// the action to be executed afterwards
	/// </summary>
	protected void OnEnable ()
	{
		
		// The events are static, so removing the handlers in OnDisable keeps a disabled or
		// destroyed receiver from being called.
		PushEvents.onPushReceivedWithApplicationClosedEvent += OnReceivePushAction;
		PushEvents.onPushReceivedWithApplicationOpenedEvent += OnReceiveRemotePushActionWhileRunning;
	}
	
	protected void OnDisable()
	{
		
		PushEvents.onPushReceivedWithApplicationClosedEvent -= OnReceivePushAction;
		PushEvents.onPushReceivedWithApplicationOpenedEvent -= OnReceiveRemotePushActionWhileRunning;
	}
    /// <summary>
    /// Event OnReceivePushAction to receive Push notifications when the app is closed and the user taped on the notification.
    /// </summary>
    /// <param name="data">Dictionary of push data</param>
    void OnReceivePushAction(Dictionary<string, string> data)
	{
		UnifyDebugger.Log("OnReceivePushAction");
        // A payload missing either key is ignored without any log.
        if (data.ContainsKey(contentTypeVariableName) && data.ContainsKey(contentVariableName))
        {
			if(dialogBox == null)
				dialogBox = PlatformManagerFactory.GetDialogBox();
			try
			{
				MessageReceiver.MessageActions result = (MessageReceiver.MessageActions) Enum.Parse(
					typeof(MessageReceiver.MessageActions), data[MessageReceiver.contentTypeVariableName]);
				// NONE leaves any earlier pending action untouched.
				if(result != MessageReceiver.MessageActions.NONE)
				{
					// Stored only. ExecuteLastActionReceived returns false and keeps this state
					// until AppController reports that it has started.
					_isActionAtLauch = true;
					_actionReceived = true;
					_actionToExecute = result;
					_actionContent = data[MessageReceiver.contentVariableName];
				}
			}
			catch
			{
				UnifyDebugger.LogWarning("Could not retrieve push content.");
    
			}
        }
    }

   
	/// <summary>
    /// Event OnReceiveRemotePushActionWhileRunning to receive Push notifications when the app is open (or minimized) and analyse the information received from the notification.
    /// </summary>
    /// <param name="data">Dictionary of push data</param>
    bool processingPush = false;
	Dictionary<string,string> lastPushActionDataWhileRunning = new Dictionary<string, string>();
	/// <summary>
	/// Pushes that arrive while processingPush is true, or while the user is not authenticated, are
	/// dropped, not queued.
	/// </summary>
	void OnReceiveRemotePushActionWhileRunning(Dictionary<string, string> data)
	{
		UnifyDebugger.Log("OnReceiveRemotePushActionWhileRunning");
		// we will call this function just if the user is authenticated
		if(LoginController.CheckAuthentication() && !processingPush)
		{
			processingPush = true;
			if(dialogBox == null)
				dialogBox = PlatformManagerFactory.GetDialogBox();
			// stores push to execute when okay button is pressed
			lastPushActionDataWhileRunning = data;
				try
				{
				// A missing contenttype key throws here; the catch below resets processingPush so
				// later pushes are not blocked.
				MessageReceiver.MessageActions result = (MessageReceiver.MessageActions) Enum.Parse(
					typeof(MessageReceiver.MessageActions), data[contentTypeVariableName]);
				if(result != MessageReceiver.MessageActions.NONE)
				{
					_isActionAtLauch = false;
					_actionReceived = true;
					_actionToExecute = result;
					_actionContent = data[contentVariableName];
				}
				bool forceAction = false;
				if(data.ContainsKey(forceKeyName))	
				{
					// Case-insensitive true or false; any other text leaves forceAction false.
					Boolean.TryParse(data[forceKeyName], out forceAction);
				}

				if (forceAction)
				{
					processingPush = false;
					ExecuteLastActionReceived();
				}
				else if (data.ContainsKey(messageKeyName)) 
				{
					dialogBox.ShowAlertDialogWithSingleButton(TextManager.GetText("Warning"),
					                                          data[messageKeyName],
					                                          TextManager.GetText("OK"),
					                                          OkDialogCallBack);
				}
				else
				{
					UnifyDebugger.LogWarning("Push data received does not contain the message field set.");
					// With no message text, the alert is skipped and the flow goes straight to the
					// confirmation step.
					OkDialogCallBack(TextManager.GetText("OK"));
				}
				
			}
			catch
			{
				UnifyDebugger.LogWarning("Could not retrieve push content.");
				processingPush = false;
	
			}
		}
	}
	
	/// <summary>
	/// Callback when pop up dialog is pressed. Shows a message asking to execute last
	/// saved action execution
	/// </summary>
	/// <param name="result">Result.</param>
	void OkDialogCallBack(string result)
	{
		if(actionReceived)
		{
			string message = string.Empty;

			// MESSAGE executes at once. The other actions ask Yes or No first.
			switch(_actionToExecute)
			{
				case MessageActions.NONE:
					break;
				case MessageActions.OPEN_LOCATION:
					message = TextManager.GetText("Would you like to open the location pointed by the notification?");
					break;
				case MessageActions.OPEN_URL:
					message = TextManager.GetText("Would you like to open the URL pointed by the notification?");
					break;
				case MessageActions.OPEN_BROWSER:
					message = TextManager.GetText("Would you like to open the URL pointed by the notification on your browser?");
					break;
				case MessageActions.MESSAGE:
					processingPush = false;
					ExecuteLastActionReceived();
					break;
				default:
					UnifyDebugger.LogError("An undefined push action was received");
					break;
			}

			if(string.IsNullOrEmpty(message) == false)
			{
				string[] buttons = {TextManager.GetText("Yes"), TextManager.GetText("No")};
				dialogBox.ShowAlertDialogWithMultipleButtons(TextManager.GetText("Warning"),
					message,
					buttons, ActionDialogCallBack);
			}
		}
		// Cleared even while the Yes/No dialog is still open, so a new push can replace the
		// pending action before it is answered.
		processingPush = false;
	}

	/// <summary>
	/// Callback when pop up dialog is pressed. If "Yes" pressed, execute 
	/// saved actions
	/// </summary>
	/// <param name="result">Result.</param>
	void ActionDialogCallBack(string result)
	{
		// Compared with the localized label, so the dialog must return the text of the pressed
		// button.
		if(result == TextManager.GetText("Yes"))
		{
			ExecuteLastActionReceived();
		}
	}
	#endregion
	
	#region Execution
    /// <summary>
    /// Execute last action received through push
    /// </summary>
    public bool ExecuteLastActionReceived()
	{
		bool _actionExecuted = false;
		// Only execute to actions
		if(_actionReceived && AppController.instance.appControllerStarted)
		{
			switch(_actionToExecute)
			{		
				case MessageActions.NONE:
					break;
				case MessageActions.MESSAGE:
					dialogBox.ShowAlertDialogWithSingleButton(TextManager.GetText("Warning"), 
					                                          _actionContent, 
					                                          TextManager.GetText("OK"),
					                                          null);
					_actionExecuted = true;
					shouldBlockAppOpenLocation = false;								
					break;
				case MessageActions.OPEN_LOCATION:
					if(_actionContent is string && string.IsNullOrEmpty(_actionContent) == false)
					{
						if(AppController.instance.OpenLocation(_actionContent) == false)
							UnifyDebugger.LogError("Could not execute OPEN_LOCATION action from push. Location path: " + _actionContent);
						else
						{
							_actionExecuted = true;
							// Set true only after OPEN_LOCATION succeeds; every other executed
							// action sets it false.
							shouldBlockAppOpenLocation = true;
						}
					}
					else
						UnifyDebugger.LogWarning("Received a null location path from push.");
					break;
				case MessageActions.OPEN_URL:
					if(_actionContent is string && string.IsNullOrEmpty(_actionContent) == false)
					{
						ShowURL(_actionContent);
						_actionExecuted = true;
						shouldBlockAppOpenLocation = false;
					}
					else
						UnifyDebugger.LogWarning("Received a null URL from push.");
					break;
				case MessageActions.OPEN_BROWSER:
					if(_actionContent is string && string.IsNullOrEmpty(_actionContent) == false)
					{
						string url = _actionContent.Trim();
						// The content may be an expression, in which case its evaluated value
						// becomes the URL.
						if(ExpressionEvaluator.instance.IsValidExpression(url))
						{
                            string resValue = string.Empty;
                            ExpressionEvaluator.instance.Evaluate(url, out resValue);
                            url = resValue;
						}
						if(Application.isWebPlayer)
						{
							// Backslashes are escaped first, so the backslashes added before
							// quotes are not doubled: a'b\c becomes a\'b\\c inside the JavaScript
							// string.
							string safeUrl = (url ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
							Application.ExternalEval("window.open('" + safeUrl + "','_blank');");
						}
						else
							Application.OpenURL(url);
						
						// A push that launched the app still continues to the start location after
						// the browser opens.
						if(_isActionAtLauch)
							AppController.instance.OpenApplicationStartLocation();
							
						_actionExecuted = true;						
						shouldBlockAppOpenLocation = false;
					}
					else
						UnifyDebugger.LogWarning("Received a null URL from push.");
					break;
			}
			// Clean all the variables
			_actionToExecute = MessageActions.NONE;
			_actionContent = string.Empty;
			_actionReceived = false;
			updateEnabled = false;
		}
        return _actionExecuted;
	}
	#endregion
}
