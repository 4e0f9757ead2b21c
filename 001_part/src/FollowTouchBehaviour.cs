using UnityEngine;
using System.Collections.Generic;
using System;
using TouchScript;
using TouchScript.Events;
using TouchScript.Gestures;

/// @ingroup Book_Code
/// <summary>
/// Represents the behaviour of following an item during a touch.
/// </summary>
public class FollowTouchBehaviour : BaseBehaviour {
	// Followers

	/// <summary>
	/// Is a behaviour used to make an item move to another relatively to the speed and the touch position.
	/// </summary>
	public enum FollowType { 
		/// <summary>
		/// The item immediately follow the touch position
		/// </summary>
		IMMEDIATE, 
		/// <summary>
		/// The item move relatively to the distance between the items and the touch position
		/// </summary>
		DISTANCE, 
		/// <summary>
		/// The item move relatively to the inverse of the distance between the items and the touch position.
		/// </summary>
		INVERSEDISTANCE, 
		/// <summary>
		/// The item move in a linear way.
		/// </summary>
		LINEAR }
	#region PROPERTIES NAME & DESCRIPTIONS
	private const string followTypePropertyName = "Follow Type";
	private const string followTypePropertyDesc = "Description for the <b>Follow Type</b> property.";

	private const string followSpeedPropertyName = "Follow Speed";
	private const string followSpeedPropertyDesc = "Description for the <b>Follow Speed</b> property.";

	private const string startEnabledPropertyName = "Start Enabled";
	private const string startEnabledPropertyDesc = "Description for the <b>Start Enabled</b> property.";

	private const string screenModePropertyName = "Screen Mode";
	private const string screenModePropertyDesc = "Description for the <b>Screen Mode</b> property.";

	private const string touchRectPropertyName = "Touch Rect";
	private const string touchRectPropertyDesc = "Description for the <b>Touch Rect</b> property.";
	#endregion

	#region ACTIONS NAME & DESCRIPTIONS
	private const string followEnableActionName = "Enable Follow";
	private const string followEnableActionDesc = "Enables the follow behaviour.";

	private const string followDisableActionName = "Disable Follow";
	private const string followDisableActionDesc = "Disables the follow behaviour.";

	private const string actionSetSpeedName = "Set Speed";
	private const string actionSetSpeedDesc = "Sets the movement speed of the follow.";
	#endregion

	#region EVENTS NAME & DESCRIPTIONS
	private const string followBeganEventName = "Follow Began";
	private const string followBeganEventDesc = "The behaviour began the following animation.";
	
	private const string followEndedEventName = "Follow Ended";
	private const string followEndedEventDesc = "The behaviour ended the following animation.";
	
	private const string followReachedEventName = "Follow Reached";
	private const string followReachedEventDesc = "The behaviour reached its destination.";
	#endregion

	#region EVENTS
	[SuperTriggerEvent(followBeganEventName, followBeganEventDesc)]
	public event EventHandler<EventArgs> followBeganEvent { add { followBeganInvoker += value; } remove { followBeganInvoker -= value; } }
	[SuperTriggerEvent(followEndedEventName, followEndedEventDesc)]
	public event EventHandler<EventArgs> followEndedEvent { add { followEndedInvoker += value; } remove { followEndedInvoker -= value; } }
	[SuperTriggerEvent(followReachedEventName, followReachedEventDesc)]
	public event EventHandler<EventArgs> followReachedEvent { add { followReachednvoker += value; } remove { followReachednvoker -= value; } }
	#endregion
	
	#region PRIVATE VARIABLES FOR EVENTS
	private System.EventHandler<System.EventArgs> followBeganInvoker;
	private System.EventHandler<System.EventArgs> followEndedInvoker;
	private System.EventHandler<System.EventArgs> followReachednvoker;
	#endregion
	
