using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

public enum CameraServiceStatus{ DISABLED, INITIALIZING, FAILED, PAUSED, STOPPED, RUNNING }

public class DeviceCameraService : MonoBehaviour {

	public CameraServiceToggleAnimation cameraServiceToggleAnimation;

	/// <summary>
	/// Status, texture, devices, events and subscriptions are static, so every view shares one
	/// camera and one state.
	/// </summary>
	static private CameraServiceStatus _status = CameraServiceStatus.DISABLED;
	static private CameraServiceStatus lastStatus = CameraServiceStatus.DISABLED;

	public static WebCamTexture camTexture;
	
	// Device cameras
    static private WebCamDevice[] camDevice;

	// Event handlers
	static private EventHandler<EventArgs> OnStopEventEventHandler;
	static public event EventHandler<EventArgs> OnStopEvent {
		add {
			OnStopEventEventHandler += value;
		}
		remove {
			OnStopEventEventHandler -= value;
		}
	}
	static private EventHandler<EventArgs> OnRunEventEventHandler;
	static public event EventHandler<EventArgs> OnRunEvent {
		add {
			OnRunEventEventHandler += value;
		}
		remove {
			OnRunEventEventHandler -= value;
		}
	}

	static private List<GameObject> subscriptions = new List<GameObject>();
	/// <summary>
	/// Events fire only when the value differs from the last one stored. Stop and pause both raise
	/// OnStopEvent. RUNNING raises OnRunEvent only if the texture is really playing.
	/// </summary>
	static public CameraServiceStatus status {
		set {
			_status = value;
			if(lastStatus != _status) {
				if(_status == CameraServiceStatus.STOPPED || _status == CameraServiceStatus.PAUSED) {
					if (OnStopEventEventHandler != null) {
						OnStopEventEventHandler(null, EventArgs.Empty);
					}
				}
				else if(_status == CameraServiceStatus.RUNNING) {
					if (camTexture.isPlaying) {
						if (OnRunEventEventHandler != null) {
							OnRunEventEventHandler(null, EventArgs.Empty);
						}	
					}
					else { // The device camera was possibly in use when it was initiated by the application 
						// lastStatus takes STOPPED here, so this fallback raises no stop event and
						// a later Play retries through the timer.
						_status = CameraServiceStatus.STOPPED;
					}
				}
				
				lastStatus = _status;
				UnifyDebugger.Log("Camera Service Status Changed: " + _status);
			}
		}
		get {
			return _status;
		}
	}

	static private TimerFunctions timer = null;
	/// <summary>
	/// DISABLED looks up devices and creates the texture; PAUSED and STOPPED restart through the
	/// delayed timer. The other states only log, so repeated calls while starting or running do
	/// nothing.
	/// </summary>
	static public void Initialize(){
        switch(status) {
			case CameraServiceStatus.DISABLED:
	            // Try to get the available camera devices
	            camDevice = WebCamTexture.devices;
	            // An empty device list sets FAILED for good. Only a status change back to
	            // DISABLED, as in OnDestroy, lets the lookup run again.
	            if (camDevice.Length <= 0){
					UnifyDebugger.Message("No camera devices found.");
					status = CameraServiceStatus.FAILED;
	                return;
	            }

				status = CameraServiceStatus.INITIALIZING;
				// The web player must be granted webcam and microphone access before a texture is
				// created. A throwaway object hosts the coroutine and is destroyed afterwards.
				if(Application.isWebPlayer) {
					TimerFunctions requester = new GameObject("AuthorizationRequester").AddComponent<TimerFunctions>();
					requester.StartCoroutine(RequestUserAuthorization(requester.gameObject));
				}
				else {
					camTexture = new WebCamTexture();
					DeployTimer();
				}
				
				break;
			case CameraServiceStatus.INITIALIZING:
				UnifyDebugger.Log("Camera is initializing.");
				break;
			case CameraServiceStatus.FAILED:
				UnifyDebugger.LogError("Failed to initialize camera.");
				break;
			case CameraServiceStatus.PAUSED:
				DeployTimer();
				break;
			case CameraServiceStatus.STOPPED:
				DeployTimer();
				break;
			case CameraServiceStatus.RUNNING:
				UnifyDebugger.Log("Camera was already running.");
				break;
		}
    }

