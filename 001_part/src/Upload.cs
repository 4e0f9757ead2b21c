/*
 * Implements an upload button as a state machine over DISABLED, READY, UPLOADING, FAILED and
 * FINISHED, where the state picks the label, the texture and which events fire. A touch from the
 * sibling SolnonexButtonBase, or DoTouch, runs OnActivate; in READY it asks UploadManager to start
 * an upload and moves to UPLOADING once a file identifier is set. The upload side then reports
 * through UploadProgressCallback and UploadedFinishided. For external transfers with a delegate
 * callback, UploadedFinishided chains into StartDelegateSetup, and that result arrives in
 * DelegateSetupCallback. Each outcome raises the attribute-tagged invoker events and the
 * serialized UnityEvents, and moves currentState only when automaticStateSwitch is on, while the
 * display overrides keep renderers and the box collider matched to showType and sizes.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Carries the token from a finished upload and the file name reported with it; invoked only from
/// UploadedFinishided. It is serializable so listeners can be wired and saved in the inspector.
/// </summary>
[System.Serializable]
public class SuccessEvent : UnityEvent<string /* token */ ,string /* originalFileName */ >{}
/// <summary>
/// Carries a return code and a message. The codes raised here are 0 when starting an upload or a
/// delegate setup fails, -1 for an empty token or an unexpected delegate callback, and the upload
/// side's own negative code otherwise.
/// </summary>
[System.Serializable]
public class FailEvent : UnityEvent<int /* managed Error */ ,string /* errorMessage */>{}
/// <summary>
/// Receives the three values of UploadProgressCallback unchanged, and only while the component is
/// UPLOADING.
/// </summary>
[System.Serializable]
public class ProgressEvent : UnityEvent<int /* totalBytesUploaded */,int /* totalBytesRemaining */,float /* progress */>{}

/// <summary>
/// Inherits lifecycle, visibility and touch flags, scale and the action and event dictionaries from
/// BaseComponent; the overrides at the end connect this component's image, label and collider to
/// them.
/// </summary>
public class UploadComponent : BaseComponent
{    
    /// <summary>
    /// Each Name/Desc pair feeds a SuperTrigger attribute; the action names also become keys in
    /// actionsList, so renaming one changes the key that lookups use.
    /// </summary>
    private const string showTypePropertyName = "Show Type";
    private const string showTypePropertyDesc = "Description for the <b>Show Type</b> property.";
    
    private const string buttonSizePropertyName = "Button Size";
    private const string buttonSizePropertyDesc = "Description for the <b>Button Size</b> property.";
    
    private const string viewSizePropertyName = "View Size";
    private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";
    
    private const string labelPropertyName = "Label";
    private const string labelPropertyDesc = "Description for the <b>Label</b> property.";
    
    private const string setDelegateCallbackPropertyName = "Pressed";
    private const string setDelegateCallbackPropertyDesc = "Description for the <b>Pressed</b> property.";
    
    private const string pressedPropertyName = "Pressed";
    private const string pressedPropertyDesc = "Description for the <b>Pressed</b> property.";
    
    private const string transferProtocolPropertyName = "Transfer Protocol";
    private const string transferProtocolPropertyDesc = "Description for the <b>Transfer Protocol</b> property.";
    
    private const string currentStatePropertyName = "Current State";
    /// <summary>
    /// These values match the States enum and the indexes of _labels and stateTextures, both of
    /// which currentState indexes directly.
    /// </summary>
    private const string currentStatePropertyDesc = "Values: 0:DISABLED , 1:READY , 2:UPLOADING , 3:FAILED , 4:FINISHED";
    
    private const string videoQualityPropertyName = "Video Quality";
    /// <summary>
    /// These values match the VideoQuality enum; the videoQuality property stores a plain int and
    /// does no range check.
    /// </summary>
    private const string videoQualityPropertyDesc = "Values: 0:HIGH , 1:MEDIUM , 2:LOW , 3:640x480 , 4:IFRAME_1280x720 , 5:IFRAME_960x540";
    
    private const string uploadBehaviourPropertyName = "Multiple Files Allowed";
    private const string uploadBehaviourPropertyDesc = "Description for the <b>Multiple Files Allowed</b> property.";
    
    private const string fileTypeToUploadPropertyName = "File Type To Upload";
    private const string fileTypeToUploadPropertyDesc = "Description for the <b>File Type To Upload</b> property.";
    
    private const string useSystemFileNamePropertyName = "Use System File Name";
    private const string useSystemFileNamePropertyDesc = "Description for the <b>Use System File Name</b> property.";
    
    private const string automaticStateSwitchPropertyName = "Automatic State Switch";
    private const string automaticStateSwitchPropertyDesc = "Description for the <b>Automatic State Switch</b> property.";
    
    private const string uploadedFileNamePropertyName = "Uploaded File Name";
    private const string uploadedFileNamePropertyDesc = "Description for the <b>Uploaded File Name</b> property.";
    
    private const string folderNameToUploadPropertyName = "Folder Name To Upload";
    private const string folderNameToUploadPropertyDesc = "Description for the <b>Folder Name To Upload</b> property.";
    
    private const string externalFileServerURIPropertyName = "External File Server URI";
    private const string externalFileServerURIPropertyDesc = "Description for the <b>External File Server URI</b> property.";
    
    private const string externalFileServerJSONPropertyName = "External File Server JSON";
    private const string externalFileServerJSONPropertyDesc = "Description for the <b>External File Server JSON</b> property.";
    
    private const string externalFileServerHeaderJSONPropertyName = "External File Header Server JSON";
    private const string externalFileServerHeaderJSONPropertyDesc = "Description for the <b>External File Header Server JSON</b> property.";

    private const string successTokenPropertyName = "Success Token";
    private const string successTokenPropertyDesc = "Description for the <b>Success Token</b> property.";
    