	#region SERIALIZED PROPERTIES
	[SerializeField]
	private FollowType _followType = FollowType.IMMEDIATE;
	[SerializeField]
	private float _followSpeed = 1;
	[SerializeField]
	private bool _startEnabled = true;
	[SerializeField]
	private ScreenMode _screenMode = ScreenMode.FULLSCREEN;
	[SerializeField]
	private Rect _touchRect = new Rect(0, 0, 768, 1024);
	[SerializeField]
	private bool _beginInsideRect = false;
	#endregion
	
	#region PUBLIC PROPERTIES
	[SuperTriggerProperty(followTypePropertyName, followTypePropertyDesc)]
	public FollowType followType { get { return _followType; } set { _followType = value; } }
	[SuperTriggerProperty(followSpeedPropertyName, followSpeedPropertyDesc)]
	public float followSpeed { get { return _followSpeed; } set { _followSpeed = value; } }
	[SuperTriggerProperty(startEnabledPropertyName, startEnabledPropertyDesc)]
	public bool startEnabled { get { return _startEnabled; } set { _startEnabled = value; } }
	[SuperTriggerProperty(screenModePropertyName, screenModePropertyDesc)]
	public ScreenMode screenMode { get{ return _screenMode; } set { _screenMode = value; } }
	[SuperTriggerProperty(touchRectPropertyName, touchRectPropertyDesc)]
	public Rect touchRect { get { return _touchRect; } set { _touchRect = value; } }

	public bool screenModePreview { get { return _screenModePreview; } set { _screenModePreview = value; } }
	#endregion

	// Enum ScreenMode
	/// <summary>
	/// Determines the modality to height the touch of the items.
	/// </summary>
	public enum ScreenMode {
		/// <summary>
		/// The items will be height by the touch in all the screen.
		/// </summary>
		FULLSCREEN,
		/// <summary>
		/// The items will be height by the touch in the screen rect.
		/// </summary>
		SCREENRECT }
	// Previews to see the differences of the ScreenMode
	[SerializeField]
	private bool _screenModePreview = false;

	public bool beginInsideRect { get { return _beginInsideRect; } set { _beginInsideRect = value; } }

	private bool _isTouching = false;
	/// <value>
	/// Return if the item is intercepted by the touch.
	/// </value>
	private bool isTouching { 
		get { return _isTouching; }
		set { 
			// Events fire only on a true/false transition, so repeated assignments of the same
			// value every touch frame stay silent. Toggling enalbeFollow alone raises nothing.
			if(value != _isTouching) {
				_isTouching = value;
				// Now the item is touched during this update
				if(enalbeFollow) {
					if(_isTouching) {
						RaiseBeganEvent();
					} else {
						RaiseEndedEvent();
					}
				}
			}
		} 
	}
	
	// Determines if the item follows the touch
	private bool enalbeFollow = false;
	/// <value>
	/// Is used to understand if the item is reached the touch position.
	/// </value>
	private bool reached = false;
	/// <value>
	/// Is used to understand if the movement of the item started inside the transformated touchRect.
	/// </value>
	private bool inside = false;
	/// <value>
	/// Threshold to determine when the item reached the touch position.
	/// </value>
	private float threshold = 1F;
	/// <value>
	/// Default multipliers to make move the item.
	/// </value>
	private float baseMultiplier = 1800f,
				  linearMultiplier = 1F,
				  distanceMultipier = 0.003f,
				  inverseDistanceMultiplier = 500f;
	/// <value>
	/// Transforms the physical screen rect on the virtual screen rect using the page position as the center of the window.
	/// </value>
	private Rect transformedRect {
		get {
			// Take the page position
			Vector3 cameraTransformPosition = myComponent.GetPage().transform.position;
			// Create the transformed rect
			Rect mTransformedRect = new Rect();
			if(screenMode == ScreenMode.FULLSCREEN) {
				// Full screen is the visible orthographic area, which is 2 * orthographicSize tall
				// and that height times the aspect ratio wide. It is centred on the page position.
				mTransformedRect.width = AppController.mainCameraInUse.orthographicSize * 2 * AppController.mainCameraInUse.aspect;
				mTransformedRect.height = AppController.mainCameraInUse.orthographicSize * 2;
				mTransformedRect.x = cameraTransformPosition.x - mTransformedRect.width / 2;
				mTransformedRect.y = cameraTransformPosition.y - mTransformedRect.height / 2;
			} else if(screenMode == ScreenMode.SCREENRECT) {
				mTransformedRect.width = touchRect.width;
				mTransformedRect.height = touchRect.height;
				// touchRect.x and touchRect.y are treated as the rect centre relative to the page,
				// not as its corner. For example, a width of 768 at x 0 spans page.x - 384 to
				// page.x + 384.
				mTransformedRect.x = cameraTransformPosition.x + touchRect.x - mTransformedRect.width / 2f;
				mTransformedRect.y = cameraTransformPosition.y + touchRect.y - mTransformedRect.height / 2f;
			}
			return mTransformedRect;
		}
	}