	// Changes the device camera by its index in the camDevice vector.
	static public void ChangeCamera(int cameraIndex){
        // An index outside the device list is ignored, and the camera keeps running.
        if (cameraIndex >= 0 && cameraIndex < camDevice.Length){
            camTexture.Stop();
            camTexture.deviceName = camDevice[cameraIndex].name;
            camTexture.Play();
        }
    }

	static public void ChangeCamera(string deviceName) {
		// A name that matches no known device is ignored.
		if (camDevice.Where(x => x.name == deviceName).ToArray().Length > 0) {
			camTexture.Stop();
			camTexture.deviceName = deviceName;
			camTexture.Play();
		}
	}

	public string[] GetCameraDeviceNames() {
		IEnumerable<string> deviceNames = from device in camDevice select device.name;
		return deviceNames.ToArray();
	}

	// Stops camera feed in the scene
	static public void Stop() {
		// Only a running camera is stopped. A start still waiting on the timer is not cancelled
		// here and will still play.
		if(status != CameraServiceStatus.RUNNING) {
			UnifyDebugger.Log("Camera was not running to be stopped.");
			return;
		}
		
		camTexture.Stop();
		status = CameraServiceStatus.STOPPED;
	}

	static public void Pause() {
		if(status != CameraServiceStatus.RUNNING) {
			UnifyDebugger.Log("Camera was not running to be paused.");
			return;
		}
		
		camTexture.Pause();
		status = CameraServiceStatus.PAUSED;
	}

	// Resumes camera feed.
	static public void Play() {
		Initialize();
    }

	/// <summary>
	/// Only one timer exists at a time. Calls made during the 1.5 second wait join the pending
	/// start, and clearing timer in the handler allows the next one.
	/// </summary>
	static public void DeployTimer() {
		if(timer == null) {
			timer = new GameObject("Timer").AddComponent<TimerFunctions>();
			timer.TimerEvent += (sender, e) => {
				camTexture.Play();
				status = CameraServiceStatus.RUNNING;
				timer = null;
			};
			timer.SetTimer(1.5f); // Wait 1.5 seconds, so the camera can be stopped before the new camera is played
		}
	}
	
	static private IEnumerator RequestUserAuthorization(GameObject objectToDestroy = null)
	{
		yield return Application.RequestUserAuthorization(UserAuthorization.WebCam | UserAuthorization.Microphone);
		if (Application.HasUserAuthorization(UserAuthorization.WebCam | UserAuthorization.Microphone))
		{
			UnifyDebugger.Log("Authorization Accepted");
			camTexture = new WebCamTexture();
			DeployTimer();
		}
		else
		{
			UnifyDebugger.Log("Authorization Declined");
			status = CameraServiceStatus.FAILED;
		}
		
		if(objectToDestroy != null) {
			Destroy(objectToDestroy);
		}
	}
	
	void Subscribe() {
		if(cameraServiceToggleAnimation != null) {	// When subscribe to the camera, release the forced animation to go through the full process (start -> loop)
			cameraServiceToggleAnimation.ReleaseForcedBehavior();
		}
		
		// Each game object counts once, so repeated Subscribe calls neither duplicate it nor
		// restart the camera.
		if(!subscriptions.Contains(this.gameObject)) {
			subscriptions.Add(this.gameObject);
			Play();
		}
	}
	
	void Unsubscribe() {
		if(cameraServiceToggleAnimation != null) { // When removing a camera subscription, inform the toggle camera the loading image must be shown until the service is removed
			cameraServiceToggleAnimation.ForceLoadingImageToShow();
		}
		
		if(subscriptions.Contains(this.gameObject)) {
			subscriptions.Remove(this.gameObject);
			// The camera stops only when the last subscriber leaves.
			if(subscriptions.Count <= 0) {
				Stop();
			}
		}
	}

    void OnEnable() {
		Subscribe();
		SetCameraImage();
    }
    /// <summary>
    /// Shows a grey placeholder and clears the setup flag, so the next enable attaches the texture
    /// and sizes the image again.
    /// </summary>
    void OnDisable() {
		Unsubscribe();
		OnRunEvent -= OnRunCamera;
		targetRawImageObject.texture = null;
		targetRawImageObject.color = new Color(0.74f, 0.74f, 0.74f);
		firstTimeSetup = false;
    }
	void Start(){
		if(setUpOnStart) {
			Subscribe();
			SetCameraImage();
		}
	}
	
