using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

/// <summary>
/// This <c>Component</c> render a combo button made up of <c>SpriteAnimationComponent</c>,
/// <c>ImageComponent</c>, to form a VR Object <c>Component</c>.
/// </summary>
public class VRObjectComponent : BaseComponent
{
	/// <summary>
	/// This <c>enum</c> is used as display value of <c>arrowsBehaviour</c> setting and represents possible behaviours of arrow buttons.
	/// </summary>
	public enum ArrowsBehaviour
	{
		/// <summary>
		/// This value indicates that pickers will move from one frame to the next or the previous one.
		/// </summary>
		FRAME,

		/// <summary>
		/// This value indicates that pickers will jump from actual frame to the next (or the previous) keyframe.
		/// </summary>
		KEYFRAME_STATIC,

		/// <summary>
		/// This value indicates that pickers will move animated from actual frame to next (or previous) keyframe.
		/// </summary>
		KEYFRAME_ANIMATED
	}

	/// <summary>
	/// This <c>enum</c> is used as display value of <c>gestureDirection</c> setting and indicates if the gesture direction is horizontal or vertical.
	/// </summary>
	public enum Direction
	{
		/// <summary>
		/// This value indicates the horizontal direction.
		/// </summary>
		HORIZONTAL,

		/// <summary>
		/// This value indicates the vertical direction.
		/// </summary>
		VERTICAL
	}

	private const string speedPropertyName = "Speed";
	private const string speedPropertyDesc = "Description for the <b>Speed</b> property.";
	private const string keyFrameListPropertyName = "Key Frame List";
	private const string keyFrameListPropertyDesc = "Description for the <b>Key Frame List</b> property.";
	private const string arraySizePropertyName = "Array Size";
	private const string arraySizePropertyDesc = "Description for the <b>Array Size</b> property.";
	private const string showButtonsPropertyName = "Show Buttons";
	private const string showButtonsPropertyDesc = "Description for the <b>Show Buttons</b> property.";
	private const string gestureDirectionPropertyName = "Gesture Direction";
	private const string gestureDirectionPropertyDesc = "Description for the <b>Gesture Direction</b> property.";
	private const string invertOrientationPropertyName = "Invert Orientation";
	private const string invertOrientationPropertyDesc = "Description for the <b>Invert Orientation</b> property.";
	private const string activeFramePropertyName = "Active Frame";
	private const string activeFramePropertyDesc = "Description for the <b>Active Frame</b> property.";
	private const string activeKeyFramePropertyName = "Active Key Frame";
	private const string activeKeyFramePropertyDesc = "Description for the <b>Active Key Frame</b> property.";
	private const string arrowsPositionPropertyName = "Arrows Position";
	private const string arrowsPositionPropertyDesc = "Description for the <b>Arrows Position</b> property.";
	private const string playAnimationActionName = "Play Animation";
	private const string playAnimationActionDesc = "Description for the <b>Play Animation</b> action.";
	private const string stopAnimationActionName = "Stop Animation";
	private const string stopAnimationActionDesc = "Description for the <b>Stop Animation</b> action.";
	private const string resetAnimationActionName = "Reset Animation";
	private const string resetAnimationActionDesc = "Description for the <b>Reset Animation</b> action.";
	private const string nextKeyFrameActionName = "Next Key Frame";
	private const string nextKeyFrameActionDesc = "Description for the <b>Next Key Frame</b> action.";
	private const string previousKeyFrameActionName = "Previous Key Frame";
	private const string previousKeyFrameActionDesc = "Description for the <b>Previous Key Frame</b> action.";
	private const string jumpToKeyFrameActionName = "Jump to Key Frame";
	private const string jumpToKeyFrameActionDesc = "Description for the <b>Jump to Key Frame</b> action.";
	private const string jumpToKeyFrameActionParam0 = "Key Frame Index (1..N)";
	private const string nextKeyFrameAnimatedActionName = "Animate to Next Key Frame";
	private const string nextKeyFrameAnimatedActionDesc = "Description for the <b>Animate to Next Key Frame</b> action.";
	private const string previousKeyFrameAnimatedActionName = "Animate to Previous Key Frame";
	private const string previousKeyFrameAnimatedActionDesc = "Description for the <b>Animate to Previous Key Frame</b> action.";
	private const string jumpToKeyFrameAnimatedActionName = "Animate to Key Frame";
	private const string jumpToKeyFrameAnimatedActionDesc = "Description for the <b>Animate to Key Frame</b> action.";
	private const string jumpToKeyFrameAnimatedActionParam0 = "Key Frame Index (1..N)";
	private const string changedFrameEventName = "Changed Frame";
	private const string changedFrameEventDesc = "Description for the <b>Changed Frame</b> event.";
	private const string reachedKeyFrameEventName = "Reached Key Frame";
	private const string reachedKeyFrameEventDesc = "Description for the <b>Reached Key Frame</b> event.";

