/*
 * A Unity component that shows a background image and a button image and plays a video full screen
 * when activated. Start finds an optional "LoadingQuad" child and subscribes to the sibling
 * button's Activate event, which calls PlayVideo. PlayVideo builds the video location from the
 * storage mode through GetPathFromStorage. In Download mode it first checks through
 * CheckVideoAvailbility that the file exists, and it shows the loading object and stops if the
 * file is missing. On a native build it raises the started events, saves the autorotation flags,
 * allows every orientation, plays the movie and raises the finished events; OnApplicationPause
 * restores the saved flags when the app resumes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;

public class VideoComponent : BaseComponent 
{
	//
	// Constant Superdocuments
	//

	//
	//	Properties
	//
	const string videoPathPropertyName = "Video Path";
	const string videoPathPropertyDesc = "Description for the <b>Video Path</b> property.";

	const string BgImagePropertyName = "Background Image";
	const string BgImagePropertyDesc = "Description for the <b>Background Image</b> property.";

	const string ButtonImagePropertyName = "Button Image";
	const string ButtonImagePropertyDesc = "Description for the <b>Button Image</b> property.";

	//
	//	Actions
	//
	const string playVideoActionName = "Play Video";
	/// <summary>
	/// Besides naming the action for the attribute, this string is the key under which actionsList
	/// maps to PlayVideo.
	/// </summary>
	const string playVideoActionDesc = "Description for the <b>Play Video</b> action.";


	//
	//	Events
	//
	const string videoStartedEventName = "Video Started";
	/// <summary>
	/// Through evVideoStarted and evVideoFinished, these names are both the eventsList keys and the
	/// generic event names passed to RaiseEvent.
	/// </summary>
	const string videoStartedEventDesc = "Description for the <b>Video Started</b> event.";

	const string videoFinishedEventName = "Video Finished";
	const string videoFinishedEventDesc = "Description for the <b>Video Finished</b> event.";

	////////////////////////////
	//
	// Public Variables
	//
	////////////////////////////
	public Image3D bgImage;
	/// <summary>
	/// Both images must be assigned, since OnInstantiate and HideMeshes use them directly, and
	/// bgImage alone sets the main size, texture and collider.
	/// </summary>
	public Image3D buttonImage;
	
	public Texture bgDefaultTexture;
	public Texture buttonDefaultTexture;
    /////////////////////////////	
    //
    //	Private Variables
    //
    /////////////////////////////	
    GameObject loadingObj = null;

	Material bgMaterial = null;
	Material buttonMaterial = null;

	// Serialized data
	[HideInInspector][SerializeField]
	string _videoFile = null;
	
	[SerializeField][HideInInspector]
	Texture _bgImage;
	
	[HideInInspector][SerializeField]
	Texture _buttonTexture;
	
	/// <summary>
	/// Only Download mode reads this, and CheckVideoAvailbility refreshes it at the start of every
	/// PlayVideo call.
	/// </summary>
	bool videoAvailable = false;

	/// <summary>
	/// Backing delegates for the two public events; the add and remove accessors combine handlers
	/// here so PlayVideo can pass them to RaiseEvent.
	/// </summary>
	EventHandler<EventArgs> videoStartedInvoker;
	EventHandler<EventArgs> videoFinishedInvoker;

	/// <summary>
	/// Set just before the movie starts and cleared by OnApplicationPause once orientation settings
	/// are restored, so the restore runs once per playback.
	/// </summary>
	bool playerActive = false;
	/// <summary>
	/// Captured in PlayVideo right before autorotation is forced on, and written back on resume.
	/// </summary>
	bool prevAutorotateToPortrait = false;
	bool prevAutorotateToPortraitUpsideDown = false;
	bool prevAutorotateToLandscapeLeft = false;
	bool prevAutorotateToLandscapeRight = false;
	ScreenOrientation prevScreenOrientation = ScreenOrientation.AutoRotation;

	/// <summary>
	/// Selects which of the three path layouts GetPathFromStorage builds; it defaults to BuiltIn.
	/// </summary>
	[HideInInspector][SerializeField]
	VideoInlineComponent.StorageMode _storageMode = VideoInlineComponent.StorageMode.BuiltIn;
	
	[SerializeField][HideInInspector]
	VideoInlineComponent.DownloadTime _downloadTime = VideoInlineComponent.DownloadTime.InheritFromPackage;

	
	////////////////////////

	/////////////////////////////	
    //
    //	Superdocumeted Events
    //
    /////////////////////////////
	public static readonly string evVideoStarted = videoStartedEventName;
	public static readonly string evVideoFinished = videoFinishedEventName;

	/// <summary>
	/// { "name": "Video Started", "desc": "Description for the <b>Video Started</b> event." }
	/// </summary>
	[SuperTriggerEvent(name=videoStartedEventName, description= videoStartedEventDesc)]
	public event EventHandler<System.EventArgs> videoStartedEvent
	{
		add
		{
			videoStartedInvoker += value;
		}
		remove
		{
			videoStartedInvoker -= value;
		}
	}

	/// <summary>
	/// { "name": "Video Finished", "desc": "Description for the <b>Video Finished</b> event." }
	/// </summary>
	[SuperTriggerEvent(name=videoFinishedEventName, description= videoFinishedEventDesc)]
	public event EventHandler<System.EventArgs> videoFinishedEvent
	{
		add
		{
			videoFinishedInvoker += value;
		}
		remove
		{
			videoFinishedInvoker -= value;
		}
	}

	/////////////////////////////	
    //
    //	Superdocumeted Properties
    //
    /////////////////////////////

	/// <summary>
	/// { "name": "Video Path", "desc": "Description for the <b>Video Path</b> property." }
	/// </summary>
	[SuperTriggerProperty(name=videoPathPropertyName, description=videoPathPropertyDesc)]
	public string videoPath
	{
		get
		{
			return _videoFile;
		}
		set
		{
			// Stored without checks; an empty or null path makes native playback return before any
			// event is raised.
			_videoFile = value;
		}
	}

	/// <summary>
	/// { "name": "Background Image", "desc": "Description for the <b>Background Image</b> property." }
	/// </summary>
	[SuperTriggerProperty(name=BgImagePropertyName, description=BgImagePropertyDesc)]
	public Image3D BgImage
	{
		get
		{
			return this.bgImage;
		}
		set
		{
		}
	}

	/// <summary>
	/// { "name": "Button Image", "desc": "Description for the <b>Button Image</b> property." }
	/// </summary>
	[SuperTriggerProperty(name=ButtonImagePropertyName, description=ButtonImagePropertyDesc)]
	public Image3D ButtonImage
    {
		get
		{
			return this.buttonImage;
		}
		set
		{
		}
	}

	public VideoInlineComponent.StorageMode storageMode {
		get {
			return _storageMode;
		}
		set {
			_storageMode = value;
		}
	}

	public VideoInlineComponent.DownloadTime downloadTime {
		get {
			return _downloadTime;
		}
		set {
			_downloadTime = value;
		}
	}

	/////////////////////////////	
    //
    //	Superdocumeted Actions
    //
    /////////////////////////////

	/// <summary>
	/// { "name": "Play Video", "desc": "Description for the <b>Play Video</b> action.", "params": [
	/// ] }
	/// </summary>
	[SuperTriggerAction(name=playVideoActionName, description=playVideoActionDesc)]
	public void PlayVideo()
	{
		// Availability is rechecked on every call, so a file that has appeared since the last tap
		// is picked up.
		CheckVideoAvailbility();
		UnifyDebugger.Log("PlayVideo with path: " + this.GetPathFromStorage());

		//
		// Download Video, and prevent video playing if it is not downloaded yet
		//
		if (storageMode == VideoInlineComponent.StorageMode.Download)
		{
			UnifyDebugger.Log("Trying to play a 'Download' video");
			// When the file is missing, the loading object is shown and the method returns without
			// playing or raising any event.
			if (!videoAvailable)
			{
				UnifyDebugger.Log("Video file is not available, will download");
				loadingObj.SetActive(true);
				string urlPrefix = AppController.CurrentChapter.uri.First();
				string pathToDownload = this.GetPathFromStorage();
				// The chapter's first uri and the bare file name are joined with a colon, so a
				// prefix "ch1" and a path ending in "intro.mp4" give "ch1:intro.mp4".
				string relativePath = urlPrefix + ":" + Path.GetFileName(this.GetPathFromStorage());
				DownloadItem item = new DownloadItem(DownloadItem.ItemType.Video, relativePath);
				item.videoHash = string.Empty;
				return;
			}
			else
            {
				UnifyDebugger.Log("Video file is available, continuing");
				loadingObj.SetActive(false);
			}
		}

		//
		// Play video
		//
		if (Application.isEditor)
		{
			// In the editor the method returns here, so no access or video events fire there.
			UnifyDebugger.Log("Cannot play fullscreen movie in Editor");
			return;
		}
		
		if (Application.isWebPlayer)
		{
            //	When running on web player
			String pathToOpen = Application.dataPath 
                + "/StreamingAssets/video/" 
                + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(this.videoPath)) 
                + Path.GetExtension(this.videoPath);
			// The web player opens the file from StreamingAssets/video in a new fixed-size browser
			// window; this branch raises no events and does not touch orientation.
			Application.ExternalEval("window.open('" + pathToOpen + "','_blank','width=483,height=362');");
		}
		else
		{
			//	Or when playing as native app
			
			//	if no path is defined
			if (string.IsNullOrEmpty(this.videoPath))
			{
			    return;
			}

            // INCOMPLETE is reported before playback and COMPLETED after it, and each report is
            // followed by the generic event and then the specific one.
            TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
			//	Generic event
			this.RaiseEvent(evVideoStarted);
			//	Specific event
			this.RaiseEvent(this.videoStartedInvoker);

        	String path = this.GetPathFromStorage();
			playerActive = true;
			// The current settings are saved before they are overwritten below, so the resume
			// handler can put them back.
			prevScreenOrientation = Screen.orientation;
			prevAutorotateToPortrait = Screen.autorotateToPortrait;
			prevAutorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
			prevAutorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
			prevAutorotateToLandscapeRight = Screen.autorotateToLandscapeRight;

			// Every orientation is allowed so the video can be turned freely while it plays.
			Screen.orientation = ScreenOrientation.AutoRotation;
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;

			// COMPLETED and the finished events are raised as soon as this call returns.
			IDEFileUtil.PlayFullScreenMovie(path);
			//	Completed
			TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
			//	Generic event
			this.RaiseEvent(evVideoFinished);
			//	Specific event
			this.RaiseEvent(this.videoFinishedInvoker);
		}
	}

	/////////////////////////////	
    //
    //	Regular Behaviours
    //
    /////////////////////////////
	protected override void Awake()
	{
        base.Awake();
	}

	protected override void Start() {
        base.Start();

        // The loading object is optional; loadingObj stays null when no child of this name exists.
        Transform loading = this.transform.FindChild("LoadingQuad");
		if (loading != null)
		{
			loadingObj = loading.gameObject;
		}
		
		// Requires an SolnonexButtonBase on the same object; tapping it fires Activate, which plays the
		// video.
		SolnonexButtonBase btn = base.GetComponent<SolnonexButtonBase>();
		btn.Activate += OnActivate;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// The restore runs only on resume, and only after PlayVideo has set playerActive.
		if (!pauseStatus && playerActive)
		{
			switch (MasterData.ScreenOrientation) {
				case MasterData.PageOrientation.Portrait:
					Screen.orientation = ScreenOrientation.Portrait;
					break;
					
				case MasterData.PageOrientation.Landscape:
					Screen.orientation = ScreenOrientation.LandscapeLeft;
					break;
					
				default:
					break;
			}

			// After the page orientation is applied, autorotation is switched back on with the
			// saved flags. For example, if only the two landscape flags were true before playback,
			// the device can again rotate only between those.
			Screen.orientation = ScreenOrientation.AutoRotation;
			Screen.autorotateToPortrait = prevAutorotateToPortrait;
			Screen.autorotateToPortraitUpsideDown = prevAutorotateToPortraitUpsideDown;
			Screen.autorotateToLandscapeLeft = prevAutorotateToLandscapeLeft;
			Screen.autorotateToLandscapeRight = prevAutorotateToLandscapeRight;
			// Cleared so later pause and resume cycles do not restore again.
			playerActive = false;
		}

	}

    private string GetPathFromStorage()
    {
        string path = string.Empty;
        
        // Each mode turns videoPath's file name into a different location. For "Intro Clip.mp4" in
        // BuiltIn mode the result is "video/" plus FormatString("Intro Clip") plus ".mp4"; any
        // other mode value leaves the path empty.
        switch (storageMode)
        {
            case VideoInlineComponent.StorageMode.BuiltIn:
                path = "video/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(this.videoPath)) + Path.GetExtension(this.videoPath);
                break;
            case VideoInlineComponent.StorageMode.Download:
                path = "file:///" + Application.persistentDataPath 
					+ "/" + MasterData.m_sCurrentBook.Folder 
					+ "/" + AppController.CurrentPackage.data.prefix 
					+ "/videos/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(this.videoPath)) + Path.GetExtension(this.videoPath);
                break;
            case VideoInlineComponent.StorageMode.OnDemand:
				// OnDemand builds a remote URL, with no separator inserted between m_sRemoteUrl
				// and the book folder, followed by the package, subject and front prefixes and
				// "videos".
				path = MasterData.m_sRemoteUrl
					+ MasterData.m_sCurrentBook.Folder + "/"
					+ AppController.CurrentPackage.data.prefix + "/"
					+ AppController.CurrentSubject.Prefix + "/"
					+ AppController.CurrentFront + "/"
					+ "videos/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(this.videoPath)) + Path.GetExtension(this.videoPath);
                break;
        }

        return path;
    }

    private void CheckVideoAvailbility()
    {
        // Other modes leave videoAvailable unchanged, which is harmless because only Download mode
        // reads it.
        if (storageMode == VideoInlineComponent.StorageMode.Download)
        {
            UnifyDebugger.Log("Start() on a 'Download' video");
            string path = this.GetPathFromStorage();
            if (IDEFileUtil.FileExists(path))
            {
                UnifyDebugger.Log("Video file exists");
                videoAvailable = true;
            }
            else
            {
                UnifyDebugger.Log("Video does not exist");
                videoAvailable = false;
            }
        }
    }

	private void OnActivate(object sender, EventArgs e)
	{
		// Adapts the button's Activate event signature to PlayVideo.
		PlayVideo();
	}
	
	/////////////////////////////	
	//
	//	Generic Methods To OverWrite
	//
	/////////////////////////////
	public override void Reset()
	{
        base.Reset();
	}

	/// <summary>
	/// This fixed name is returned whatever the GameObject is called.
	/// </summary>
	public override string name { get {
			return "Video";
	} }

	public override void OnInstantiate()
	{
        base.OnInstantiate();

		// Both images are reset whenever the component is instantiated.
		bgImage.Reset();
		buttonImage.Reset();
	}

	public override Texture GetMainTexture()
	{
		return bgImage.texture;
	}

	public override BoxCollider GetMainCollider ()
	{
		return this.transform.GetComponent<Collider>() as BoxCollider;
	}

	public override void UpdateCollider ()
	{
		// The collider size is the main size scaled by colliderScale; a 2 by 1 main size with
		// colliderScale (1.2, 1.2) gives 2.4 by 1.2, with z set to zero by the Vector2 conversion.
		this.GetMainCollider().size = Vector2.Scale(GetMainSize(), this.colliderScale);
	}

	public override Vector2 GetMainSize()
	{
		// The size comes only from the background image, scaled component by component; the button
		// image does not affect it.
		return Vector2.Scale(bgImage.currentSize, this.scale);
	}

	public override void OnRevert() { }

	/////////////////////////////	
	//
	//	Inspector operations
	//
	/////////////////////////////

    public override void OnCluster ()
	{ }
	

	/////////////////////////////	
	// Activation/Deactivation
	/////////////////////////////


	protected override void HideColliders_Child ()
	{
		// Touch follows touchableInHierarchy, so a hidden parent also disables this collider.
		this.GetComponent<Collider>().enabled = this.touchableInHierarchy;
	}
	
	protected override void HideMeshes ()
	{
		// Both image renderers follow visibleInHierarchy; the loading object is not affected here.
		this.bgImage.GetComponent<Renderer>().enabled = this.visibleInHierarchy;
		this.buttonImage.GetComponent<Renderer>().enabled = this.visibleInHierarchy;
	}

	public override Dictionary<string, Action> actionsList
	{
		get
		{
			// The dictionary is built once: the base entries are copied and the play action is
			// added. Dictionary.Add throws if the base already holds the same key.
			if (this._actionsList == null)
			{
				this._actionsList = new Dictionary<string, Action>(base.actionsList);
				this._actionsList.Add (playVideoActionName, this.PlayVideo);
			}
			return this._actionsList;
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			if (this._eventsList == null)
			{
				this._eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				// These entries are null placeholders that only register the names; the events are
				// raised through the invoker delegates.
				this._eventsList.Add (evVideoStarted, null);
				this._eventsList.Add (evVideoFinished, null);
			}
			return this._eventsList;
		}
	}
}