	bool screenOrientationIsSet = false;
	bool adjustImageTriggerSet = false;
	float adjustImageTimeCounter = 0.0f;
	private float adjustImageTimePeriod = 0.6f;

	/// <summary>
	/// On a rotation the view unsubscribes, waits 0.6 seconds, then resubscribes until the camera
	/// runs again.
	/// </summary>
	void Update() {
		if(adjustImageTriggerSet) {
			adjustImageTimeCounter += Time.deltaTime;
			if(adjustImageTimeCounter > adjustImageTimePeriod) {
				Subscribe();
				
				if(status == CameraServiceStatus.RUNNING) {
					AdjustTargetRawImage();
					adjustImageTriggerSet = false;
				}

				// Retries every 0.3 seconds. The counter restarts at 0.3 and must pass 0.6 again
				// before the next attempt.
				adjustImageTimeCounter = adjustImageTimePeriod - 0.3f;
			}
		}
		else if(screenOrientationIsSet && lastScreenOrientation != Screen.orientation) {	
			firstOrientationChanged = true;	// When the device is rotated for the first timer, a different method to adjust the "rawImage" must be used
			lastScreenOrientation = Screen.orientation;
			adjustImageTriggerSet = true;
			adjustImageTimeCounter = 0.0f;
			Unsubscribe();	// Unsubscribe while the device is rotating to not mess up the image while it's transitioning
		}
	}

	private RectTransform sceneCameraImage;
	
	public UnityEngine.Camera	targetSceneCamera;
	public bool					fixSceneCameraAspect;
	public RectTransform		rawImagePrefab;
	[HideInInspector]
	public RectTransform		targetMirrorPanel;
	public bool					alwaysFixMirrorPanel;
	public RawImage				targetRawImageObject;
	public bool					captureSceneCameraImage;
	public bool					allowOverflow;
	public bool					setUpOnStart;
	private bool firstTimeSetup = false;
	private float initialCameraFOV = 55f;

	public void SetCameraImage() {
		// Any of these flags needs both the scene camera and the mirror panel. Without them the
		// method returns before subscribing to the run event.
		if(fixSceneCameraAspect || captureSceneCameraImage || alwaysFixMirrorPanel) {
			if(targetSceneCamera == null || targetMirrorPanel == null){
				UnifyDebugger.Log("Target scene camera not set.");
				return;
			}
			initialCameraFOV = targetSceneCamera.fieldOfView;
		}

		if(status == CameraServiceStatus.FAILED){
			UnifyDebugger.Log("Camera service is not available.");
		}
		else if(status != CameraServiceStatus.RUNNING) {
			// Setup waits for the camera to run. The handler is attached once, removes itself after
			// the first call and is removed on disable.
			OnRunEvent -= OnRunCamera;
			OnRunEvent += OnRunCamera;
		}
		else {
			FirstTimeSetup();
		}
        
        // Only from here on does Update react to rotations. Earlier orientation changes are not
        // seen.
        lastScreenOrientation = Screen.orientation;
		screenOrientationIsSet = true;
	}

	private void OnRunCamera(object sender, EventArgs e) {
		FirstTimeSetup();
		OnRunEvent -= OnRunCamera;
	}

	void FirstTimeSetup() {
		// Runs once per enable. OnDisable clears the flag.
		if(!firstTimeSetup) {
			firstTimeSetup = true;
			AdjustTargetRawImage();
			if(captureSceneCameraImage) {
				if(sceneCameraImage != null) {
					Destroy(sceneCameraImage.GetComponent<RawImage>().texture);
					Destroy(sceneCameraImage.gameObject);
				}
				sceneCameraImage = Instantiate(rawImagePrefab);
				sceneCameraImage.position = targetMirrorPanel.position;	// Enables nesting inside the same layout to increase rendering performance, as well as avoiding UI issues when using Vuforia
				sceneCameraImage.SetParent(targetMirrorPanel.transform, false);

				AdjustSceneCameraRawImage();
			}
			
			targetRawImageObject.texture = camTexture;
			targetRawImageObject.color = Color.white;
		}
	}
	
	void OnDestroy() {
		Unsubscribe();
		// When the last view leaves, returns the shared status to DISABLED, so the next Initialize looks up
		// devices again and creates a new texture.
		if(subscriptions.Count <= 0) {
			if(camTexture != null) {
				camTexture.Stop();
			}
			status = CameraServiceStatus.DISABLED;
		}
	}