	/// <summary>
	/// Action name for Jump to Key Frame Action.
	/// </summary>
	public static readonly string acJumpToKeyFrame = "Jump to Key Frame";
	/// <summary>
	/// Event name for Changed Frame Event.
	/// </summary>
	public static readonly string evChangedFrame = "Changed Frame";
	/// <summary>
	/// Event name for Reached Key Frame Event.
	/// </summary>
	public static readonly string evReachedKeyFrame = "Reached Key Frame";
	[HideInInspector, SerializeField]
	private int _arraySize;
	[HideInInspector, SerializeField]
	private Direction _gestureDirection;
	[HideInInspector, SerializeField]
	private bool _invertOrientation;
	[HideInInspector, SerializeField]
	private List<int> _keyFrameList;
	private EventHandler<EventArgs> changedFrameInvoker;
	private EventHandler<EventArgs> reachedKeyFrameInvoker;

	/// <summary>
	/// Left arrow button.
	/// </summary>
	public Image3D arrowLeft;
	/// <summary>
	/// Right arrow button.
	/// </summary>
	public Image3D arrowRight;
	/// <summary>
	/// Sprite animation that holds the frames of the object.
	/// </summary>
	public SpriteAnimationComponent spriteAnimation;
	private int wait;
	private int _activeFrame;
	private int _activeKeyFrame;
	[HideInInspector, SerializeField]
	private float _speed = 1f;
	[HideInInspector, SerializeField]
	private bool _showButtons = true;
	[HideInInspector, SerializeField]
	private ArrowsBehaviour _arrowsBehaviour = ArrowsBehaviour.KEYFRAME_STATIC;
	[HideInInspector, SerializeField]
	private Vector2 _arrowsPosition = new Vector2(200f, 0f);

	/// <summary>
	/// This event is raised when next or previous frame is showed.
	/// </summary>
	[SuperTriggerEvent(changedFrameEventName, changedFrameEventDesc)]
	public event EventHandler<EventArgs> changedFrameEvent
	{
		add{ changedFrameInvoker += value;}
		remove{changedFrameInvoker -= value;}
	}


	/// <summary>
	/// This event is raised when active frame is one key frame in the specified list.
	/// </summary>
	[SuperTriggerEvent(reachedKeyFrameEventName, reachedKeyFrameEventDesc)]
	public event EventHandler<EventArgs> reachedKeyFrameEvent
	{
		add{ reachedKeyFrameInvoker += value;}
		remove{reachedKeyFrameInvoker -= value;}
	}