    private const string uploadProgressStringPropertyName = "Upload Progress String";
    private const string uploadProgressStringPropertyDesc = "Description for the <b>Upload Progress String</b> property.";
    
    private const string uploadProgressFloatPropertyName = "Upload Progress Float";
    private const string uploadProgressFloatPropertyDesc = "Description for the <b>Upload Progress Float</b> property.";

    private const string doTouchActionName = "Do Touch";
    private const string doTouchActionDesc = "Description for the <b>Do Touch</b> action.";

    private const string enableButtonActionName = "Enable Button";
    private const string enableButtonActionDesc = "Description for the <b>Enable Button</b> action.";

    private const string disableButtonActionName = "Disable Button";
    private const string disableButtonActionDesc = "Description for the <b>Disable Button</b> action.";

    private const string switchEnabledActionName = "Switch Enabled";
    private const string switchEnabledActionDesc = "Description for the <b>Switch Enabled</b> action.";

    private const string uploadButtonPressedEventName = "Upload Button Pressed";
    private const string uploadButtonPressedEventDesc = "Description for the <b>Upload Button Pressed</b> event.";

    private const string changedStateEventName = "Changed State";
    private const string changedStateEventDesc = "Description for the <b>Changed State</b> event.";

    private const string uploadSuccessEventName = "Upload Success";
    private const string uploadSuccessEventDesc = "Description for the <b>Upload Success</b> event.";

    private const string uploadFailEventName = "Upload Failed";
    private const string uploadFailEventDesc = "Description for the <b>Upload Failed</b> event.";

    private const string uploadProgressFeedbackEventName = "Upload Progress Feedback";
    private const string uploadProgressFeedbackEventDesc = "Description for the <b>Upload Progress Feedback</b> event.";

    private const string startUploadEventName = "Start Upload";
    private const string startUploadEventDesc = "Description for the <b>Start Upload</b> event.";

    private const string disabledStateEnteredEventName = "Disabled State Entered";
    private const string disabledStateEnteredEventDesc = "Description for the <b>Disabled State Entered</b> event.";

    private const string readyStateEnteredEventName = "Ready State Entered";
    private const string readyStateEnteredEventDesc = "Description for the <b>Ready State Entered</b> event.";

    //Backing fields
    //::::::::::::::::::::::::::::::::::::
    //
    [HideInInspector]
    [SerializeField]
    private ShowType _showType;
    [SerializeField]
    [HideInInspector]
    private bool _setDelegateCallback;
    [SerializeField]
    [HideInInspector]
    private bool _pressed;
	/// <summary>
	/// When false, Awake requires a non-empty _uploadedFileName and replaces an empty one with
	/// default_name.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private bool _useSystemFileName;
	[SerializeField]
	[HideInInspector]
	private bool _tryToAppendUserKeyOnFolderName;
	[SerializeField]
	[HideInInspector]
	private UserKeyFolderPosition _userKeyFolderPosition;
	[HideInInspector]
	[SerializeField]
	private FileType _fileTypeToUpload;
	/// <summary>
	/// Not serialized, so it starts at 0 on each load; it is written only by UploadProgressCallback
	/// and the completion paths.
	/// </summary>
	private float _uploadProgressFloat;
	
	//::::::::::::::::::::::::::::::
	
	
	
	//Delegates::::::::::::::::::::::
	public enum TransferProtocol
    {
        /// <summary>
        /// Numbering starts at 1, so a zero-filled value is not a named member; _transferProtocol
        /// is initialized to DIRECT below.
        /// </summary>
        DIRECT = 1,
        EXTERNAL= 2
    };
	
	/// <summary>
	/// Decides which renderers HideMeshes enables and whether UpdateCollider and GetMainSize
	/// measure the label or the image.
	/// </summary>
	public enum ShowType
	{
		TEXT=0,
		IMAGE=1,
		TEXTANDIMAGE=2
	};
	
	/// <summary>
	/// The numeric values are used as the int stored in currentState and as indexes into _labels
	/// and stateTextures, so they must stay 0..4 and contiguous.
	/// </summary>
	public enum States
	{
		DISABLED=0,
		READY=1,
		UPLOADING=2,
		FAILED=3,
		FINISHED=4
	};
	/// <summary>
	/// The MULTIPLE values let a press in FINISHED return to READY for another upload. The
	/// OVERWRITE values make allowOverride true.
	/// </summary>
	public enum UploadBehaviour
	{
		MULTIPLE_OVERWRITE=0,
		MULTIPLE_NO_OVERWRITE=1,
		SINGLE_OVERWRITE=2,
		SINGLE_NO_OVERWRITE=3
	}
	public enum VideoQuality
	{
		HIGH=0,
		MEDIUM=1,
		LOW=2,
		RESOLUTION_640x480=3,
		RESOLUTION_IFRAME_1280x720=4,
		RESOLUTION_IFRAME_960x540=5
		
	}
	/// <summary>
	/// Its six members set the length that the stateTextures getter enforces.
	/// </summary>
	public enum FileType{
		IMAGE=0, VIDEO=1, AUDIO=2, TEXT=3, FILE=4, ANY=5
	}
	public enum UserKeyFolderPosition{
		BEFORE=0, AFTER=1
	}
	private delegate void SetButtonState();
    //::::::::::::::::::::::::::::::
    
    
    //Events:::::::::::::::::::::::::
    private EventHandler<EventArgs> uploadButtonPressedInvoker;
	/// <summary>
	/// Handlers are kept in a private delegate field so the class can pass the whole list to
	/// RaiseEvent; every event below follows the same pattern.
	/// </summary>
	[SuperTriggerEvent(uploadButtonPressedEventName, uploadButtonPressedEventDesc)]
	public event EventHandler<EventArgs> buttonPressedEvent
	{
		add
		{
			uploadButtonPressedInvoker +=  value;
		}
		remove
		{
			uploadButtonPressedInvoker -= value;
		}
	}
	