	#region ACTIONS
	[SuperTriggerAction(followEnableActionName, followEnableActionDesc)]
	public void EnableFollow() { 
		enalbeFollow = true;
		UnifyDebugger.Log("Action EnableFollow");
	}
	[SuperTriggerAction(followDisableActionName, followDisableActionDesc)]
	public void DisableFollow() { 
		// Clearing reached lets the Reached event fire again after following is re-enabled.
		reached = false;
		enalbeFollow = false;				
		UnifyDebugger.Log("Action DisableFollow");
	}

	[SuperTriggerAction(actionSetSpeedName, actionSetSpeedDesc)]
	public void SetSpeed(float value) {
		followSpeed = value;
	}
	#endregion
	public void RaiseBeganEvent() {
		RaiseEvent(followBeganEventName);
		RaiseEvent(followBeganInvoker);
	}
	public void RaiseEndedEvent() {
		RaiseEvent(followEndedEventName);
		RaiseEvent(followEndedInvoker);
	}
	public void RaiseReachedEvent() {
		RaiseEvent(followReachedEventName);
		RaiseEvent(followReachednvoker);
	}

	private void Start() {
		// Start overrides any EnableFollow or DisableFollow call made before it with the
		// startEnabled setting.
		enalbeFollow = startEnabled;
	}

	// On the OnEnable is necessary to add the listeners of the touch
	private void OnEnable() {
		if(TouchManager.Instance != null) {
			TouchManager.Instance.TouchesBegan += OnTouchesBegan;
			TouchManager.Instance.TouchesMoved += OnTouchesMoved;
			TouchManager.Instance.TouchesEnded += OnTouchesEnded;
			// A cancelled touch is handled the same as an ended one. The remove calls in OnDisable
			// must mirror these exactly so that no stale handlers remain.
			TouchManager.Instance.TouchesCancelled += OnTouchesEnded;
		}
	}

	// On the OnDisable is necessary to remove the listeners of the touch
	private void OnDisable() {
		if(TouchManager.Instance != null) {
			TouchManager.Instance.TouchesBegan -= OnTouchesBegan;
			TouchManager.Instance.TouchesMoved -= OnTouchesMoved;
			TouchManager.Instance.TouchesEnded -= OnTouchesEnded;
			TouchManager.Instance.TouchesCancelled -= OnTouchesEnded;
		}
	}
	