	/// <summary>
	/// This property defines the unique identifier of component.
	/// </summary>
	/// <value><c>string</c> that defines the unique identifier of component.</value>
	public override string identifier {
		get{ return _identifier ;}

		set{
			_identifier = value;
			// An empty identifier falls back to the component's display name, both for the
			// GameObject name and for the child's prefix.
			this.gameObject.name = ComponentUtils.FormatString(string.IsNullOrEmpty(value) ?  TextManager.GetText(this.name) : value);
			// The child sprite animation is named "<parent> [<child name>]", so it stays
			// identifiable under this component.
			this.spriteAnimation.identifier = string.Format("{0} [{1}]", string.IsNullOrEmpty(this.identifier) ? TextManager.GetText(this.name) : this.identifier, TextManager.GetText(this.spriteAnimation.name));
			this.spriteAnimation.gameObject.name = ComponentUtils.FormatString(this.spriteAnimation.identifier);
		}
	}
	/// <summary>
	/// This property defines how fast the frames follow a touch gesture.
	/// </summary>
	/// <value><c>float</c> that defines the gesture speed.</value>
	[SuperTriggerProperty(speedPropertyName, speedPropertyDesc)]
	public float speed {
		get{return _speed;}
		set{_speed = value;}
	}
	/// <summary>
	/// This property defines the list of key frames.
	/// </summary>
	/// <value><c>List&lt;int&gt;</c> that defines list of key frames of VRObject</value>
	/// <return><c>List&lt;int&gt;</c> that contains a list of values for each key frame</return>
	[SuperTriggerProperty(keyFrameListPropertyName, keyFrameListPropertyDesc)]
	public List<int> keyFrameList {
		// The list is created lazily, so callers never receive null even for a component
		// deserialized without one.
		get{ return _keyFrameList ??( _keyFrameList = new List<int>());}
		set{_keyFrameList = value;}
	}
	/// <summary>
	/// This property defines the number of key frames indicated on a list
	/// </summary>
	/// <value><c>int</c> that define the key frames</value>
	[SuperTriggerProperty(arraySizePropertyName, arraySizePropertyDesc)]
	public int arraySize {
		get{ return _arraySize;}
		set{
			// Negative sizes are stored as 0.
			_arraySize = Mathf.Max(value, 0);
			// Clearing the cache forces actionsList to be rebuilt with the current key frames.
			_actionsList = null;
		}
	}
	/// <summary>
	/// This property defines the showButtons visibility.
	///</summary>
	/// <value><c>bool</c> that determine if the showButtons are visibles or hidden.</value>
	[SuperTriggerProperty(showButtonsPropertyName, showButtonsPropertyDesc)]
	public bool showButtons {
		get{return _showButtons;}
		set{
			_showButtons = value;
			// Re-applies renderer visibility at once, since arrow visibility depends on both
			// showButtons and visibleInHierarchy.
			HideMeshes();
		}
	}
	/// <summary>
	/// This property defines the arrows buttons behavior. Global value that affects both arrows.
	/// </summary>
	/// <value>Possible values are <c>ArrowsBehaviour.FRAME</c>, <c>ArrowsBehaviour.KEYFRAME_STATIC</c>, <c>ArrowsBehaviour.KEYFRAME_ANIMATED</c>.</value>
	/// <remark>If <c>ArrowBehaviour.KEYFRAME_STATIC</c> or <c>ArrowBehaviour.KEYFRAME_ANIMATED</c> are used, before edit this component you need keep at least one keyframe into spritesheet. Otherwise, the sprite will jump to another spritesheet.</remark>
	public ArrowsBehaviour arrowsBehaviour {
		get{ return _arrowsBehaviour;}
		set{_arrowsBehaviour = value;}
	}

	/// <summary>
	/// This property defines the accepted gesture direction.
	/// </summary>
	/// <value>Possible values are <c>Direction.HORIZONTAL</c>, <c>Direction.VERTICAL</c></value>
	[SuperTriggerProperty(gestureDirectionPropertyName, gestureDirectionPropertyDesc)]
	public Direction gestureDirection {
		get{ return _gestureDirection;}
		set{ _gestureDirection = value;}
	}

	/// <summary>
	/// This property enables a user to reverse the gesture orientation.
	/// By default, a right-swipe will move the image and animation to the next frame, but if this property
	/// is set to <c>true</c> a right swipe will take you to the previous frame.
	/// </summary>
	/// <value><c>bool</c> - A boolean value indicating whether or not to invert the gesture orientation.</value>
	/// <value>Possible values are <c>true</c> and <c>false</c></value>
	[SuperTriggerProperty(invertOrientationPropertyName, invertOrientationPropertyDesc)]
	public bool invertOrientation {
		get{ return _invertOrientation;}
		set{ _invertOrientation = value;}
	}

	/// <summary>
	/// This property defines the active frame.
	/// </summary>
	/// <value><c>int</c> that holds the frame currently shown.</value>
	[SuperTriggerProperty(activeFramePropertyName, activeFramePropertyDesc)]
	public int activeFrame {
		get{ return _activeFrame;}
		set{ _activeFrame = value;}
	}
	/// <summary>
	/// This property defines the active keyframe on the keyframe list.
	/// </summary>
	/// <value>The value should be minor or equal to the size of the keyframe list</value>
	[SuperTriggerProperty(activeKeyFramePropertyName, activeKeyFramePropertyDesc)]
	public int activeKeyFrame {
		get{ return _activeKeyFrame;}
		set{ _activeKeyFrame = value;}
	}