	private EventHandler<EventArgs> changedStateInvoker;
	/// <summary>
	/// Raised from the currentState setter before the new value is stored, so handlers that read
	/// currentState still see the previous state.
	/// </summary>
	[SuperTriggerEvent(changedStateEventName, changedStateEventDesc)]
	public event EventHandler<EventArgs> changedStateEvent
	{
		add
		{
			changedStateInvoker +=  value;
		}
		remove
		{
			changedStateInvoker -= value;
		}
	}
	private EventHandler<EventArgs> uploadSuccessInvoker;
	[SuperTriggerEvent(uploadSuccessEventName, uploadSuccessEventDesc)]
	public event EventHandler<EventArgs> uploadSuccessEvent
	{
		add
		{
			uploadSuccessInvoker +=  value;
		}
		remove
		{
			uploadSuccessInvoker -= value;
		}
	}
	private EventHandler<EventArgs> uploadFailInvoker;
	[SuperTriggerEvent(uploadFailEventName, uploadFailEventDesc)]
	public event EventHandler<EventArgs> uploadFailEvent
	{
		add
		{
			uploadFailInvoker +=  value;
		}
		remove
		{
			uploadFailInvoker -= value;
		}
	}
	private EventHandler<EventArgs> uploadProgressFeedbackInvoker;
	[SuperTriggerEvent(uploadProgressFeedbackEventName, uploadProgressFeedbackEventDesc)]
	public event EventHandler<EventArgs> uploadProgressFeedbackEvent
	{
		add
		{
			uploadProgressFeedbackInvoker +=  value;
		}
		remove
		{
			uploadProgressFeedbackInvoker -= value;
		}
	}
	private EventHandler<EventArgs> startUploadInvoker;
	/// <summary>
	/// Raised on the first progress report after entering UPLOADING, not when the upload is
	/// requested in OnActivate.
	/// </summary>
	[SuperTriggerEvent(startUploadEventName, startUploadEventDesc)]
	public event EventHandler<EventArgs> startUploadEvent
	{
		add
		{
			startUploadInvoker +=  value;
		}
		remove
		{
			startUploadInvoker -= value;
		}
	}
	
	private EventHandler<EventArgs> disabledStateEnteredInvoker;
	[SuperTriggerEvent(disabledStateEnteredEventName, disabledStateEnteredEventDesc)]
	public event EventHandler<EventArgs> disabledStateEnteredEvent
	{
		add
		{
			disabledStateEnteredInvoker +=  value;
		}
		remove
		{
			disabledStateEnteredInvoker -= value;
		}
	}
	
	private EventHandler<EventArgs> readyStateEnteredInvoker;
	[SuperTriggerEvent(readyStateEnteredEventName, readyStateEnteredEventDesc)]
	public event EventHandler<EventArgs> readyStateEnteredEvent
	{
		add
		{
			readyStateEnteredInvoker +=  value;
		}
		remove
		{
			readyStateEnteredInvoker -= value;
		}
	}
	//::::::::::::::::::::::::::::::

	//Properties::::::::::::::::::::
	[SuperTriggerProperty(showTypePropertyName, showTypePropertyDesc)]
	public ShowType showType
	{
		get{return _showType;}
		// Mesh visibility and collider size both depend on showType, so changing it refreshes
		// both.
		set
		{
			_showType = value;
			HideMeshes();
			UpdateCollider();
		}
	}
	[SuperTriggerProperty(fileTypeToUploadPropertyName, fileTypeToUploadPropertyDesc)]
	public FileType fileTypeToUpload
	{
		get{return _fileTypeToUpload;}
		set{ _fileTypeToUpload = value; }
	}
	[SuperTriggerProperty(buttonSizePropertyName, buttonSizePropertyDesc)]
	public Vector2 buttonSize
	{
		get{return _buttonSize;}
		// Writes the image's current size directly. viewSize also writes mainImage.currentSize, so
		// whichever setter runs last decides the shown size.
		set
		{  
			mainImage.currentSize = value;
			_buttonSize = value;
			UpdateCollider();
		}
	}
	[SuperTriggerProperty(viewSizePropertyName, viewSizePropertyDesc)]
	public float viewSize
	{
		get{return _viewSize;}
		// Scales from originalSize rather than the current size, so repeated sets do not compound:
		// originalSize (300,100) with 0.5 gives (150,50) each time.
		set
		{
			_viewSize = value;
			mainImage.currentSize = mainImage.originalSize * value;
			UpdateCollider();
		}
	}
	[SuperTriggerProperty(labelPropertyName, labelPropertyDesc)]
	public string currentLabel
	{
		get{return _currentLabel;}
		// The text mesh is updated before the collider because a TEXT collider is sized from the
		// label renderer's bounds.
		set
		{
			labelMesh.text = value;
			_currentLabel = value;
			UpdateCollider();
		}
	}
	public string[] labels
	{
		get{return _labels;}
		set{_labels = value;}
	}

	[SuperTriggerProperty(uploadedFileNamePropertyName, uploadedFileNamePropertyDesc)]
	public string uploadedFileName
	{
		get{return _uploadedFileName;}
		set{_uploadedFileName = value;}
	}

	[SuperTriggerProperty(folderNameToUploadPropertyName, folderNameToUploadPropertyDesc)]
	public string folderNameToUpload
	{
		get{return _folderNameToUpload;}
		set{_folderNameToUpload = value;}
	}
	[SuperTriggerProperty(externalFileServerURIPropertyName, externalFileServerURIPropertyDesc)]
	public string externalFileServerURI {
		get { return _externalFileServerURI; }
		set { _externalFileServerURI = value; }
	}
	[SuperTriggerProperty(externalFileServerJSONPropertyName, externalFileServerJSONPropertyDesc)]
	public string externalFileServerJSON {
		get { return _externalFileServerJSON; }
		set { _externalFileServerJSON = value; }
	}
	[SuperTriggerProperty(externalFileServerHeaderJSONPropertyName, externalFileServerHeaderJSONPropertyDesc)]
	public string externalFileServerHeaderJSON {
		get { return _externalFileServerHeaderJSON; }
		set { _externalFileServerHeaderJSON = value; }
	}
	[SuperTriggerProperty(setDelegateCallbackPropertyName, setDelegateCallbackPropertyDesc)]
    public bool setDelegateCallback
    {
        get { return _setDelegateCallback; }
        set { _setDelegateCallback = value; }
    }
	[SuperTriggerProperty(pressedPropertyName, pressedPropertyDesc)]
	public bool pressed
	{
		get{return _pressed;}
		// Refreshes the state texture and visibility; the separate on/off textures are applied
		// only in SetOnTexture and SetOffTexture.
		set{ 
			_pressed = value;
			UpdateTexture ();
			HideMeshes();
		}
	}