	// Rotates and scales camera image to match device camera orientation and display properly. 
	// Since the camera image could be rotated in the orientation detected, the original orientation must be compensated.
	private bool firstOrientationChanged = false;
	private ScreenOrientation lastScreenOrientation;
	/// <summary>
	/// When the camera is not running, only the mirror panel and the scene camera aspect are
	/// adjusted.
	/// </summary>
	public void AdjustTargetRawImage() {
		if(status == CameraServiceStatus.RUNNING) {
			// For example, 1280x720 gives a ratio of about 1.78.
			float videoRatio = (float)camTexture.width / (float)camTexture.height;

			// Setting target rawImage size
			RectTransform targetRawImageRectTransform = targetRawImageObject.rectTransform;
			float camVideoRotationAngle = camTexture.videoRotationAngle;
			float camVideoRotationAngleReminder = camVideoRotationAngle - targetRawImageRectTransform.localRotation.eulerAngles.z;	// Used if rawImage isn't rotated before this call and localRotationAngle still not changed with respect to videoRotationAngle
			Vector2 targetRawImageSize = new Vector2(targetRawImageRectTransform.rect.width, targetRawImageRectTransform.rect.height);

			if(firstOrientationChanged) { // Rotate and scale rawImage according to screen orientation, cleaning previous rotation and stretching
				Vector3 gravityVector = -Input.acceleration.normalized;
				gravityVector.z = gravityVector.z * -1;

				Vector3 compareToVector = new Vector3(0, -1, 0);
				// An angle under 30 degrees between gravity and the screen's down axis means the
				// device is held upright.
				float gravityAngle = Mathf.Abs(Vector3.Angle(gravityVector, compareToVector));

				if(gravityAngle < 30) { // Forcing "portrait" adjust when the device is always on portrait orientation. This must be done because the camera video is rotated to a proper orientation.
					camVideoRotationAngleReminder = 0;
				}
				else {
					// After the first rotation the angle comes from the screen orientation, not
					// from the texture.
					switch(Screen.orientation) {
					case ScreenOrientation.Portrait:
						if (camVideoRotationAngle != 270) camVideoRotationAngle = 270;
						break;
					case ScreenOrientation.PortraitUpsideDown:
						if (camVideoRotationAngle != 90) camVideoRotationAngle = 90;
						break;
					case ScreenOrientation.LandscapeRight:
						if (camVideoRotationAngle != 180) camVideoRotationAngle = 180;
						break;
					case ScreenOrientation.LandscapeLeft:
						if (camVideoRotationAngle != 0) camVideoRotationAngle = 0;
						break;
					}
					camVideoRotationAngleReminder = camVideoRotationAngle - targetRawImageRectTransform.localRotation.eulerAngles.z;	// Used if rawImage isn't rotated before this call and localRotationAngle still not changed with respect to videoRotationAngle
				}
				
				if (camVideoRotationAngleReminder != 0) {
					// Rotate image to show correct orientation 
					targetRawImageRectTransform.localRotation = Quaternion.Euler(0, 0, camVideoRotationAngle);
					targetRawImageRectTransform.localScale = new Vector3(1f, camTexture.videoVerticallyMirrored ? -1f : 1f, 1f);

					camVideoRotationAngleReminder *= Mathf.Deg2Rad;
					// Size of the rotated rectangle. At 90 degrees sin is 1 and cos is 0, so a
					// 400x300 image becomes 300 wide and 400 high. The two sides swap.
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(targetRawImageSize.x * Mathf.Sin(camVideoRotationAngleReminder)	+ targetRawImageSize.y * Mathf.Cos(camVideoRotationAngleReminder)));
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(targetRawImageSize.x * Mathf.Cos(camVideoRotationAngleReminder) - targetRawImageSize.y * Mathf.Sin(camVideoRotationAngleReminder)));
				}
			}
			else { // Rotate and scale rawImage according to screen orientation changes
				if (camVideoRotationAngleReminder != 0) {
					// Rotate image to show correct orientation 
					targetRawImageRectTransform.localRotation = Quaternion.Euler(0, 0, -camVideoRotationAngle);
					// On iPhone the image is always flipped vertically, whatever the texture
					// reports.
					if(Application.platform != RuntimePlatform.IPhonePlayer)
						targetRawImageRectTransform.localScale = new Vector3(1f, camTexture.videoVerticallyMirrored ? -1f : 1f, 1f);
					else
						targetRawImageRectTransform.localScale = new Vector3(1f, -1f, 1f);

					camVideoRotationAngleReminder *= Mathf.Deg2Rad;
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(targetRawImageSize.x * Mathf.Sin(camVideoRotationAngleReminder)	+ targetRawImageSize.y * Mathf.Cos(camVideoRotationAngleReminder)));
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(targetRawImageSize.x * Mathf.Cos(camVideoRotationAngleReminder) - targetRawImageSize.y * Mathf.Sin(camVideoRotationAngleReminder)));
				}
			}

			targetRawImageSize.Set(targetRawImageRectTransform.rect.width, targetRawImageRectTransform.rect.height); // Updating target rawImage size
			float targetAspect = targetRawImageSize.x / targetRawImageSize.y;
			
			// Without overflow the video fits inside the target; with overflow it fills the target
			// and spills past one side. For example, with video 1.78 and target 1.0, fitting gives
			// width x and height x/1.78, and filling gives height y and width y*1.78.
			if (!allowOverflow) {
				if (videoRatio < targetAspect) {
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,		targetRawImageSize.y);
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,	targetRawImageSize.y * videoRatio);
				}
				else {
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,	targetRawImageSize.x);
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,		targetRawImageSize.x / videoRatio);
				}
			}
			else {
				if (videoRatio < targetAspect) {
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,	targetRawImageSize.x);
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,		targetRawImageSize.x / videoRatio);
				}
				else {
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,		targetRawImageSize.y);
					targetRawImageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,	targetRawImageSize.y * videoRatio);
				}
			}
		}
		
		if(fixSceneCameraAspect || captureSceneCameraImage || alwaysFixMirrorPanel) {
			AdjustTargetMirrorPanel();
			if(fixSceneCameraAspect) {
				FixTargetCameraAspect();
			}
		}
	}

	private void AdjustTargetMirrorPanel() {
		RectTransform targetRawImageRectTransform = targetRawImageObject.rectTransform;
		Vector2 targetRawImageSize;
		float camVideoRotationAngleReminder;
		targetRawImageSize = new Vector2(targetRawImageRectTransform.rect.width, targetRawImageRectTransform.rect.height);
		// Undoes the image's z rotation, so the panel matches the image's on-screen bounding box.
		camVideoRotationAngleReminder = -targetRawImageRectTransform.localRotation.eulerAngles.z;
		camVideoRotationAngleReminder *= Mathf.Deg2Rad;
		targetMirrorPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,	Mathf.Abs(targetRawImageSize.x * Mathf.Sin(camVideoRotationAngleReminder)	+ targetRawImageSize.y * Mathf.Cos(camVideoRotationAngleReminder)));
		targetMirrorPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,	Mathf.Abs(targetRawImageSize.x * Mathf.Cos(camVideoRotationAngleReminder) - targetRawImageSize.y * Mathf.Sin(camVideoRotationAngleReminder)));
	}

	private void AdjustSceneCameraRawImage() {
		sceneCameraImage.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left,		0f, targetMirrorPanel.rect.width);	// Resize and reposition RawImage relative to target width
		sceneCameraImage.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom,	0f, targetMirrorPanel.rect.height);	// Resize and reposition RawImage relative to target height

		// Width and height are truncated to whole pixels. From now on the scene camera draws into
		// this texture, not the screen, and Render fills it at once.
		RenderTexture renderTexture = new RenderTexture((int)targetMirrorPanel.rect.width, (int)targetMirrorPanel.rect.height, 24, RenderTextureFormat.Default);
		targetSceneCamera.targetTexture = renderTexture;
		targetSceneCamera.Render();
		sceneCameraImage.GetComponent<RawImage>().texture = renderTexture;
	}

	private void FixTargetCameraAspect() {
		// Aspect is panel width over height, for example 800/600 = 1.33.
		if(status != CameraServiceStatus.FAILED && status != CameraServiceStatus.DISABLED)
			targetSceneCamera.aspect = targetMirrorPanel.rect.width / targetMirrorPanel.rect.height; 
	}
}