	/// <summary>
	/// This property defines arrows position on VRObject Component.
	/// </summary>
	/// <value><c>Vector2</c> whose x is the distance between both arrows and y their height.</value>
	[SuperTriggerProperty(arrowsPositionPropertyName, arrowsPositionPropertyDesc)]
	public Vector2 arrowsPosition {
		get{ return _arrowsPosition;}
		set{
			_arrowsPosition = value;
			UpdateArrows();
		}
	}

	/// <summary>
	/// Start animation playing.
	/// </summary>
	[SuperTriggerAction(playAnimationActionName, playAnimationActionDesc)]
	public void PlayAnimation()
	{
		this.spriteAnimation.PlayAnimation();
	}

	/// <summary>
	/// Stop animation playing.
	/// </summary>
	[SuperTriggerAction(stopAnimationActionName, stopAnimationActionDesc)]
	public void StopAnimation()
	{
		this.spriteAnimation.StopAnimation();
	}

	/// <summary>
	/// Reset animation to original status.
	/// </summary>
	[SuperTriggerAction(resetAnimationActionName, resetAnimationActionDesc)]
	public void ResetAnimation()
	{
		this.spriteAnimation.ResetAnimation();
	}

	/// <summary>
	/// This method load the following keyframe of list, if it exist.
	/// </summary>
	[SuperTriggerAction(nextKeyFrameActionName, nextKeyFrameActionDesc)]
	public void NextKeyFrame()
	{
		// The list is sorted before the search, so authors may enter key frames in any order.
		// FirstOrDefault returns 0 when no key frame lies after the active frame, and 0 is read as
		// none found.
		var keyFrame = this.keyFrameList.OrderBy(chk => chk).FirstOrDefault(chk => chk > this.spriteAnimation.activeFrame);
		// A looping strip wraps around to the lowest key frame. A non-looping strip stays where it
		// is.
		if (keyFrame == 0 && this.spriteAnimation.loop)
			keyFrame = this.keyFrameList.OrderBy(chk => chk).FirstOrDefault();
		if (keyFrame != 0)
			this.GoToAbsoluteFrame(keyFrame, 0);
	}
	/// <summary>
	/// This method load the previous keyframe of list, if it exist
	/// </summary>
	[SuperTriggerAction(previousKeyFrameActionName, previousKeyFrameActionDesc)]
	public void PreviousKeyFrame()
	{
		// LastOrDefault over the sorted list gives the nearest key frame before the active frame,
		// or 0 when there is none.
		var keyFrame = this.keyFrameList.OrderBy(chk => chk).LastOrDefault(chk => chk < this.spriteAnimation.activeFrame);
		// A looping strip wraps around to the highest key frame.
		if (keyFrame == 0 && this.spriteAnimation.loop)
			keyFrame = this.keyFrameList.OrderBy(chk => chk).LastOrDefault();
		if (keyFrame != 0)
			this.GoToAbsoluteFrame(keyFrame, 0);
	}
	/// <summary>
	/// This method jumps directly to the specified keyframe index, if it exist.
	/// </summary>
	/// <param name="keyFrameIndex">index of the keyframe in the keyframe list.</param>
	[SuperTriggerAction(jumpToKeyFrameActionName, jumpToKeyFrameActionDesc, jumpToKeyFrameActionParam0)]
	public void JumpToKeyFrame(int keyFrameIndex)
	{
		// The index is 1-based and clamped to 1..Count, so 0 or a negative value selects the first
		// entry and values past the end select the last.
		keyFrameIndex = Mathf.Clamp(keyFrameIndex, 1, keyFrameList.Count);
		int keyFrame = keyFrameList[keyFrameIndex -1];
		GoToAbsoluteFrame(keyFrame, 0);
	}
	/// <summary>
	/// This method animates from current frame to next one, if it exist.
	/// </summary>
	[SuperTriggerAction(nextKeyFrameAnimatedActionName, nextKeyFrameAnimatedActionDesc)]
	public void AnimateToNextKeyFrame()
	{
		// Same search as NextKeyFrame, but dir 1 makes the move animate forward instead of
		// jumping.
		var keyFrame = this.keyFrameList.OrderBy(chk => chk).FirstOrDefault(chk => chk > this.spriteAnimation.activeFrame);
		if (keyFrame == 0 && this.spriteAnimation.loop)
			keyFrame = this.keyFrameList.OrderBy(chk => chk).FirstOrDefault();
		if (keyFrame != 0)
			GoToAbsoluteFrame(keyFrame, 1);
	}
	/// <summary>
	/// This method animates from current frame to previous one, if it exist.
	/// </summary>
	[SuperTriggerAction(previousKeyFrameAnimatedActionName, previousKeyFrameAnimatedActionDesc)]
	public void AnimateToPreviousKeyFrame()
	{
		// Same search as PreviousKeyFrame, but dir -1 makes the move animate backward instead of
		// jumping.
		var keyFrame = this.keyFrameList.OrderBy(chk => chk).LastOrDefault(chk => chk < this.spriteAnimation.activeFrame);
		if (keyFrame == 0 && this.spriteAnimation.loop)
			keyFrame = this.keyFrameList.OrderBy(chk => chk).LastOrDefault();
		if (keyFrame != 0)
			GoToAbsoluteFrame(keyFrame, -1);
	}
	/// <summary>
	/// This method jumps directly to the specified keyframe index, animating the transition.
	/// </summary>
	/// <param name="keyFrameIndex">index of the keyframe in the keyframe list.</param>
	[SuperTriggerAction(jumpToKeyFrameAnimatedActionName, jumpToKeyFrameAnimatedActionDesc, jumpToKeyFrameAnimatedActionParam0)]
	public void AnimateToKeyFrame(int keyFrameIndex)
	{
		// The index is 1-based, as in the action parameter label. It is clamped so that values
		// outside 1..Count land on the first or last entry of the list.
		keyFrameIndex = Mathf.Clamp(keyFrameIndex, 1, keyFrameList.Count);
		int keyFrame = keyFrameList[keyFrameIndex -1];

		// dir is passed as the search direction to GoToAbsoluteFrame, where -1 means previous and
		// 1 means next.
		int dir = 0;
		// in case of loop animations, we need to decide if go forward or backwards
		if (this.spriteAnimation.loop)
		{
			if (this.spriteAnimation.activeFrame > keyFrame)
			{
				// Going the short way round a looping strip: with 36 sprites, active frame 30 and
				// key frame 2, dist1 is 28 and dist2 is |30 - 38| = 8, so dir becomes +1 and the
				// animation wraps forward instead of running back 28 frames.
				var dist1 = Math.Abs(this.spriteAnimation.activeFrame - keyFrame);
				var dist2 = Math.Abs(this.spriteAnimation.activeFrame - (keyFrame + this.spriteAnimation.spriteNumber));
				// Mathf.Sign returns 1 for zero, so when both ways around the loop are equally
				// long the transition runs forward.
				dir = (int)Mathf.Sign(dist1 - dist2);
			}
			else
			{
				// Mirror case with the key frame ahead: active frame 2, key frame 30 and 36
				// sprites give dist1 = 28 and dist2 = |2 - (-6)| = 8, so dir becomes -1 and the
				// animation wraps backward.
				var dist1 = Math.Abs(this.spriteAnimation.activeFrame - keyFrame);
				var dist2 = Math.Abs(this.spriteAnimation.activeFrame - (keyFrame - this.spriteAnimation.spriteNumber));
				dir = (int)Mathf.Sign(dist2 - dist1);
			}
		}
		else
		{
			// Without looping there is no wrap, so the sign of the plain difference decides. When
			// the key frame equals the active frame, Mathf.Sign(0) gives 1.
			dir = (int)Mathf.Sign(keyFrame - this.spriteAnimation.activeFrame);
		}
		GoToAbsoluteFrame(keyFrameList[keyFrameIndex -1], dir);
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		// Arrow presses, the touch gesture and frame changes are all wired here, so none of them
		// respond before Start has run.
		TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
		var arrowR = this.arrowRight.GetComponent<SolnonexButtonBase>();
		arrowR.Activate += new EventHandler<EventArgs>(OnArrowRightPress);
		var arrowL = this.arrowLeft.GetComponent<SolnonexButtonBase>();
		arrowL.Activate += new EventHandler<EventArgs>(OnArrowLeftPress);
		// The gesture component is added at runtime rather than expected on the prefab.
		var gestureController = gameObject.AddComponent<MetaGesture>();

		gestureController.TouchPointBegan += new EventHandler<MetaGestureEventArgs>(OnTouchBegan);
		gestureController.TouchPointMoved += new EventHandler<MetaGestureEventArgs>(OnTouchMoved);
		gestureController.TouchPointEnded += new EventHandler<MetaGestureEventArgs>(OnTouchEnded);
		// All frame-change and key-frame events raised by this component come from this
		// subscription to the sprite animation.
		this.spriteAnimation.changedFrameEvent += OnSpriteAnimationUpdated;
	}

