/*
 * Hosts one child component inside a Unity ScrollRect and keeps the scroll frame, mask, collider
 * and scrollbars in step with a set of serialized properties. SetObject puts the child under a
 * wrapper RectTransform in the viewport, and that wrapper becomes the ScrollRect content. Most
 * property setters store their value and then call UpdateSroll, UpdateMask or UpdateBaseObject,
 * which copy the stored values onto the ScrollRect, the MaskWindow, mainRect and the content size.
 * Zoom changes the content's localScale, either from a normalized 0..1 value or from a two-finger
 * pinch handled in Update. Panning to a point is tweened with iTween after the target is clamped
 * to the content bounds. Touch and visibility state reach the child and the scrollbars through the
 * HideColliders_Child and HideMeshes overrides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollComponent : BaseComponent 
{
	public RectTransform 	componentParentPanelPrefab;
	
	/// <summary>
	/// Visible scroll frame: UpdateSroll sizes it to rollSize, and ContainsPoint and ValidatePoint
	/// treat its sizeDelta as the size of the view.
	/// </summary>
	public RectTransform 	mainRect;
	/// <summary>
	/// Parent of the content wrapper; UpdateSroll stretches it to fill its anchors.
	/// </summary>
	public RectTransform 	viewport;
	public ScrollRect 		scrollRect;

	/// <summary>
	/// Looked up with GetComponent on every access and never cached. UpdateSroll and
	/// HideColliders_Child write to it without a null check.
	/// </summary>
	public BoxCollider		boxCollider { get { return gameObject.GetComponent<BoxCollider> (); } }

	/// <summary>
	/// Looked up on every access; UpdateMask does nothing while this object has no MaskWindow.
	/// </summary>
	MaskWindow				rollMask { get { return gameObject.GetComponent<MaskWindow> (); } }

	[SerializeField][HideInInspector] 
	private BaseComponent	_baseObject;
	[SerializeField][HideInInspector] 
	private RectTransform	content;
	[SerializeField][HideInInspector] 
	private float			_zoom;
	private const string 	baseObjectPropertyName 					= "Base Object";
	private const string 	baseObjectPropertyDesc 					= "Description for the <b>Base Object</b> property.";
	[SuperTriggerProperty("Base Object", "Description for the <b>Base Object</b> property.")]
	public BaseComponent	baseObject {
		// When the field is empty but the content wrapper still has a BaseComponent on itself or
		// below it (inactive ones included), the first one found becomes the child, and
		// scrollRect.content is rebound to the wrapper. Reading this property can therefore change
		// the ScrollRect's content.
		get {
			if (_baseObject == null && content != null && content.GetComponentsInChildren<BaseComponent>(true).Length > 0) {
				scrollRect.content = content;
				_baseObject = content.GetComponentsInChildren<BaseComponent>(true)[0];
			}
			return _baseObject;
		}
		set {
			// Only stores the value; nothing is resized until one of the Update methods runs.
			_baseObject = value;
		}
	}
	[SerializeField][HideInInspector]
	private Vector2 _rollSize = new Vector2 (300, 300);
	private const string 	rollSizePropertyName 					= "Roll Size";
	private const string 	rollSizePropertyDesc 					= "Description for the <b>Roll Size</b> property.";
	[SuperTriggerProperty("Roll Size", "Description for the <b>Roll Size</b> property.")]
	public Vector2 rollSize {
		get { 
			return _rollSize;
		}
		// UpdateMask refits the content through UpdateBaseObject, then UpdateSroll resizes
		// mainRect and the collider. UpdateSroll changes nothing while baseObject is null.
		set { 
			_rollSize = value;
			UpdateMask ();
			UpdateSroll ();
		}
	}

	[SerializeField][HideInInspector]
	private int _scrollBehaviour = (int)ScrollBehaviour.BOTH;
	private const string 	scrollBehaviourPropertyName 			= "Scroll Behaviour";
	private const string 	scrollBehaviourPropertyDesc 			= "0 - ZOOM_ONLY ; 1 - PAN_ONLY ; 2 - BOTH";
	[SuperTriggerProperty("Scroll Behaviour", "0 - ZOOM_ONLY ; 1 - PAN_ONLY ; 2 - BOTH")]
	public int scrollBehaviour {
		get { 
			return _scrollBehaviour;
		}
		// The int is cast to ScrollBehaviour; a value outside 0..2 is stored but leaves enableZoom
		// and panEnabled as they were. For example, 1 gives PAN_ONLY: zoom off, pan on. The
		// panEnabled setter then refreshes whether the ScrollRect is enabled.
		set {
			_scrollBehaviour = value;
			UpdateSroll();
			switch ((ScrollBehaviour)value) {
				case ScrollBehaviour.PAN_ONLY:
					enableZoom = false;
					panEnabled = true;
					break;
				case ScrollBehaviour.ZOOM_ONLY:
					enableZoom = true;
					panEnabled = false;
					break;
				case ScrollBehaviour.BOTH:
					enableZoom = true;
					panEnabled = true;
					break;
			}
		}
	}
	[SerializeField][HideInInspector]
	private Pan _pan = Pan.Y_AXIS;
	private const string 	panPropertyName 						= "Pan";
	private const string 	panPropertyDesc 						= "Description for the <b>Pan</b> property.";
	[SuperTriggerProperty("Pan", "Description for the <b>Pan</b> property.")]
	public Pan pan {
		get { 
			return _pan;
		}
		
		// Chooses which ScrollRect axes UpdateSroll enables.
		set { 
			_pan = value;
			UpdateSroll ();
		}
	}

	/// <summary>
	/// In UpdateSroll, X_AXIS enables horizontal scrolling only, Y_AXIS vertical only, and
	/// AXIS_BOTH both.
	/// </summary>
	public enum Pan
	{
		X_AXIS,
		Y_AXIS,
		AXIS_BOTH,
	}

	/// <summary>
	/// The order gives 0, 1 and 2, the int values that scrollBehaviour and SetBehaviour accept.
	/// </summary>
	public enum ScrollBehaviour
	{
		ZOOM_ONLY,
		PAN_ONLY,
		BOTH,
	}

	[SerializeField][HideInInspector]
	private ScrollRect.MovementType _movementType = ScrollRect.MovementType.Clamped;
	private const string 	movementTypePropertyName 				= "Movement Type";
	private const string 	movementTypePropertyDesc 				= "Description for the <b>Movement Type</b> property.";
	[SuperTriggerProperty("Movement Type", "Description for the <b>Movement Type</b> property.")]
	public ScrollRect.MovementType movementType {
		get {
			return _movementType;
		}
		// Like the other ScrollRect settings below, this one reaches the ScrollRect only through
		// UpdateSroll, so it has no effect while baseObject is null.
		set {
			_movementType = value;
			UpdateSroll();
		}
	}
	[SerializeField][HideInInspector]
	private float _elasticity = 0.1f;
	private const string 	elasticityPropertyName 					= "Elasticity";
	private const string 	elasticityPropertyDesc 					= "Description for the <b>Elasticity</b> property.";
	[SuperTriggerProperty("Elasticity", "Description for the <b>Elasticity</b> property.")]
	public float elasticity {
		get { 
			return _elasticity;
		}
		
		set { 
			_elasticity = value;
			UpdateSroll ();
		}
	}
	[SerializeField][HideInInspector]
	private float _decelarationRate = 0.135f;
	private const string 	decelarationRatePropertyName 			= "Decelaration Rate";
	private const string 	decelarationRatePropertyDesc 			= "Description for the <b>Decelaration Rate</b> property.";
	[SuperTriggerProperty("Decelaration Rate", "Description for the <b>Decelaration Rate</b> property.")]
	public float decelarationRate {
		get { 
			return _decelarationRate;
		}
		
		set { 
			_decelarationRate = value;
			UpdateSroll ();
		}
	}
	[SerializeField][HideInInspector]
	private float _scrollSensitivity = 1f;
	private const string 	scrollSensitivityPropertyName 			= "Scroll Sensitivity";
	private const string 	scrollSensitivityPropertyDesc 			= "Description for the <b>Scroll Sensitivity</b> property.";
	[SuperTriggerProperty("Scroll Sensitivity", "Description for the <b>Scroll Sensitivity</b> property.")]
	public float scrollSensitivity {
		get { 
			return _scrollSensitivity;
		}
		
		set { 
			_scrollSensitivity = value;
			UpdateSroll ();
		}
	}
	[SerializeField][HideInInspector]
	private float _zoomSensitivity = 0.05f;
	[SuperTriggerProperty("Zoom Sensitivity", "Description for the <b>Zoom Sensitivity</b> property.")]
	public float zoomSensitivity {
		get { 
			return _zoomSensitivity;
		}
		// Has no UpdateSroll call because Update reads it every frame. It multiplies the change in
		// finger distance: fingers spreading by 20 pixels at 0.05 add 1.0 to the scale.
		set { 
			_zoomSensitivity = value;
		}
	}
	[SerializeField][HideInInspector]
	private bool _inertia = false;
	private const string 	inertiaPropertyName 					= "Inertia";
	private const string 	inertiaPropertyDesc 					= "Description for the <b>Inertia</b> property.";
	[SuperTriggerProperty("Inertia", "Description for the <b>Inertia</b> property.")]
	public bool inertia {
		get { 
			return _inertia;
		}
		
		set { 
			_inertia = value;
			UpdateSroll ();
		}
	}
	[SerializeField][HideInInspector]
	private float _minimumScale = 1;
	[SuperTriggerProperty("Minimum scale", "Description for the <b>Minimum scale</b> property.")]
	public float minimumScale {
		get { 
			return _minimumScale;
		}
		// Pinch zoom never goes below this scale, and it is also the scale that zoom 0 gives. The
		// pinch applies no upper limit.
		set { 
			_minimumScale = value;
		}
	}
	[SerializeField][HideInInspector]
	private float _maximumScale = 8;
	[SuperTriggerProperty("Maximum Scale", "Description for the <b>Maximum Scale</b> property.")]
	public float maximumScale {
		get { 
			return _maximumScale;
		}
		// The scale that zoom 1 gives; the pinch code divides by maximumScale minus minimumScale
		// to turn a scale back into _zoom.
		set { 
			_maximumScale = value;
		}
	}
	[SerializeField][HideInInspector]
	private bool _disableMask = false;
	private const string 	disableMaskPropertyName 				= "Disable Mask";
	private const string 	disableMaskPropertyDesc 				= "Description for the <b>Disable Mask</b> property.";
	[SuperTriggerProperty("Disable Mask", "Description for the <b>Disable Mask</b> property.")]
	public bool disableMask {
		get {
			return _disableMask; 
		}
		set {
			// Acts only when the value changes. Turning it on saves rollSize into currentSize and
			// then grows the frame to 2.5 times the child's size, so 200x100 becomes 500x250;
			// baseObject must be set for this. Turning it off restores the saved size.
			if (value != _disableMask) {
				if (value) {
					currentSize = rollSize;
					// The saved position has its z forced to -20, and this setter never reads
					// currentPosition back.
					currentPosition = mainRect.localPosition;
					currentPosition.z = -20;
					var size = baseObject.GetMainSize();
					rollSize = new Vector2((size.x * 2.5f), (size.y * 2.5f));
				} else {
					rollSize = new Vector2(currentSize.x, currentSize.y);
				}
			}
			_disableMask = value;
		}
	}
	[SerializeField][HideInInspector]
	private Vector2 _softness = new Vector2 (20, 20);
	private const string 	softnessPropertyName 					= "Softness";
	private const string 	softnessPropertyDesc 					= "Description for the <b>Softness</b> property.";
	[SuperTriggerProperty("Softness", "Description for the <b>Softness</b> property.")]
	public Vector2 softness {
		get { 
			return _softness;
		}
		// Negative components are clamped to zero, so (-5, 10) is stored as (0, 10).
		set {
			_softness = new Vector2 (Mathf.Max (value.x, 0), Mathf.Max (value.y, 0));
			UpdateMask ();
		}
	}

	[SerializeField][HideInInspector]
	private bool _enableZoom = true;
	private const string 	enableZoomPropertyName 					= "Enable Zoom";
	private const string 	enableZoomPropertyDesc 					= "Description for the <b>Enable Zoom</b> property.";
	[SuperTriggerProperty("Enable Zoom", "Description for the <b>Enable Zoom</b> property.")]
	public bool enableZoom {
		get {
			return _enableZoom;
		}
		// Only Update reads this, as a guard on pinch zoom.
		set {
			_enableZoom = value;
		}
	}

	[SerializeField][HideInInspector]
	private bool _panEnabled = true;
	private const string 	panEnabledPropertyName 					= "Pan Enabled";
	private const string 	panEnabledPropertyDesc 					= "Description for the <b>Pan Enabled</b> property.";
	[SuperTriggerProperty("Pan Enabled", "Description for the <b>Pan Enabled</b> property.")]
	public bool panEnabled {
		get {
			return _panEnabled;
		}
		// The refresh keeps scrollRect.enabled equal to touchableInHierarchy && panEnabled.
		set {
			_panEnabled = value;
			UpdateScrollRectStatus();
		}
	}

	[SerializeField][HideInInspector]
	private Vector2 currentSize = new Vector2(300, 300);
	[SerializeField][HideInInspector]
	private Vector3 currentPosition = new Vector3();

	private const string 	scrollbarTogglePropertyName 			= "Scrollbar Toggle";
	private const string 	scrollbarTogglePropertyDesc 			= "Description for the <b>Scrollbar Toggle</b> property.";
	[HideInInspector]
	[SerializeField] 
	private int 			_scrollbarToggle;
	[SuperTriggerProperty(scrollbarTogglePropertyName, scrollbarTogglePropertyDesc)]
	public int scrollbarToggle {
		get {
			return _scrollbarToggle;
		}
		// 1 shows only the vertical scrollbar, 2 only the horizontal one, 3 both, and any other
		// value hides both. Both scrollbars must be assigned.
		set {
			_scrollbarToggle = value;	

			switch (_scrollbarToggle) {	
				case 1:
					scrollRect.verticalScrollbar.gameObject.SetActive(true);
					scrollRect.horizontalScrollbar.gameObject.SetActive(false);
					break;
				case 2:
					scrollRect.verticalScrollbar.gameObject.SetActive(false);
					scrollRect.horizontalScrollbar.gameObject.SetActive(true);
					break;
				case 3:
					scrollRect.verticalScrollbar.gameObject.SetActive(true);
					scrollRect.horizontalScrollbar.gameObject.SetActive(true);
					break;
				default:
					scrollRect.verticalScrollbar.gameObject.SetActive(false);
					scrollRect.horizontalScrollbar.gameObject.SetActive(false);
					break;
			}
		}
	}
	
	private const string 	zoomSensitivityPropertyName 			= "Zoom Sensitivity";
	private const string 	zoomSensitivityPropertyDesc 			= "Description for the <b>Zoom Sensitivity</b> property.";
	
	private const string 	minimumScalePropertyName 				= "Minimum scale";
	private const string 	minimumScalePropertyDesc 				= "Description for the <b>Minimum scale</b> property.";
	
	private const string 	maximumScalePropertyName 				= "Maximum Scale";
	private const string 	maximumScalePropertyDesc 				= "Description for the <b>Maximum Scale</b> property.";
	
	private const string 	scrollbarBackgroundPropertyName 		= "Scrollbar Background";
	private const string 	scrollbarBackgroundPropertyDesc 		= "Description for the <b>Scrollbar Background</b> property.";
	[SuperTriggerProperty(scrollbarBackgroundPropertyName, scrollbarBackgroundPropertyDesc)]
	public Sprite scrollbarBackground {
		get {
			return scrollRect.verticalScrollbar.GetComponent<Image>().sprite;
		}
		set {
			scrollRect.verticalScrollbar.GetComponent<Image>().sprite = value;
			scrollRect.horizontalScrollbar.GetComponent<Image>().sprite = value;
		}
	}

	private const string 	scrollbarHandlePropertyName 			= "Scrollbar Handle";
	private const string 	scrollbarHandlePropertyDesc 			= "Description for the <b>Scrollbar Handle</b> property.";
	[SuperTriggerProperty(scrollbarHandlePropertyName, scrollbarHandlePropertyDesc)]
	public Sprite scrollbarHandle {
		get {
			return scrollRect.verticalScrollbar.image.sprite;
		}
		set {
			scrollRect.verticalScrollbar.image.sprite = value;
			scrollRect.horizontalScrollbar.image.sprite = value;
		}
	}
	
	private const string	 scrollbarNormalColorPropertyName 		= "Scrollbar Normal Color";
	private const string	 scrollbarNormalColorPropertyDesc 		= "Description for the <b>Scrollbar Normal Color</b> property.";
	[SuperTriggerProperty(scrollbarNormalColorPropertyName, scrollbarNormalColorPropertyDesc)]
	public Color scrollbarNormalColor {
		get {
			return scrollRect.verticalScrollbar.colors.normalColor;
		}
		// ColorBlock is a struct, so each scrollbar's block is copied, edited and assigned back;
		// editing colors in place would not change the scrollbar. The getter reads the vertical
		// scrollbar only.
		set {
			ColorBlock colorBlock = scrollRect.verticalScrollbar.colors;
			colorBlock.normalColor = value;
			
			scrollRect.verticalScrollbar.colors = colorBlock;
			
			colorBlock = scrollRect.horizontalScrollbar.colors;
			colorBlock.normalColor = value;
			
			scrollRect.horizontalScrollbar.colors = colorBlock;
		}
	}

	private const string	 scrollbarHighlightedColorPropertyName 	= "Scrollbar Highlighted Color";
	private const string	 scrollbarHighlightedColorPropertyDesc 	= "Description for the <b>Scrollbar Highlighted Color</b> property.";
	[SuperTriggerProperty(scrollbarHighlightedColorPropertyName, scrollbarHighlightedColorPropertyDesc)]
	public Color scrollbarHighlightedColor {
		get {
			return scrollRect.verticalScrollbar.colors.highlightedColor;
		}
		set {
			ColorBlock colorBlock = scrollRect.verticalScrollbar.colors;
			colorBlock.highlightedColor = value;
			
			scrollRect.verticalScrollbar.colors = colorBlock;
			
			colorBlock = scrollRect.horizontalScrollbar.colors;
			colorBlock.highlightedColor = value;
			
			scrollRect.horizontalScrollbar.colors = colorBlock;
		}
	}
	
	private const string	 scrollbarPressedColorPropertyName 		= "Scrollbar Color Multiplier";
	private const string	 scrollbarPressedColorPropertyDesc 		= "Description for the <b>Scrollbar Color Multiplier</b> property.";
	[SuperTriggerProperty(scrollbarPressedColorPropertyName, scrollbarPressedColorPropertyDesc)]
	public Color scrollbarPressedColor {
		get {
			return scrollRect.verticalScrollbar.colors.pressedColor;
		}
		set {
			ColorBlock colorBlock = scrollRect.verticalScrollbar.colors;
			colorBlock.pressedColor = value;
			
			scrollRect.verticalScrollbar.colors = colorBlock;
			
			colorBlock = scrollRect.horizontalScrollbar.colors;
			colorBlock.pressedColor = value;
			
			scrollRect.horizontalScrollbar.colors = colorBlock;
		}
	}
	
	private const string 	scrollbarColorMultiplierPropertyName 	= "Scrollbar Color Multiplier";
	private const string 	scrollbarColorMultiplierPropertyDesc 	= "Description for the <b>Scrollbar Color Multiplier</b> property.";
	[SuperTriggerProperty(scrollbarColorMultiplierPropertyName, scrollbarColorMultiplierPropertyDesc)]
	public float scrollbarColorMultiplier {
		get {
			return scrollRect.verticalScrollbar.colors.colorMultiplier;
		}
		// Only the vertical scrollbar's multiplier is written here.
		set {
			ColorBlock colorBlock = scrollRect.verticalScrollbar.colors;
			colorBlock.colorMultiplier = value;
			
			scrollRect.verticalScrollbar.colors = colorBlock;		
		}
	}

	[SuperTriggerProperty(scrollbarColorMultiplierPropertyName, scrollbarColorMultiplierPropertyDesc)]
	public float zoom {
		get {
			return _zoom;
		}
		// Maps value linearly onto the scale range: with min 1 and max 8, a value of 0.5 gives a
		// scale of 4.5. The content position is first divided by the old lossyScale and afterwards
		// multiplied by the new one, so the offset grows with the zoom before ValidatePoint clamps
		// it to the bounds. This setter does no range check; SetZoom does one.
		set {
			_zoom = value;
			// Stops any MoveToPoint tween so it cannot overwrite the position set below.
			iTween.Stop(scrollRect.content.gameObject);
			var contentLocalPosition = Vector2.Scale(scrollRect.content.anchoredPosition, new Vector2(1 / scrollRect.content.transform.lossyScale.x, 1 / scrollRect.content.transform.lossyScale.y));
			var newScale = (_maximumScale - _minimumScale) * value + _minimumScale;
			
			scrollRect.content.transform.localScale = new Vector3 (newScale, newScale, 1);
			
			// The negation here pairs with the one at the start of ValidatePoint; z is kept from
			// the current content position.
			var pos = (Vector3)ValidatePoint(Vector2.Scale(-contentLocalPosition, scrollRect.content.transform.lossyScale));
			pos.z = scrollRect.content.transform.localPosition.z;
			scrollRect.content.transform.localPosition = pos;
		}
	}

	[SerializeField][HideInInspector]
	private int _scrollbarVisibility;
	private const string 	scrollbarVisibilityPropertyName 			= "Scrollbar Visibility";
	private const string 	scrollbarVisibilityPropertyDesc 			= "Description for the <b>Scrollbar Visibility</b> property.";
	[SuperTriggerProperty(scrollbarVisibilityPropertyName, scrollbarVisibilityPropertyDesc)]
	public int scrollbarVisibility {
		get {
			return _scrollbarVisibility;
		}
		set {
			// Stored only; nothing in this class reads it.
			_scrollbarVisibility = value;
		}
	}

	/// <summary>
	/// Target of the last MoveToPoint call, kept to decide whether a running tween must be stopped.
	/// </summary>
	private Vector3 			lastMovedPosition = Vector3.zero;

	private const string 	moveToPointActionName 					= "Move to Point";
    private const string 	moveToPointActionDesc 					= "Description for the <b>Move to Point</b> action.";
	[SuperTriggerAction(moveToPointActionName, moveToPointActionDesc)]
	public void MoveToPoint (Vector2 point) {
		Vector2 p2 = ValidatePoint(Vector2.Scale(point,  (Vector2)this.scrollRect.content.transform.lossyScale));
		Vector3 p3 = new Vector3(p2.x, p2.y, scrollRect.content.transform.localPosition.z);
		
		if (Vector2.Distance((Vector2)lastMovedPosition,(Vector2)p3) > 30)
			iTween.Stop(scrollRect.content.gameObject);
		
		lastMovedPosition = p3;
		
		Hashtable args = new Hashtable();
		args.Add("position", p3);
		args.Add("islocal", true);
		args.Add("time", 0.15f);
		iTween.MoveTo(scrollRect.content.gameObject, args);
	}
	
	/// <summary>
	/// Negates the point because the content moves opposite to the spot being viewed. Each axis is
	/// limited to half the scaled content size minus half the frame, and the frame's half size is
	/// then added with y negated. Example: content 1000 wide at scale 1 with a 300-wide frame; x =
	/// 600 becomes -600, which exceeds 500 - 150, so it is clamped to -350 and then shifted to
	/// -200.
	/// </summary>
	Vector2 ValidatePoint (Vector2 point) {
		point = point * -1;
		var validatedPoint = point;
		var invertedDim 	= Vector2.Scale(this.scrollRect.content.sizeDelta / 2, (Vector2)this.scrollRect.content.transform.lossyScale);
		
		if (Mathf.Abs(point.x) + mainRect.sizeDelta.x / 2 > invertedDim.x) {
			validatedPoint.x = Mathf.Sign(point.x) * (invertedDim.x - mainRect.sizeDelta.x / 2);
		}
		
		if (Mathf.Abs(point.y) + mainRect.sizeDelta.y / 2 > invertedDim.y) {
			validatedPoint.y = Mathf.Sign(point.y) * (invertedDim.y - mainRect.sizeDelta.y / 2);
		}
		
		return validatedPoint + new Vector2(mainRect.sizeDelta.x / 2, -mainRect.sizeDelta.y / 2);
	}
	
	/// <summary>
	/// Converting through Vector2 sets the content's local z to 0.
	/// </summary>
	public void MoveFunction(Vector3 newValue)
	{
		this.scrollRect.content.transform.localPosition = new Vector2(newValue.x, newValue.y);
	}
	
	private const string 	dragToRigthActionName 	= "Drag to Rigth";
	private const string 	dragToRigthActionDesc 	= "Description for the <b>Drag to Rigth</b> action.";
	[SuperTriggerAction(dragToRigthActionName, dragToRigthActionDesc)]
	public void DragToRigth () {
		scrollRect.horizontalNormalizedPosition = 1;
	}
	
	private const string 	dragToLeftActionName 	= "Drag to Left";
	private const string 	dragToLeftActionDesc 	= "Description for the <b>Drag to Left</b> action.";
	[SuperTriggerAction(dragToLeftActionName, dragToLeftActionDesc)]
	public void DragToLeft () {
		scrollRect.horizontalNormalizedPosition = 0;
	}

	private const string 	dragToUpActionName 		= "Drag to Up";
	private const string 	dragToUpActionDesc 		= "Description for the <b>Drag to Up</b> action.";
	[SuperTriggerAction(dragToUpActionName, dragToUpActionDesc)]
	public void DragToUp () {
		scrollRect.verticalNormalizedPosition = 1;
	}

	private const string 	dragToDownActionName 	= "Drag to Down";
	private const string 	dragToDownActionDesc 	= "Description for the <b>Drag to Down</b> action.";
	[SuperTriggerAction(dragToDownActionName, dragToDownActionDesc)]
	public void DragToDown () {
		scrollRect.verticalNormalizedPosition = 0;
	}

	private const string 	setZoomActionName 	= "Set Zoom";
	private const string 	setZoomActionDesc 	= "Set scroll zoom. Value must be between 0 and 1";
	[SuperTriggerAction(setZoomActionName, setZoomActionDesc)]
	public void SetZoom (float value) 
	{
		// The range check includes both ends; a value outside it is logged, with the value added
		// to the translated prefix, and the zoom does not change.
		if (value >= 0 && value <= 1)
			zoom = value;
		else
			UnifyDebugger.LogError(TextManager.GetText("Set Zoom received a value different than the 0-1 interval. Value: ") + value);
	}

	private const string 	setBehaviourActionName 	= "Set Behaviour";
	private const string 	setBehaviourActionDesc 	= "0 - ZOOM_ONLY ; 1 - PAN_ONLY ; 2 - BOTH";
	[SuperTriggerAction(setBehaviourActionName, setBehaviourActionDesc)]
	public void SetBehaviour (int value) 
	{
		// The setter does the behaviour switch and the pan refresh.
		scrollBehaviour = value;
	}

	private const string 	enableZoomActionName 	= "Enable Zoom";
	private const string 	enableZoomActionDesc 	= "Description for the <b>Enable Zoom</b> action.";
	[SuperTriggerAction(enableZoomActionName, enableZoomActionDesc)]
	public void EnableZoom () {
		enableZoom = true;
	}
	
	private const string 	disableZoomActionName 	= "Disable Zoom";
	private const string 	disableZoomActionDesc 	= "Description for the <b>Disable Zoom</b> action.";
	[SuperTriggerAction(disableZoomActionName, disableZoomActionDesc)]
	public void DisableZoom () {
		enableZoom = false;
	}

	private const string 	enablePanActionName 	= "Enable Pan";
	private const string 	enablePanActionDesc 	= "Description for the <b>Enable Pan</b> action.";
	[SuperTriggerAction(enablePanActionName, enablePanActionDesc)]
	public void EnablePan () {
		panEnabled = true;
	}
	
	private const string 	disablePanActionName 		= "Disable Pan";
	private const string 	disablePanActionDesc 		= "Description for the <b>Disable Pan</b> action.";
	[SuperTriggerAction(disablePanActionName, disablePanActionDesc)]
	public void DisablePan () {
		panEnabled = false;
	}

	/// <summary>
	/// Each event below has a private delegate with custom add/remove accessors and a public name
	/// string that matches its SuperTrigger event name.
	/// </summary>
	private System.EventHandler<System.EventArgs> 				onTouchInvoker;
	public static readonly string 						 		evOnTouch = "On Touch";
	
	private const string 	onTouchEventName 			= "On Touch";
	private const string 	onTouchEventDesc 			= "Description for the <b>On Touch</b> event.";
	[SuperTriggerEvent(onTouchEventName, onTouchEventDesc)]
	public event System.EventHandler<System.EventArgs> onTouchEvent {
		add { onTouchInvoker += value; }
		remove { onTouchInvoker -= value; }
	}
	
	public void OnTouch () 
	{
		// Raises the event both by its name and through the delegate, in that order; OnBeginDrag
		// and OnRelease follow the same pattern.
		RaiseEvent(evOnTouch);
		RaiseEvent(this.onTouchInvoker);
	}

	private System.EventHandler<System.EventArgs> 				beginDragInvoker;
	public static readonly string 						 		evBeginDrag = "Drag Began";
	
	private const string 	beginDragEventName 			= "Drag Began";
	private const string 	beginDragEventDesc 			= "Description for the <b>Drag Began</b> event.";
	[SuperTriggerEvent(beginDragEventName, beginDragEventDesc)]
	public event System.EventHandler<System.EventArgs> beginDragEvent {
		add { beginDragInvoker += value; }
		remove { beginDragInvoker -= value; }
	} 
	
	public void OnBeginDrag () 
	{
		RaiseEvent(evBeginDrag);
		RaiseEvent(this.beginDragInvoker);
	}

	private System.EventHandler<System.EventArgs> 				onReleaseInvoker;
	public static readonly string 						 		evOnRelease = "On Release";
	
	private const string 	onReleaseEventName 			= "On Release";
	private const string 	onReleaseEventDesc 			= "Description for the <b>On Release</b> event.";
	[SuperTriggerEvent(onReleaseEventName, onReleaseEventDesc)]
	public event System.EventHandler<System.EventArgs> onReleaseEvent {
		add { onReleaseInvoker += value; }
		remove { onReleaseInvoker -= value; }
	}

	public void OnRelease () 
	{
		RaiseEvent(evOnRelease);
		RaiseEvent(this.onReleaseInvoker);
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// In the editor an EventSystem with standalone and touch input modules is created as a
		// child of this object. Awake runs before Start, so the check in Start finds this one.
		if (Application.isEditor)
		{
			var eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
			eventSystem.AddComponent<TouchInputModule>();
			eventSystem.transform.SetParent(this.transform);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		// With the default false this does nothing. If true was serialized, it restores rollSize
		// from currentSize.
		disableMask = false;
		
		// Outside the editor this creates a root EventSystem only if the scene has none.
		if (FindObjectOfType<EventSystem>() == null) {
			var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
			eventSystem.AddComponent<StandaloneInputModule>();
			eventSystem.AddComponent<TouchInputModule>();
		}
	}

	/// <summary>
	/// Treats mainRect's world position as its center and its sizeDelta as its full size, with
	/// edges counted as inside and z ignored. The result matches the drawn frame only when those
	/// assumptions hold.
	/// </summary>
	private bool ContainsPoint (Vector3 point) 
	{
		if (point.x < mainRect.transform.position.x - mainRect.sizeDelta.x / 2)
			return false;
		if (point.x > mainRect.transform.position.x + mainRect.sizeDelta.x / 2)
			return false;
		if (point.y < mainRect.transform.position.y - mainRect.sizeDelta.y / 2)
			return false;
		if (point.y > mainRect.transform.position.y + mainRect.sizeDelta.y / 2)
			return false;

		return true;
	}

	/// <summary>
	/// Refreshes touchability and, with it, whether the ScrollRect is enabled.
	/// </summary>
	void UpdateScrollRectStatus () {
		HideColliders_Child();
	}

	/// <summary>
	/// Set when a pinch starts with both fingers inside the frame, so the fingers can then leave
	/// the frame and the zoom continues. Only a frame with zero touches clears it; with one touch
	/// neither branch runs and the flag stays as it was.
	/// </summary>
	bool zoomGestureDetected = false;
	void Update () {
		// Pinch zoom needs exactly two touches and enableZoom.
		if (Input.touchCount == 2 && enableZoom) {
			Touch TouchZero = Input.GetTouch(0);
			Touch TouchOne  = Input.GetTouch(1);

			// A missing camera is logged and the frame is skipped, on every frame while it stays
			// missing.
			if (AppController.mainCameraInUse == null)
			{
				UnifyDebugger.LogError("Camera main is null");
				return;
			}
			
			if ((ContainsPoint(AppController.mainCameraInUse.ScreenToWorldPoint((Vector3)TouchZero.position)) &&
				ContainsPoint(AppController.mainCameraInUse.ScreenToWorldPoint((Vector3)TouchOne.position))) 
				|| zoomGestureDetected) {
				if (!zoomGestureDetected) {
					zoomGestureDetected = true;
					// The ScrollRect is disabled so dragging does not fight the pinch.
					// UpdateScrollRectStatus enables it again once every finger is lifted.
					scrollRect.enabled = false;
				}
				iTween.Stop(scrollRect.content.gameObject);
				
				// Each finger's previous position is its current position minus its delta. Fingers
				// 100 pixels apart that are now 120 apart give a deltaMagnitudeDiff of 20.
				Vector2 TouchZeroLastPos = TouchZero.position - TouchZero.deltaPosition;
				Vector2 TouchOneLastPos = TouchOne.position - TouchOne.deltaPosition;

				float prevTouchDeltaMag = (TouchZeroLastPos - TouchOneLastPos).magnitude;
				float touchDeltaMag = (TouchZero.position - TouchOne.position).magnitude;

				float deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;
				
				var newScale = scrollRect.content.localScale;
				newScale.x += deltaMagnitudeDiff * zoomSensitivity;
				newScale.y += deltaMagnitudeDiff * zoomSensitivity;
				
				// Only a lower limit is applied, so a pinch can go past maximumScale and _zoom can
				// go above 1.
				newScale.x = Mathf.Max(newScale.x, minimumScale);
				newScale.y = Mathf.Max(newScale.y, minimumScale);
				
				// The midpoint of the two touches in world space, made relative to the frame's
				// position.
				Vector2 zoomCenter = (AppController.mainCameraInUse.ScreenToWorldPoint((Vector3)TouchZero.position) +
				                     AppController.mainCameraInUse.ScreenToWorldPoint((Vector3)TouchOne.position)) / 2;
				
				zoomCenter.x -= mainRect.position.x;
				zoomCenter.y -= mainRect.position.y;
				
				// The content's offset from the pinch midpoint is divided by the old scale and,
				// after rescaling, multiplied by the new scale with the midpoint added back. This
				// keeps the point under the fingers still: an offset of 100 at scale 1 becomes 200
				// at scale 2.
				Vector2 contentLocalPosition = Vector2.Scale(scrollRect.content.anchoredPosition - zoomCenter, new Vector2(1 / scrollRect.content.transform.lossyScale.x, 1 / scrollRect.content.transform.lossyScale.y));
				
				scrollRect.content.localScale = newScale;
				
				var pos = (Vector3)(Vector2.Scale(contentLocalPosition, scrollRect.content.transform.lossyScale) + zoomCenter);
				pos.z = scrollRect.content.transform.localPosition.z;
				
				Debug.Log("------->: " + pos);
				scrollRect.content.anchoredPosition = pos;
				
				// The inverse of the zoom setter's mapping: a scale of 4.5 with a range of 1..8
				// gives 0.5.
				_zoom = (newScale.x - _minimumScale) / (maximumScale - _minimumScale);
			}
		} else if (Input.touchCount == 0) {
			zoomGestureDetected = false;
			UpdateScrollRectStatus();
		}
	}

	/// <summary>
	/// Destroys the child's parent, which is the wrapper from SetObject, at once together with the
	/// child. The getter may first recover the child from the content.
	/// </summary>
	public void RemoveObject () {
		if (baseObject != null)
			UnityEngine.Object.DestroyImmediate(baseObject.transform.parent.gameObject);
	}

	/// <summary>
	/// The order matters: content and baseObject are assigned before UpdateSroll and
	/// UpdateBaseObject, because both return early without a child. The wrapper sits at local z -20
	/// under the viewport, and the child is pushed 10 units further along z.
	/// </summary>
	public void SetObject (RectTransform wrapper, BaseComponent component) {
		wrapper.transform.parent = viewport.transform;
		wrapper.transform.localPosition = new Vector3(0, 0, -20);
		wrapper.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		content = wrapper;
		scrollRect.content = wrapper;
		baseObject = component;
		component.transform.parent = wrapper.transform;
		component.transform.localPosition = Vector3.zero;
		component.transform.localScale = Vector3.one;
		// The child is moved to the layer LayerManager gives after this component's page.
		component.ChangeLayer(LayerManager.GetNextLayer(GetPage()));
		component.OnInstantiate();
		
		// Repeated after OnInstantiate so the child ends at the wrapper's origin whatever that
		// call did to its position.
		component.transform.localPosition = Vector3.zero;
		component.transform.Translate(0, 0, 10);
		
		// The child stops being touchable on its own; HideColliders_Child then decides its
		// touchability from this scroll.
		component.isRestrict = false;
		component.touchableSelf = false;

		UpdateSroll();
		UpdateBaseObject();

		// Every Image3D under the child, inactive ones included, gets the MASK effect. Every
		// GroupComponentMaxBoundMask is destroyed immediately.
		foreach(var child in component.GetComponentsInChildren<Image3D>(true)) {
			child.SetEffects(Image3D.EfxType.MASK);
		}
		foreach(var child in component.GetComponentsInChildren<GroupComponentMaxBoundMask>(true)) {
			GameObject.DestroyImmediate(child);
		}
	}

	/// <summary>
	/// The clip rectangle starts at (0, 0) and has the size of rollSize. The content is refit
	/// afterwards.
	/// </summary>
	void UpdateMask () {
		if (rollMask == null)
			return;
		
		rollMask.clipRange = new Rect (0, 0, rollSize.x, rollSize.y);
		rollMask.clipSoftness = softness;
		
		UpdateBaseObject();
	}

	void UpdateSroll () {
		if (baseObject == null)
			return;

		// The flags mean that an axis is off, so an axis scrolls only if the pan case clears its
		// flag.
		var invertedX = true;
		var invertedY = true;
		switch (pan) {
			case Pan.X_AXIS:
				invertedX = false;
				break;
			case Pan.Y_AXIS:
				invertedY = false;
				break;
			case Pan.AXIS_BOTH:
				invertedX = false;
				invertedY = false;
				break;
			default:
				break;
		}
		scrollRect.horizontal = !invertedX;
		scrollRect.vertical = !invertedY;
		
		mainRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rollSize.x);
		mainRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rollSize.y);
		
		// The collider matches the frame in x and y and has zero depth.
		boxCollider.size = new Vector3 (rollSize.x, rollSize.y);
		
		// Content is rebound only when a wrapper exists, so a content set elsewhere is kept
		// otherwise.
		if (content != null)
			scrollRect.content = content;
		scrollRect.movementType = movementType;
		scrollRect.inertia = inertia;
		scrollRect.scrollSensitivity = scrollSensitivity;
		scrollRect.decelerationRate = decelarationRate;
		scrollRect.elasticity = elasticity;
		
		// A zero offset and a zero sizeDelta make the viewport fill its anchor rectangle.
		viewport.anchoredPosition = Vector2.zero;
		viewport.sizeDelta = Vector2.zero;
	}

	#region implemented abstract members of BaseComponent
	/// <summary>
	/// Sizes the content to the child's GetMainSize, so the scrollable area follows the child.
	/// </summary>
	void UpdateBaseObject () {
		if (baseObject == null)
			return;

		var baseRectSize = baseObject.GetMainSize();
		if (scrollRect.content != null) {
			scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, baseRectSize.x);
			scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, baseRectSize.y);
		}
	}
	
	/// <summary>
	/// Applies every property again and repeats the child setup from SetObject: the mask effect on
	/// Image3D children, a local z of 10 and removal of GroupComponentMaxBoundMask.
	/// </summary>
	public override void Reset () {
		UpdateMask();
		UpdateSroll();
		UpdateBaseObject();
		if (baseObject != null) {
			foreach(var child in baseObject.GetComponentsInChildren<Image3D>(true)) {
				child.SetEffects(Image3D.EfxType.MASK);
			}
		}
		if (baseObject != null) {
			baseObject.transform.localPosition = new Vector3(baseObject.transform.localPosition.x, baseObject.transform.localPosition.y, 10);

			foreach(var child in baseObject.GetComponentsInChildren<GroupComponentMaxBoundMask>(true)) {
				GameObject.DestroyImmediate(child);
			}
		}
	}
	
	public override string name {
		get {
			return "Scroll";
		}
	}

	/// <summary>
	/// Clears the child reference, but the baseObject getter can find it again from the content
	/// wrapper later.
	/// </summary>
	public override void OnInstantiate () {
		base.OnInstantiate ();
		baseObject = null;
	}

	/// <summary>
	/// Returns no collider, and UpdateCollider does nothing, because UpdateSroll sizes the
	/// BoxCollider.
	/// </summary>
	public override BoxCollider GetMainCollider () {
		return null;
	}

	public override void UpdateCollider () {
	}

	/// <summary>
	/// Frame size multiplied by the scale member: 300x300 with a scale of (2, 1) gives 600x300.
	/// </summary>
	public override Vector2 GetMainSize () {
		return Vector2.Scale(rollSize, scale);
	}

	public override void OnRevert () {
		if (baseObject != null) {
			baseObject.OnRevert();
		}
	}

	public override void OnCluster () {
	}

	/// <summary>
	/// Returns an array with one entry when a child is set and an empty array otherwise.
	/// </summary>
	public override GameObject[] GetChildren () {
		if (baseObject != null)
			return new GameObject[]{baseObject.gameObject};
		return new GameObject[]{};
	}

	/// <summary>
	/// Ignores both arguments and always destroys the wrapper and the child.
	/// </summary>
	public override void RemoveChild (GameObject child, bool destroy = true) {
		RemoveObject();
	}
	
	protected override void HideColliders_Child () {
			
		if (baseObject != null) {
			// A child that has an ImageComponent is never touchable by itself; any other child
			// follows this scroll's touchability. The wrapper must have an Image, whose raycasts
			// follow the same flag.
			baseObject.touchableSelf = baseObject.GetComponent<ImageComponent>() == null ? touchableInHierarchy : false;
			baseObject.transform.parent.GetComponent<Image>().raycastTarget = touchableInHierarchy;
		}
		viewport.GetComponent<Image>().raycastTarget = false;

		// Dragging needs both touchability and panEnabled, while the collider needs only
		// touchability.
		scrollRect.enabled = touchableInHierarchy && panEnabled;
		boxCollider.enabled = touchableInHierarchy;
	}

	/// <summary>
	/// Passes visibility on to the child and enables or disables every Image under both scrollbars.
	/// </summary>
	protected override void HideMeshes () {
		if (baseObject != null) {
			baseObject.visibleSelf = visibleInHierarchy;
		}
		
		var images = scrollRect.horizontalScrollbar.GetComponentsInChildren<Image>();
		for (int i = 0; i < images.Length; i++) {
			images[i].enabled = visibleInHierarchy;
		}
		images = scrollRect.verticalScrollbar.GetComponentsInChildren<Image>();
		for (int i = 0; i < images.Length; i++) {
			images[i].enabled = visibleInHierarchy;
		}
		return;
	}
	
	/// <summary>
	/// Built once from a copy of the base actions and cached. Dictionary.Add throws on a key that
	/// is already present. The "Drag to Right" key is a literal that differs from the attribute's
	/// name constant.
	/// </summary>
	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null) {

				var actions = new Dictionary<string, Action>(base.actionsList);
				actions.Add("Drag to Right", DragToRigth);
				actions.Add(dragToLeftActionName, DragToLeft);
				actions.Add(dragToUpActionName, DragToUp);
				actions.Add(dragToDownActionName, DragToDown);
				actions.Add("Enable Zoom", EnableZoom);
				actions.Add(disableZoomActionName, DisableZoom);
				actions.Add(enablePanActionName, EnablePan);
				actions.Add(disablePanActionName, DisablePan);
				actions.Add("Set Zoom to Minimum", () => SetZoom(0));
				actions.Add("Set Zoom to Max", () => SetZoom(1));

				_actionsList = actions;
			}
			return _actionsList;
		}
	}
	
	/// <summary>
	/// Built once and cached; each added event name maps to a null handler.
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList {
		get {
			if (_eventsList == null) {

				var events = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				events.Add(evOnTouch, null);
				events.Add(evBeginDrag, null);
				events.Add(evOnRelease, null);
				
				_eventsList = events;
			}
			return _eventsList;
		}
	}
	
	#endregion
}