	// On the input onTouch the item follows the touch position
	private void OnTouchesBegan(object sender, TouchEventArgs e) {
		// We have touches
		if(e.TouchPoints.Count < 1) return;
		// Only one touch is interacted during the follow
		Vector3 touchPosition = AppController.mainCameraInUse.ScreenToWorldPoint(e.TouchPoints[0].Position);
		// Depth is dropped so that distances and Rect.Contains work in the x/y plane of the
		// orthographic camera.
		touchPosition.z = 0;	// Use just the x and the y position of the touch in the orthographic camera
		// We check it the touch is inside the transformated touchRect only in begin
		// Use the transformated rect
		if(screenMode == FollowTouchBehaviour.ScreenMode.SCREENRECT && !transformedRect.Contains(touchPosition)) {
			// The touch position is not contained from the transformated rect
			inside = false;
		} else {
			inside = true;
		}
		// Better movement because it immediatly follow the touch position
		FollowTouch(touchPosition);
	}
	private void OnTouchesMoved(object sender, TouchEventArgs e) { 
		// With beginInsideRect set, drags that started outside the rect are ignored entirely, even
		// when the finger later enters it.
		if(beginInsideRect && !inside) return;
		// We have touches
		if(e.TouchPoints.Count < 1) return;
		// Only one touch is interacted during the follow
		Vector3 touchPosition = AppController.mainCameraInUse.ScreenToWorldPoint(e.TouchPoints[0].Position);
		touchPosition.z = 0;	// Use just the x and the y position of the touch in the orthographic camera
		FollowTouch(touchPosition);
	}
	/// <summary>
	/// Ending a touch clears inside, so the next drag must begin inside the rect again when
	/// beginInsideRect is set.
	/// </summary>
	private void OnTouchesEnded(object sender, TouchEventArgs e) {
		isTouching = false;
		inside = false;
	}
  		
	//  the item follows the touch position using the behaviour type that we have chosen
	private void FollowTouch(Vector3 touchPosition) {
		// If the item is not on the current page we donn't use it
		if(AppController.CurrentPage != null && AppController.CurrentPage.PageNum != myComponent.pageNum) {
			isTouching = false;
			return;
		}

		// Disabled following or a hidden component also ends any ongoing touch before returning,
		// which can raise the Ended event if following is still enabled.
		if(!enalbeFollow || !myComponent.visibleInHierarchy) {
			isTouching = false;
			return;
		}
		// Is the item nearest to the touch position
		// Check if the point is contained in the touch rect or if we are checking the whole screen
		isTouching = transformedRect.Contains(touchPosition);
		// The item is not following the touch position
		if(!isTouching) { return; }
		
		// Check the movement that the item needs during the action
		Vector3 trasform = (touchPosition - myComponent.transform.position);
		trasform.z = 0;
		// The distance to the touch is tested before any movement is computed. Once the item is
		// within the threshold it stays put, and the Reached event fires only on the first frame
		// of arrival.
		bool hasReached = HasReached(trasform.magnitude);
		if(hasReached) return;
		
		float distance = trasform.magnitude;
		// Avoiding an indetermination value when the distance is near to 0
		float inverseDistance = trasform.magnitude >= 0.0001F ? 1F / distance : 0.0001F;
		Vector3 normalized = trasform.normalized;
		
		// Calculating the movement
		Vector3 transformedToAdd = new Vector3();
		switch(followType) {
		case FollowType.INVERSEDISTANCE:
			// The step shrinks as the item moves away. For example, 1800 * 500 / 100 * speed 1 *
			// 1/60 s = 1500 units at a distance of 100, which the check below rejects as an
			// overshoot.
			transformedToAdd = baseMultiplier * normalized * inverseDistanceMultiplier * inverseDistance * _followSpeed * Time.deltaTime;
			break;
		case FollowType.DISTANCE:
			// The step is proportional to the distance. For example, 1800 * 0.003 = 5.4 per unit,
			// so at a distance of 100 with speed 1 and 60 fps the item moves 9 units this frame.
			transformedToAdd = baseMultiplier * normalized * distance * distanceMultipier * _followSpeed * Time.deltaTime;
			break;
		case FollowType.LINEAR:
			transformedToAdd = baseMultiplier * normalized * linearMultiplier * _followSpeed * Time.deltaTime;
			break;
		case FollowType.IMMEDIATE:
			// The whole remaining offset is applied, so the item lands exactly on the touch point,
			// ignoring speed and deltaTime.
			transformedToAdd = trasform;
			break;
		default:
			break;
		}
		// Any step that would end farther from the touch than the current position is dropped for
		// this frame. An overshoot larger than the remaining gap is therefore discarded rather
		// than clamped. For example, LINEAR at speed 1 and 60 fps moves 1800 * 1 * 1/60 = 30
		// units, so with 10 units left and the touch on the far side, the item ends 20 away and
		// the step is skipped.
		if(Vector3.Distance(myComponent.transform.position + transformedToAdd, touchPosition) > 
			 Vector3.Distance(myComponent.transform.position, touchPosition)) { return; }
		myComponent.transform.Translate(transformedToAdd);
	}
	// Return true when we reached the specified distance
	private bool HasReached(float distance) {
		if(distance < threshold) {
			// reached acts as an edge latch. Staying within the threshold does not repeat the
			// event, while leaving the threshold clears the latch so the next arrival fires again.
			if(!reached) {
				RaiseReachedEvent();
			}
			reached = true;
			return true; 
		}
		reached = false;
		return false;
	}