	void Update()
	{

	}

	private void OnArrowLeftPress(object sender, EventArgs e)
	{
		switch(arrowsBehaviour)
		{
			case ArrowsBehaviour.FRAME:
				FrameStep(-1);
				break;
			case ArrowsBehaviour.KEYFRAME_STATIC:
				PreviousKeyFrame();
				break;
			case ArrowsBehaviour.KEYFRAME_ANIMATED:
				AnimateToPreviousKeyFrame();
				break;
		}

	}

	private void OnArrowRightPress(object sender, EventArgs e)
	{
		switch(arrowsBehaviour)
		{
			case ArrowsBehaviour.FRAME:
				FrameStep(1);
				break;
			case ArrowsBehaviour.KEYFRAME_STATIC:
				NextKeyFrame();
				break;
			case ArrowsBehaviour.KEYFRAME_ANIMATED:
				AnimateToNextKeyFrame();
				break;
		}
	}

	private void OnTouchBegan(object sender, MetaGestureEventArgs args)
	{
		// Touching the object stops a running animation, so the swipe steps frames by hand instead
		// of fighting the playback.
		if (this.spriteAnimation.isPlaying)
			this.spriteAnimation.StopAnimation();
	}

	private void OnTouchMoved(object sender, MetaGestureEventArgs args)
	{
		// wait a few time each step
		wait++;
		// Only every Nth move event turns a frame, where N = 5 * (4 - speed). With speed 1 that is
		// every 16th event; from speed 4 upward the threshold is 0 or negative, so every move
		// steps. The counter is not reset when a touch begins, so it carries over between
		// gestures.
		if(wait > 5f * (4f - speed))
		{
			int direction = 0;
			Vector2 deltaPosition = args.TouchPoint.Position - args.TouchPoint.PreviousPosition;

			switch(gestureDirection)
			{
				case Direction.HORIZONTAL:
					// Mathf.Sign returns 1 for a zero delta, so a move with no change along the
					// chosen axis still steps forward.
					direction = (int) Mathf.Sign(deltaPosition.x);
					break;
				case Direction.VERTICAL:
					direction = (int) Mathf.Sign(deltaPosition.y);
					break;
			}

			// Inverting the orientation only flips the sign, so a right swipe steps backward.
			if(invertOrientation)
				direction *= -1;

			FrameStep(direction);
			wait = 0;
		}
	}