	[SuperTriggerProperty(uploadBehaviourPropertyName, uploadBehaviourPropertyDesc)]
	public UploadBehaviour uploadBehaviour
	{
		get{return _uploadBehaviour;}
		set{ 
			_uploadBehaviour= value; 
		}
	}
	[SuperTriggerProperty(useSystemFileNamePropertyName, useSystemFileNamePropertyDesc)]
	public bool useSystemFileName
	{
		get {return _useSystemFileName;}
		set {_useSystemFileName = value;}
	}
	[SuperTriggerProperty(automaticStateSwitchPropertyName, automaticStateSwitchPropertyDesc)]
	public bool automaticStateSwitch
	{
		get {return _automaticStateSwitch;}
		set {_automaticStateSwitch = value;}
	}
	public bool allowOverride
	{
		// Derived rather than stored: true only for MULTIPLE_OVERWRITE and SINGLE_OVERWRITE.
		get{
            return uploadBehaviour == UploadBehaviour.MULTIPLE_OVERWRITE 
			|| uploadBehaviour == UploadBehaviour.SINGLE_OVERWRITE;
		}
	}
	public bool tryToAppendUserKeyOnFolderName
	{
		get{return _tryToAppendUserKeyOnFolderName;}
		set{_tryToAppendUserKeyOnFolderName = value;}
	}
	
	public UserKeyFolderPosition userKeyFolderPosition
	{
		get{return _userKeyFolderPosition;}
		set{_userKeyFolderPosition = value;}
	}

	[SuperTriggerProperty(transferProtocolPropertyName, transferProtocolPropertyDesc)]
    public TransferProtocol transferProtocol
    {
        get { return _transferProtocol; }
        set { _transferProtocol = value; }
    }
	[SuperTriggerProperty(currentStatePropertyName, currentStatePropertyDesc)]
	public int currentState
	{
		get { return _currentState;}
		// The value must be 0..4 because it indexes labels before it is stored; an out-of-range
		// value throws after the changed-state event and leaves the state unchanged. Events and
		// the label change only on a real transition, but the texture and mesh visibility are
		// refreshed on every set.
		set
		{
			if (_currentState != value)
			{
                RaiseEvent(changedStateInvoker);
                currentLabel = labels [value];

				switch(value)
				{
				case 0:
                    RaiseEvent(disabledStateEnteredInvoker);
					break;
				case 1:
                    RaiseEvent(readyStateEnteredInvoker);
					break;
				case 2:
						// Deferred: UploadProgressCallback clears this flag and raises the start
						// event on the first report. FAILED and FINISHED have no entry event of
						// their own, only the changed-state event.
						triggerUploadEvent = true;
					break;
				}
			}
			_currentState = value;
			UpdateTexture();
			HideMeshes();
		}
	}
	[SuperTriggerProperty(videoQualityPropertyName, videoQualityPropertyDesc)]
	public int videoQuality
	{
		get {return _videoQuality;}
		set {_videoQuality = value;}
	}
	[SuperTriggerProperty(successTokenPropertyName, successTokenPropertyDesc)]
	public string successToken
	{
		get{return _successToken;}
		private set{_successToken = value;}
	}
	
	[SuperTriggerProperty(uploadProgressStringPropertyName, uploadProgressStringPropertyDesc)]
	public string uploadProgressString
	{
		get{return _uploadProgressString;}
		private set{_uploadProgressString = value;}
	}
	[SuperTriggerProperty(uploadProgressFloatPropertyName, uploadProgressFloatPropertyDesc)]
	public float uploadProgressFloat
	{
		get{return _uploadProgressFloat;}
		private set{_uploadProgressFloat = value;}
	}