	// Get the description of the behaviour
	private string GetFollowDescription() {
		string follow = string.Empty;
		switch(followType) {
		case FollowType.IMMEDIATE:
			follow = "[" + TextManager.GetText("Immediate") + "]";
			break;
		case FollowType.DISTANCE:
			follow = "[" + TextManager.GetText("Distance") + "]";
			break;
		case FollowType.INVERSEDISTANCE:
			follow = "[" + TextManager.GetText("Inverse Distance") + "]";
			break;
		case FollowType.LINEAR:
			follow = "[" + TextManager.GetText("Linear") + "]";
			break;
		default:
			break;
		}
		return follow;
	}

	// Draws the preview of the touch rect in the editor
	private void OnDrawGizmos() {
		if (!Application.isPlaying && screenModePreview) {
			Gizmos.matrix = myComponent.GetPage().transform.localToWorldMatrix;
			
			Gizmos.color = new Color (0, 0, 0.5F, 0.5F);
			Rect gizmosRect = new Rect ();
			gizmosRect.width = touchRect.width;
			gizmosRect.height = touchRect.height;
			// This uses the same centre-based reading of touchRect as transformedRect, but in
			// page-local space through the gizmo matrix.
			gizmosRect.x = touchRect.x - gizmosRect.width / 2f;
			gizmosRect.y = touchRect.y - gizmosRect.height / 2f;
			Vector3 Scalecenter = new Vector3 (gizmosRect.center.x, gizmosRect.center.y, AppController.mainCameraInUse.transform.position.z + 50);  
			Vector3 Scalesize = new Vector3 (gizmosRect.size.x, gizmosRect.size.y, 1);
			Gizmos.DrawCube (Scalecenter, Scalesize); 
		}
	}

	#region BEHAVIOURS OVERRIDES
	public override string name { 
		get { return "Follow Touch"; } 
	}
	public override string description { 
		get {
			return GetFollowDescription();
		} 
	}
	public override Dictionary<string, Action> actionsList {
		get { 
			// The dictionary is built lazily once and cached. Set Speed is not listed here, so it
			// is exposed only through its attribute.
			return _actionsList ?? 
				(_actionsList = new Dictionary<string, Action> {
					{ followEnableActionName, EnableFollow },
					{ followDisableActionName, DisableFollow },
				}); 
		} 
	}
	public override Dictionary<string, EventHandler<EventArgs>> eventsList {
		get { 
			// Entries hold null handlers; the event names act only as keys.
			return _eventsList ??
				(_eventsList = new Dictionary<string, EventHandler<EventArgs>> {
					{ followBeganEventName, null },
					{ followEndedEventName, null },
					{ followReachedEventName, null }
				}); 
		} 
	}
	#endregion
}