	private void OnTouchEnded(object sender, MetaGestureEventArgs args)
	{

	}

	void OnSpriteAnimationUpdated(object sender, EventArgs e)
	{
		// The cached frame is copied from the sprite animation before any event is raised, so
		// handlers read the new value.
		activeFrame = spriteAnimation.activeFrame;

		RaiseEvent(evChangedFrame);
		RaiseEvent(changedFrameInvoker);

		// IndexOf gives the first position of the frame in the list, or -1. Adding 1 makes the
		// index 1-based, so 0 means the active frame is not a key frame.
		var keyFrameIndex = this.keyFrameList.IndexOf(activeFrame) + 1;
		if (keyFrameIndex > 0)
		{
			activeKeyFrame = keyFrameIndex;

			// The per-key-frame event name is rebuilt from the zero-based index, giving "Reached
			// Key Frame #n" with n matching keyFrameIndex. This matches the names registered in
			// eventsList.
			RaiseEvent(GetEventName(keyFrameIndex - 1));
			RaiseEvent(reachedKeyFrameInvoker);
		}
	}

	private void FrameStep(int inc)
	{
		// Frame stepping, wrapping and range handling are left to the sprite animation.
		this.spriteAnimation.FrameStep(inc);
	}

	/// <summary>
	/// This method search for the frame indicated in the specified direction and makes it visible.
	/// </summary>
	/// <param name="frame">the number of the target frame.</param>
	/// <param name="dir">the search next frame direction (0: next, -1: previous, 1: next).</param>
	public void GoToAbsoluteFrame(int frame, int dir = 0)
	{
		this.spriteAnimation.GoToAbsoluteFrame(frame, dir);
	}
	/// <summary>
	/// This method construct a string using &quot;Reached Key Frame&quot; with indicated value.
	/// </summary>
	/// <param name="i">the zero based index of the key frame.</param>
	private string GetEventName(int i)
	{
		// Names are 1-based: index 0 yields "Reached Key Frame #1".
		return string.Concat(evReachedKeyFrame, " #", i+1);
	}
	/// <summary>
	/// This method construct a string using &quot;JumpToKeyFrame&quot; with indicated value.
	/// </summary>
	/// <param name="i">the zero based index of the key frame.</param>
	private string GetActionName(int i)
	{
		// Names are 1-based: index 0 yields "Jump to Key Frame #1".
		return string.Concat(acJumpToKeyFrame, " #", i+1);
	}
	/// <summary>
	/// This method changes the arrows positions on VRobjects.
	/// </summary>
	private void UpdateArrows()
	{
		var leftModifier = Vector3.zero;
		var rightModifier = Vector3.zero;
		var leftPos = Vector3.zero;
		var rightPos = Vector3.zero;
		var p = arrowsPosition;

		// The arrows sit symmetrically about the centre: x = 200 puts the left arrow at -100 and
		// the right arrow at +100, both at height y.
		leftModifier.x = -(p.x / 2);
		leftModifier.y = arrowsPosition.y;
		// z = -10 places the arrows in front of the sprite plane.
		leftPos = new Vector3(leftModifier.x, leftModifier.y, -10);
		rightPos = new Vector3(-leftModifier.x, leftModifier.y, -10);
		arrowLeft.transform.localPosition = leftPos;
		arrowRight.transform.localPosition = rightPos;
	}
	/// <summary>
	/// This method applies the default <c>Component</c> values.
	/// </summary>
	public override void Reset()
	{
		// The sprite animation is reset before the collider is sized, because the collider size is
		// taken from its main image.
		base.Reset();
		this.spriteAnimation.Reset();
		UpdateCollider();
		// Grouped components use the mask effect and are clipped by the first group's MaskWindow.
		this.arrowLeft.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.ALPHA);
		this.arrowRight.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.ALPHA);
		if (isGrouped)
		{
			this.arrowLeft.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
			this.arrowRight.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
		}
		// The arrows are reset after their effects and mask are set.
		this.arrowLeft.Reset();
		this.arrowRight.Reset();

		// Re-applies the stored arrow offsets after the reset.
		UpdateArrows();
	}

	/// <summary>
	/// This property gets the user visible name for this component.
	/// </summary>
	/// <value><c>string</c> that will be used while preview.</value>
	public override string name { get{ return "VR Object";} }

	/// <summary>
	/// This method sets the component initial internal values. In addition to <c>Components.Reset</c>
	/// we load values for sprites in sprite animation component
	/// </summary>
	public override void OnInstantiate()
	{
		base.OnInstantiate();
		this.spriteAnimation.OnInstantiate();
		// Restricts the sprite animation as soon as its own instantiation has run.
		this.spriteAnimation.isRestrict = true;
		this.arrowLeft.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.ALPHA);
		this.arrowRight.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.ALPHA);
		if (isGrouped)
		{
			this.arrowLeft.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
			this.arrowRight.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
		}
		this.arrowLeft.Reset();
		this.arrowRight.Reset();
	}

	/// <summary>
	/// This method is used by Accessibility properties to get current texture to talk
	/// </summary>
	/// <returns><c>Texture</c> that represents the current texture of the component</returns>
	public override Texture GetMainTexture()
	{
		return this.spriteAnimation.mainImage.texture;
	}
	/// <summary>
	/// This method gets the main collider of the component
	/// </summary>
	/// <returns><c>BoxCollider</c></returns>
	public override BoxCollider GetMainCollider()
	{
		return this.gameObject.GetComponent<Collider>() as BoxCollider;
	}
	/// <summary>
	/// Gets the main size of the component
	/// </summary>
	public override Vector2 GetMainSize()
	{
		return spriteAnimation.mainImage.currentSize;
	}

	/// <summary>
	/// This method is called at last phase of component instantiation wizard process
	/// </summary>
	public override void OnRevert()
	{
		this.spriteAnimation.OnRevert();
	}

	/// <summary>
	/// This method is called after cluster all like buttons componentes have done
	/// </summary>
	public override void OnCluster()
	{
		this.spriteAnimation.OnCluster();
	}
	/// <summary>
	/// Calculates the collider size for VRObjectComponent
	/// </summary>
	public override void UpdateCollider()
	{
		var thisCollider = this.gameObject.GetComponent<Collider>() as BoxCollider;
		// The box collider follows the current sprite size scaled by colliderScale. Depth is fixed
		// at 1.
		thisCollider.size = new Vector3(this.spriteAnimation.mainImage.currentSize.x * this.colliderScale.x, this.spriteAnimation.mainImage.currentSize.y * this.colliderScale.y, 1);
		this.spriteAnimation.UpdateCollider();
	}
	/// <summary>
	/// This method set the colliders as a whole
	/// </summary>
	protected override void HideColliders_Child()
	{
		// The sprite takes this component's own touchable flag.
		this.spriteAnimation.touchableSelf = this.touchableSelf;
		// The arrows accept touches only when the hierarchy is touchable and the buttons are
		// shown.
		this.arrowLeft.GetComponent<Collider>().enabled = this.touchableInHierarchy && showButtons;
		this.arrowRight.GetComponent<Collider>().enabled = this.touchableInHierarchy && showButtons;
	}

	/// <summary>
	/// This method set the invisible value to all meshes and colliders as a whole
	/// </summary>
	protected override void HideMeshes()
	{
		// Hiding the component hides the sprite. The arrows also need showButtons to be true.
		this.spriteAnimation.visibleSelf = this.visibleInHierarchy;
		this.arrowLeft.GetComponent<Renderer>().enabled = this.visibleInHierarchy && showButtons;
		this.arrowRight.GetComponent<Renderer>().enabled = this.visibleInHierarchy && showButtons;
	}

	public override Dictionary<string, Action> actionsList 
	{
		get 
		{
			// The dictionary is built once and cached. Setting arraySize clears the cache so the
			// per-key-frame actions are rebuilt on the next read.
			if (this._actionsList == null)
			{
				this._actionsList = new Dictionary<string, Action>(base.actionsList);

				this._actionsList.Add(playAnimationActionName, PlayAnimation);
				this._actionsList.Add(stopAnimationActionName, StopAnimation);
				this._actionsList.Add(resetAnimationActionName, ResetAnimation);
				this._actionsList.Add(nextKeyFrameActionName, NextKeyFrame);
				this._actionsList.Add(previousKeyFrameActionName, PreviousKeyFrame);
				this._actionsList.Add(nextKeyFrameAnimatedActionName, AnimateToNextKeyFrame);
				this._actionsList.Add(previousKeyFrameAnimatedActionName, AnimateToPreviousKeyFrame);
				// The old misspelled keys stay for triggers saved with them.
				this._actionsList.Add("Animte to Next Key Frame", AnimateToNextKeyFrame);
				this._actionsList.Add("nimate to Previous Key Frame", AnimateToPreviousKeyFrame);

				// One jump action is registered per key frame, named from its position in the
				// list.
				for (var i = 0; i < this.keyFrameList.Count; i++)
				{
					// A fresh local is copied each iteration because the lambda would otherwise
					// capture the shared loop variable and every action would jump to the last
					// index.
					var index = i + 1;
					this._actionsList.Add(GetActionName(i), () => {JumpToKeyFrame(index);});
				}
			}
			return this._actionsList;
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList 
	{
		get 
		{
			// The dictionary is built once and cached. The per-key-frame entries reflect
			// keyFrameList at the time of the first read.
			if (this._eventsList == null)
			{
				this._eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);

				// Entries hold no handler. Only the names are listed so they can be chosen when
				// authoring a page.
				this._eventsList.Add(evChangedFrame, null);

				for (var i = 0; i < this.keyFrameList.Count; i++)
				{
					this._eventsList.Add(GetEventName(i), null);
				}
			}
			return this._eventsList;
		}
	}
}