	public string uploadedFileExpirationDate
    {
        get
        {
            // Lazily fills an empty value with the UTC time from TimeManager plus two months,
            // formatted down to milliseconds, and keeps it until it is assigned again. AddMonths
            // clamps the day, so a time on the 31st lands on the last day of a shorter target
            // month.
            if (string.IsNullOrEmpty(_uploadedFileExpirationDate))
            {
                DateTime time = TimeManager.GetUtcTime(true);
                _uploadedFileExpirationDate = time.AddMonths(2).ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            return _uploadedFileExpirationDate;
        }

        set
        {
            _uploadedFileExpirationDate = value;
        }
    }
	//:::::::::::::::::::::::::::::::::
	
	//Actions ::::::::::::::::::::::::
	[SuperTriggerAction(doTouchActionName, doTouchActionDesc)]
    public void DoTouch()
    {
        // Runs the same path as a real touch, but only while the component is enabled.
        if (!enabled)
        {
            return;
        }
        OnActivate(this, EventArgs.Empty);
    }
    [SuperTriggerAction(enableButtonActionName, enableButtonActionDesc)]
    public void EnableButton()
    {
        enabled = true;
    }
	
    [SuperTriggerAction(disableButtonActionName, disableButtonActionDesc)]
    public void DisableButton()
    {
        enabled = false;
    }
    [SuperTriggerAction(switchEnabledActionName, switchEnabledActionDesc)]
    public void SwitchEnabled()
    {
        enabled = !enabled;
    }
	public void SetStateTo(States state)
	{
		// Goes through the currentState setter, so transition events, the label and the texture
		// update exactly as they do for an int assignment.
		currentState = (int)state;
	}
	//:::::::::::::::::
	
	
	//:: TEXTURES
	public Texture defaultStateTeture;

	/// <summary>
	/// These UnityEvents are invoked alongside the invoker events. onSuccessEvent fires for uploads
	/// that return a token, and onDelegateSetupSuccessEvent fires only from DelegateSetupCallback.
	/// </summary>
	public SuccessEvent onSuccessEvent;
	public UnityEvent onDelegateSetupSuccessEvent;
	public FailEvent onFailEvent;
	public ProgressEvent onProgressEvent;

	[HideInInspector]
	public Texture[] stateTextures
	{
		get { 
			// When the array is null or its length differs from the FileType count (6), it is
			// replaced by a new array with every slot set to defaultStateTeture, discarding any
			// textures it held. UpdateTexture and SetStateTexture index it by state.
			int length = System.Enum.GetNames( typeof(FileType) ).Length;
			if (_stateTextures == null || _stateTextures.Length != length) 
			{
				_stateTextures = new Texture[ length ]; 
				for (int i = 0; i < length; i ++) 
				{
					_stateTextures [i] = defaultStateTeture;
				}
				
			}
			return _stateTextures;
		}
		set { _stateTextures = value; }
	}
	[HideInInspector]
	public Texture onTexture;
	[HideInInspector]
	public Texture offTexture;
	[HideInInspector]
	public Texture[] _stateTextures;
	
	
	

	//::::::::::::::::::::::::::::::
	
	//Variabes::::::::::::::::::::::
	public Image3D mainImage;
	public TextMesh labelMesh;
	
	/// <summary>
	/// Starts at READY (1); Awake and OnInstantiate read it to pick the initial label from _labels.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private int _currentState = 1;
	//0:DISABLED , 1:READY , 2:UPLOADING , 3:FAILED , 4:FINISHED
	
	[SerializeField]
	[HideInInspector]
	private Vector2 _buttonSize = new Vector2(300, 100);
	//Button size
	
	[SerializeField]
	[HideInInspector]
	private float _viewSize = 1f;
	//Image Scale
	
	[HideInInspector]
	[SerializeField]
	private string _currentLabel = String.Empty;
	//Displayed text label
	
	[SerializeField]
	[HideInInspector]
	private string[] _labels = new string[]{"DISABLED", "READY", "UPLOADING", "FAILED", "FINISHED"};

	[HideInInspector]
	[SerializeField]
	private string _uploadedFileName = "Default";
	
	public string lastUploadedFileExpirationDateText
	{
		get
		{
			return _lastUploadedFileExpirationDateText;
		}
		set
		{
			_lastUploadedFileExpirationDateText = value;
		}
	}
	[SerializeField]
	[HideInInspector]
	private string _folderNameToUpload = String.Empty;
	//Folder where the file should go. ex.: "sunflowers/"

	[HideInInspector]
	[SerializeField]
	private string _externalFileServerURI = String.Empty;
	[SerializeField]
	[HideInInspector]
	private string _externalFileServerJSON = String.Empty;
	[SerializeField]
	[HideInInspector]
	private string _externalFileServerHeaderJSON = String.Empty;
	
	//Files:::::::::::::::::::::::::
	[HideInInspector]
	[SerializeField]
	private UploadBehaviour _uploadBehaviour = UploadBehaviour.SINGLE_NO_OVERWRITE;
	
	[SerializeField]
	[HideInInspector]
	private bool _automaticStateSwitch = true;
	
	[SerializeField]
	[HideInInspector]
	private TransferProtocol _transferProtocol = TransferProtocol.DIRECT;
	
	[SerializeField]
	[HideInInspector]
	private string _uploadedFileExpirationDate = String.Empty;
	
	[HideInInspector]
	[SerializeField]
	private int _videoQuality = (int)VideoQuality.LOW;
	
	private string _successToken = String.Empty;
	private string _uploadProgressString = "0%";
	[HideInInspector]
	public string fileIdentifier = String.Empty;
	private string _lastUploadedFileExpirationDateText = String.Empty;
	//:::::::::::::::::::::::::::::::
	
	
	
    #region Overridden methods ::::::::::::::::::::::::::::::

    protected override void Awake()
    {
        // The label is synced from the serialized state before anything else reads it.
        base.Awake();
        currentLabel = labels[currentState];
        // Web player builds always use EXTERNAL transfer, whatever was serialized.
        if (Application.isWebPlayer)
        {
            UnifyDebugger.Log("Web Player: setting transfer protocol to EXTERNAL.");
            transferProtocol = TransferProtocol.EXTERNAL;
        }
        // A custom name is required when the system file name is not used, so an empty one is
        // replaced here rather than at upload time.
        if (!useSystemFileName && string.IsNullOrEmpty(_uploadedFileName))
        {
            UnifyDebugger.LogWarning("Using empty custom name. Setting file name to 'default_name'.");
            _uploadedFileName = "default_name";
        }
    }
	/// <summary>
	/// Requires an SolnonexButtonBase on the same GameObject; without it this throws a
	/// NullReferenceException.
	/// </summary>
	protected override void Start ()
	{
		base.Start();

		// Every TouchBegin on the sibling button runs OnActivate. GetComponent returns null when
		// that component is absent, and the subscription then throws.
		SolnonexButtonBase mainButton = gameObject.GetComponent<SolnonexButtonBase> ();
		mainButton.TouchBegin+=OnActivate;
	}

	/// <summary>
	/// With automaticStateSwitch off, this only raises the button-pressed event and leaves state
	/// changes to outside code.
	/// </summary>
	void OnActivate(object sender, EventArgs e)
	{
		UnifyDebugger.Log ("------------On press. State: " + (States)currentState);

		if (automaticStateSwitch)
		{
			switch ((States)currentState) 
			{
			case States.DISABLED:
				break;
			// A press after a failure only rearms to READY; the next press starts the upload.
			case States.FAILED:
				currentState = 1;
				break;
			case States.FINISHED:
				// For the SINGLE behaviours FINISHED is final, so further presses leave the state
				// unchanged.
				if(uploadBehaviour == UploadBehaviour.MULTIPLE_OVERWRITE || uploadBehaviour == UploadBehaviour.MULTIPLE_NO_OVERWRITE)
					currentState = 1;
				break;
			case States.READY:
				// StartUpload reports success only if a file identifier was set by the request;
				// entering UPLOADING also arms the start-upload event.
				if(StartUpload())
				{
					UnifyDebugger.Log ("-----------fileID received: " + fileIdentifier);
					currentState = 2;
				}
				else
				{
					// The state changes to FAILED before the fail events fire, so listeners
					// already see FAILED.
					currentState = 3;
                    RaiseEvent(uploadFailInvoker);

					onFailEvent.Invoke (0, TextManager.GetText("Fail to start download.") );
				}
				break;
			case States.UPLOADING:
				break;
			}
		}
			UnifyDebugger.Log ("------------After press. State: " + (States)currentState);

	
		// Raised on every press after any state change, including presses in DISABLED or UPLOADING
		// and presses with automaticStateSwitch off.
		RaiseEvent(uploadButtonPressedInvoker);
	}

	#endregion
	
	//-------STATUS CALLBACKS
	//Upload or delegate setup request.
	public bool StartUpload()
	{
        // Success is judged only by fileIdentifier being non-empty once RequestUpload returns.
        // This method does not clear the field first; the completion callbacks clear it.
        UploadManager.RequestUpload(this);
		if(string.IsNullOrEmpty(this.fileIdentifier))
		{
			return false;
		}
		return true;
	}
    public bool StartDelegateSetup()
    {
		// Outside the web player, DIRECT transfer refuses and returns false. Otherwise the
		// identifier is cleared, so only a value set by SetDelegate counts as success.
		if(!Application.isWebPlayer && transferProtocol == TransferProtocol.DIRECT)
        {
            UnifyDebugger.LogWarning("Can not execute command. Component is set to Direct transfer.");
        }
        else
        {
            fileIdentifier = string.Empty;
			UploadManager.SetDelegate (this);
            if (!string.IsNullOrEmpty(fileIdentifier))
            {
                UnifyDebugger.Log("Initiated delegate setup.");
                return true;
            }
        }
        UnifyDebugger.Log("Failed delegate setup.");
        return false;
    }
	/// <summary>
	/// Set when currentState enters UPLOADING and cleared by the first progress report that
	/// follows.
	/// </summary>
	private bool triggerUploadEvent = false;
    public void UploadProgressCallback(int totalBytesUploaded, int totalBytesRemaining, float progress)
	{
		// Reports that arrive outside UPLOADING are logged as errors and change nothing.
		if(currentState == (int)States.UPLOADING)
		{
			if(triggerUploadEvent)
			{
				triggerUploadEvent = false;
                RaiseEvent(startUploadInvoker);
			}
			UnifyDebugger.Log ("Upload Progress (" + fileIdentifier + ") :" + progress);
            // The feedback event is raised before uploadProgressString and uploadProgressFloat are
            // updated, so its handlers see the previous report; the UnityEvent receives the new
            // values as arguments.
            RaiseEvent(uploadProgressFeedbackInvoker);
			onProgressEvent.Invoke(totalBytesUploaded, totalBytesRemaining, progress);
			// "P1" multiplies by 100 and keeps one decimal, so 0.4567 becomes 45.7 followed by the
			// current culture's percent sign.
			uploadProgressString = progress.ToString("P1");
			uploadProgressFloat = progress;
		}
		else
			UnifyDebugger.LogError("Receveing upload progress feedback when there is no upload in progress. Please check the UploadComponent scripts.");
	}
	/// <summary>
	/// A non-negative return with a token is a success, a non-negative return without a token is
	/// failure -1, and a negative return is a failure, or a cancel when it is -3.
	/// </summary>
	public void UploadedFinishided(int successReturn, string token, string errorMessage, string filename)
    {
		// Cleared before any branch, so a later StartUpload or StartDelegateSetup starts from an
		// empty identifier.
		fileIdentifier = String.Empty;
        if (successReturn >= 0)
        {
            if (!string.IsNullOrEmpty(token))
            {
                // DIRECT outside the web player completes here; the stored token is what
                // successToken reports afterwards.
                if (!Application.isWebPlayer && transferProtocol == TransferProtocol.DIRECT)
                {
                    UnifyDebugger.Log("Upload Finished (" + fileIdentifier + ")");

                    _successToken = token; 
                    
                    RaiseEvent(uploadSuccessInvoker);
                    
                    onSuccessEvent.Invoke(token, filename);
                    if (automaticStateSwitch)
                    {
                        // FINISHED is set before the progress event, and the 100% values are
                        // written after it, so handlers of that event still read the last reported
                        // progress.
                        currentState = (int)States.FINISHED;
                        RaiseEvent(uploadProgressFeedbackInvoker);

                        uploadProgressString = "100%";
                        uploadProgressFloat = 1;
                    }
                }
                else
                {
                    // This is the external path, either EXTERNAL or any web player build.
                    // onSuccessEvent fires here regardless of automaticStateSwitch, but the
                    // invoker success event fires only with automaticStateSwitch on and no
                    // delegate callback configured.
                    UnifyDebugger.Log("External upload request performed.");
                    _successToken = token;
                    onSuccessEvent.Invoke (token, filename);
                    if (automaticStateSwitch)
                    {
                        if (!setDelegateCallback)
                        {
                            RaiseEvent(uploadSuccessInvoker);

                            currentState = (int)States.FINISHED;
                            RaiseEvent(uploadProgressFeedbackInvoker);
                            uploadProgressString = "100%";
                            uploadProgressFloat = 1;
                            
                            // The URL gets a trailing slash if it lacks one, so a base of x and
                            // token t give x/t, and the result is escaped before it goes into the
                            // script string.
                            if (Application.isWebPlayer)
                            {
                                UnifyDebugger.Log("Opening external upload URL.");
                                string url = MasterData.ExternalUploadURL;
                                if (!url.EndsWith("/"))
                                {
                                    url += "/";
                                }
                                Application.ExternalEval("window.open('" + EscapeForScript(url + _successToken) + "','_blank','width=800,height=600');");
                            }
                        }
                        else
                        {
                            // All three external server settings must be non-empty to start
                            // delegate setup. If one is empty, the upload ends FAILED and the
                            // invoker fail event fires, but onFailEvent is not called.
                            if (string.IsNullOrEmpty(externalFileServerURI)
                                || string.IsNullOrEmpty(externalFileServerHeaderJSON)
                                || string.IsNullOrEmpty(externalFileServerJSON))
                            {
                                UnifyDebugger.LogError("Delegate should be set but one of it's parameters is/are null. Delegate Setup canceled.");
                                currentState = (int)States.FAILED;
                                RaiseEvent(uploadFailInvoker);
                            }
                            else
                            {
                                UnifyDebugger.Log("Moving to delegate callback setup.");
                                // The state stays UPLOADING on success; DelegateSetupCallback sets
                                // the final state.
                                if (StartDelegateSetup())
                                {
                                    UnifyDebugger.Log("-----------delegateId received on delegate setup: " + fileIdentifier);
                                }
                                else
                                {
                                    currentState = (int)States.FAILED;
                                    RaiseEvent(uploadFailInvoker);

                                    onFailEvent.Invoke(0, TextManager.GetText("Fail to set delegate."));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A non-negative return with an empty token counts as a failure.
                UnifyDebugger.LogError("Upload seems completed but returned with no token.");
                RaiseEvent(uploadFailInvoker);

                // The fail events fire even with automaticStateSwitch off; only the move to FAILED
                // depends on it.
                onFailEvent.Invoke(-1, TextManager.GetText("Download succeeded but token is empty") );
                if (automaticStateSwitch)
                    currentState = (int)States.FAILED;
            }
        }
        else
        {
            // An empty message becomes the localized Unknown text before any listener sees it.
            if (string.IsNullOrEmpty(errorMessage))
                errorMessage = TextManager.GetText("Unknown");
			if(automaticStateSwitch)
			{
				// A return of -3 counts as a cancel: the state goes back to READY and no fail
				// events fire. With automaticStateSwitch off, the else branch below reports a
				// cancel as a failure like any other negative code.
				if(successReturn == -3)// -3 == Managed Error - Canceled
				{
					UnifyDebugger.Log("Upload canceled.");
					currentState = (int)States.READY;
				}
				else
				{
					UnifyDebugger.Log("Upload Failed (" + fileIdentifier + ")");

					RaiseEvent(uploadFailInvoker);
					onFailEvent.Invoke(successReturn, errorMessage );

					currentState = (int)States.FAILED;
				}
			}
			else
			{
				UnifyDebugger.Log("Upload Failed or canceled (" + fileIdentifier + "). Return: " + successReturn);
                RaiseEvent(uploadFailInvoker);
				onFailEvent.Invoke(successReturn, errorMessage );
			}
        }
    }
    /// <summary>
    /// Completes the flow started by StartDelegateSetup. Success is accepted only for EXTERNAL or
    /// the web player; a success under DIRECT is reported as failure -1 with no state change.
    /// </summary>
    public void DelegateSetupCallback(int successReturn, string errorMessage)
    {
        fileIdentifier = String.Empty;
		if (successReturn >= 0)
		{
            if (transferProtocol == TransferProtocol.EXTERNAL || Application.isWebPlayer)
            {
                UnifyDebugger.Log("Upload Finished (" + fileIdentifier + ")");
                RaiseEvent(uploadSuccessInvoker);
                onDelegateSetupSuccessEvent.Invoke();
                if (automaticStateSwitch)
                {
                    currentState = (int)States.FINISHED;
                    
                    RaiseEvent(uploadProgressFeedbackInvoker);
                    
                    uploadProgressString = "100%";
                    uploadProgressFloat = 1;

                    if (Application.isWebPlayer)
                    {
                        UnifyDebugger.Log("Opening external upload URL.");
                        string url = MasterData.ExternalUploadURL;
                        if (!url.EndsWith("/"))
                        {
                            url += "/";
                        }
                        // Uses the token stored by UploadedFinishided, since this callback carries
                        // none.
                        Application.ExternalEval("window.open('" + EscapeForScript(url + _successToken) + "','_blank','width=800,height=600');");
                    }
                }
            }
            else
            {
                UnifyDebugger.LogError("Direct transfer uploaded receveing a set delegate callback.");
                RaiseEvent(uploadFailInvoker);
                onFailEvent.Invoke(-1, TextManager.GetText("Strange behaviour") );
            }
		}
		else
		{
            if (string.IsNullOrEmpty(errorMessage))
			    errorMessage = TextManager.GetText("Unknown");
			// Unlike UploadedFinishided, no return code is treated as a cancel here; every
			// negative return is a failure.
			if(automaticStateSwitch)
			{
					UnifyDebugger.Log("External Upload Failed (" + fileIdentifier + ")");

                    RaiseEvent(uploadFailInvoker);

					onFailEvent.Invoke(successReturn, errorMessage );

					currentState = (int)States.FAILED;
			}
			else
			{
				UnifyDebugger.Log("External Upload Failed (" + fileIdentifier + "). Could not set the delegate Return: " + successReturn);
                RaiseEvent(uploadFailInvoker);
				onFailEvent.Invoke(successReturn, errorMessage );
			}
		}
    }

    /// <summary>
    /// Prepares text for the single-quoted JavaScript string passed to ExternalEval. Backslashes
    /// are doubled first so those added for quotes are not doubled again, then quotes are escaped
    /// and CR/LF are removed: a\b'c becomes a\\b\'c, and null gives an empty string.
    /// </summary>
    private static string EscapeForScript(string value)
    {
        if (value == null)
            return string.Empty;
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "");
    }


    /// <summary>
    /// Stores the pressed-look texture; the image shows it at once only when the component is
    /// enabled and pressed, otherwise the texture is just kept.
    /// </summary>
    public void SetOnTexture(Texture texture, UserData imageData)
    {
        onTexture = texture;
        if (enabled && pressed)
        {
            mainImage.Init(texture, imageData);
        }
    }
	
    /// <summary>
    /// Stores the released-look texture; the image shows it at once only when the component is
    /// enabled and not pressed.
    /// </summary>
    public void SetOffTexture(Texture texture, UserData imageData)
    {
        offTexture = texture;
        if (enabled && !pressed)
        {
            mainImage.Init(texture, imageData);
        }
    }

	/// <summary>
	/// state indexes stateTextures directly, so it must be 0..5. The new texture is shown only when
	/// state is the current state; otherwise it is just stored.
	/// </summary>
	public void SetStateTexture(int state, Texture texture, UserData imageData)
	{
		stateTextures [state] = texture;
		if (enabled && state == currentState) 
		{
			mainImage.Init (texture, imageData);
		}
	}
	
	
	//UPDATE	
	
	private void UpdateTexture()
	{
        // A null entry leaves the image's current texture in place rather than clearing it.
        if (stateTextures[currentState] != null)
        {
            mainImage.texture = stateTextures[currentState];
        }
	}
	
	public void UpdateLabelFont(Font font, int fontSize, Color fontColor)
	{
		// Each value is written only when it differs. A font change clears the custom material on
		// the label's ImageEfxBehaviour and gives the renderer a new material copied from the
		// font's, so the label object needs an ImageEfxBehaviour.
		if (font != labelMesh.font) {
			labelMesh.font = font;
            labelMesh.gameObject.GetComponent<ImageEfxBehaviour>().customMaterial = null;
            labelMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
        }
		if (fontSize != labelMesh.fontSize) {
			labelMesh.fontSize = fontSize;		
		}
		if (fontColor != labelMesh.color) {
			labelMesh.color = fontColor;		
		}
	}
	
	
	#region Overridden methods ::::::::::::::::::::::::::::::
	public override void Reset ()
	{
		// After the base reset, the texture and collider are re-derived from the current state and
		// show type.
		base.Reset ();
		UpdateTexture ();
		UpdateCollider ();
	}
	//  PUBLIC---------------------
	
	public override string name
    {
        // Returns the constant "Upload" whatever the GameObject is called.
        get
        {
            return "Upload";
        }
    }
	
	public override void OnInstantiate ()
	{
		// The label is resynced from the state and the image is reset; OnCluster does nothing in
		// this class.
		base.OnInstantiate ();
		currentLabel = labels[currentState];
		mainImage.Reset();
		OnCluster ();
	}
	
	public override Texture GetMainTexture ()
	{
		return mainImage.texture;
	}

	public override BoxCollider GetMainCollider()
	{
		return GetComponent<Collider> () as BoxCollider;
	}

	/// <summary>
	/// For TEXT, the label renderer's world bounds are divided by scale on x and y to give a local
	/// size, so bounds (200,50,0) at scale (2,2) give (100,25,0). Other show types use the image
	/// size times colliderScale, and the Vector2-to-Vector3 conversion sets z to 0. The object must
	/// carry a BoxCollider.
	/// </summary>
	public override void UpdateCollider()
	{
		(GetComponent<Collider> () as BoxCollider).size =
            (showType == ShowType.TEXT) ?
		                        Vector3.Scale (labelMesh.GetComponent<Renderer> ().bounds.size, new Vector3(1f/scale.x, 1f/scale.y, 1f)):
									(Vector3)Vector2.Scale (mainImage.currentSize, colliderScale);
	}
	
	/// <summary>
	/// The reverse of UpdateCollider: the local size is multiplied by scale, using the image size
	/// for IMAGE and TEXTANDIMAGE and the label bounds for TEXT.
	/// </summary>
	public override Vector2 GetMainSize ()
	{
		return Vector2.Scale ((showType != ShowType.TEXT) ? mainImage.currentSize : (Vector2)labelMesh.GetComponent<Renderer> ().bounds.size, scale);
	}
	
	public override void OnRevert ()
	{
		mainImage.Reset ();
	}
	
	public override void OnCluster ()
	{
	}
	protected override void HideColliders_Child ()
	{
		// The collider is active only while the object is touchable in the hierarchy and this
		// component is enabled.
		gameObject.GetComponent<Collider>().enabled = touchableInHierarchy && enabled;
	}
	
	protected override void HideMeshes ()
	{
		// The image renders for IMAGE and TEXTANDIMAGE and the label for TEXT and TEXTANDIMAGE,
		// each only while visible in the hierarchy.
		mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy && (showType == ShowType.IMAGE || showType == ShowType.TEXTANDIMAGE);
		labelMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && ( showType == ShowType.TEXT || showType == ShowType.TEXTANDIMAGE );
	}
		
	
	public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once on first access from a copy of the base list plus the four actions here.
            // Dictionary.Add throws if the base list already holds one of these names.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);
                _actionsList.Add(doTouchActionName, DoTouch);
                _actionsList.Add(switchEnabledActionName, SwitchEnabled);
                _actionsList.Add(enableButtonActionName, EnableButton);
                _actionsList.Add(disableButtonActionName, DisableButton);
            }
            return (_actionsList);
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // A cached copy of the base list; this getter adds nothing from this class to it.
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
            }
            return (_eventsList);
        }
    }
    #endregion
}
