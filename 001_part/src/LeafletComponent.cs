/*
 * Runs a panel that rests mostly off one screen edge and slides in and out by stepping a
 * scrollable on the main image, or on the icon image when an icon is used. The property setters
 * call UpdateScroll, UpdateMask, UpdateCollider and UpdateIcon. These work out the scroll step,
 * snap threshold, resting position and clip rectangle from orientation, image size, offset and
 * camera size. OpenLeaflet and CloseLeaflet only ask the scrollable to move. The opened flag,
 * access events and opened/closed events change only when OnSnapFinished receives a Changed event,
 * unless a grouping manager takes over. One optional hosted component sits inside a template
 * wrapper under body.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// ExecuteInEditMode makes OnEnable and Start run in the editor as well, so UpdateScroll also runs
/// there; that is why it checks Application.isEditor before reading the live camera.
/// </summary>
[ExecuteInEditMode]
public class LeafletComponent : BaseComponent{
	#region Property and action names
	/// <summary>
	/// Each name constant is the display label in a SuperTrigger attribute. The action and event
	/// names are also the keys in actionsList and eventsList, so renaming one changes the lookup
	/// key.
	/// </summary>
	private const string	baseObjectPropertyName			=	"Base Object";
	private const string	baseObjectPropertyDesc			=	"Description for the <b>Base Object</b> property.";
	private const string	sizePropertyName					=	"Size";
	private const string	sizePropertyDesc					=	"Description for the <b>Size</b> property.";
	private const string	orientationPropertyName			=	"Orientation";
	private const string	orientationPropertyDesc			=	"Description for the <b>Orientation</b> property.";
	private const string	intClosePropertyName				=	"Interaction Close";
	private const string	intClosePropertyDesc				=	"Description for the <b>Interaction Close</b> property.";
	private const string	intOnTopPropertyName				=	"Interaction On Top";
	private const string	intOnTopPropertyDesc				=	"Description for the <b>Interaction On Top</b> property.";
	private const string	autocompletePropertyName		=	"Autocomplete";
	private const string	autocompletePropertyDesc		=	"Description for the <b>Autocomplete</b> property.";
	private const string	offsetPropertyName				=	"Offset";
	private const string	offsetPropertyDesc				=	"Description for the <b>Offset</b> property.";
	private const string	oneTouchPropertyName				=	"One Touch";
	private const string	oneTouchPropertyDesc				=	"Description for the <b>One Touch</b> property.";
	private const string	snapOnPagePropertyName			=	"Snap On Page";
	private const string	snapOnPagePropertyDesc			=	"Description for the <b>Snap On Page</b> property.";
	private const string	startOpenedPropertyName			=	"Start Opened";
	private const string	startOpenedPropertyDesc			=	"Description for the <b>Start Opened</b> property.";
	private const string	useIconPropertyName				=	"Use Icon";
	private const string	useIconPropertyDesc				=	"Description for the <b>Use Icon</b> property.";
	private const string	iconSizePropertyName				=	"Icon Size";
	private const string	iconSizePropertyDesc				=	"Description for the <b>Icon Size</b> property.";
	private const string	iconPosPropertyName				=	"Icon Pos";
	private const string	iconPosPropertyDesc				=	"Description for the <b>Icon Pos</b> property.";
	private const string	iconsPropertyName					=	"Icons";
	private const string	iconsPropertyDesc					=	"Description for the <b>Icons</b> property.";
	private const string	isOpenedPropertyName				=	"Is Opened";
	private const string	isOpenedPropertyDesc				=	"Description for the <b>Is Opened</b> property.";

	private const string	openLeafletActionName				=	"Open Leaflet";
	private const string	openLeafletActionDesc				=	"Description for the <b>Open Leaflet</b> action.";
	private const string	closeLeafletActionName			=	"Close Leaflet";
	private const string	closeLeafletActionDesc			=	"Description for the <b>Close Leaflet</b> action.";

	private const string	leafletOpenedEventName			=	"Leaflet Opened";
	private const string	leafletOpenedEventDesc			=	"Description for the <b>Leaflet Opened</b> event.";
	private const string leafletClosedEventName		=	"Leaflet Closed";
	private const string leafletClosedEventDesc		=	"Description for the <b>Leaflet Closed</b> event.";
	#endregion

	#region Member variables
	/// <summary>
	/// Parent of the wrapper placed by SetObject and re-parented in Reset; its BoxCollider is sized
	/// from the main image in UpdateCollider.
	/// </summary>
	public GameObject body;
	public Image3D mainImage;
	public Image3D iconImage;
	public LeafletObjectTemplate objectTemplate;
	/// <summary>
	/// Captured in Start; BackFromTop restores only its z.
	/// </summary>
	private Vector3 originalPosition;

	[HideInInspector][SerializeField]
	private BaseComponent _baseObject;
	[SuperTriggerPropertyAttribute(baseObjectPropertyName, baseObjectPropertyDesc)]
	public BaseComponent baseObject { 
		get {
			// Lazy lookup when nothing has been assigned and there is more than one child: it
			// takes the first BaseComponent under the first LeafletObjectTemplate and caches it in
			// the serialized field.
			if(_baseObject == null && this.transform.GetChildCount() > 1 && GetComponentInChildren<LeafletObjectTemplate>() != null){
					_baseObject = GetComponentInChildren<LeafletObjectTemplate>().GetComponentInChildren<BaseComponent>();
			}
			return _baseObject;
		} 
		set {
			_baseObject = value;
		} 
	}

	[HideInInspector]	[SerializeField]
	private Vector2 _size = new Vector2(300, 100);
	[SuperTriggerPropertyAttribute(sizePropertyName, sizePropertyDesc)]
	public Vector2 size { 
		get { 
			return _size;
		} 
		set {
			// The chained assignment stores the value both here and in mainImage. The update
			// methods read mainImage.currentSize, not _size, so the image must hold the new size
			// before they run.
			mainImage.currentSize = _size = value;
			UpdateScroll();	UpdateMask();	UpdateCollider();
		}
	}

	[SerializeField]	[HideInInspector]
	private Orientation _orientation = Orientation.TOLEFT;
	[SuperTriggerPropertyAttribute(orientationPropertyName, orientationPropertyDesc)]
	public Orientation orientation { 
		get {
			return _orientation;
		}
		set {
			_orientation = value;
			// Orientation decides the scroll axis, the resting side, the mask side and the icon
			// slot. The collider does not depend on it, so it is not refreshed here.
			UpdateScroll();	UpdateMask(); 	UpdateIcon();
		} 
	}

	[HideInInspector]	[SerializeField]
	private bool  _intClose = true;
	[SuperTriggerPropertyAttribute(intClosePropertyName, intClosePropertyDesc)]
	public bool intClose {
		get {
			return _intClose;
		} 
		set {
			_intClose = value;
		} 
	}

	[HideInInspector]	[SerializeField]
	private bool _intOnTop = false;
	[SuperTriggerPropertyAttribute(intOnTopPropertyName, intOnTopPropertyDesc)]
	public bool intOnTop { 
		get{
			return _intOnTop;
		} 
		set {
			_intOnTop = value;
		} 
	}

	[HideInInspector]	[SerializeField]
	private float _autocomplete = 30;
	[SuperTriggerPropertyAttribute(autocompletePropertyName, autocompletePropertyDesc)]
	public float autocomplete { 
		get { 
			return _autocomplete;
		} 
		set {
			_autocomplete = value;
			UpdateScroll();
		} 
	}

	[HideInInspector]	[SerializeField]
	private float _offset;
	[SuperTriggerPropertyAttribute(offsetPropertyName, offsetPropertyDesc)]
	public float offset { 
		get {
			return _offset;
		} 
		set {
			_offset = value;
			UpdateScroll(); UpdateMask();
		} 
	}

	[HideInInspector]	[SerializeField]
	private bool _oneTouch = false;
	[SuperTriggerPropertyAttribute(oneTouchPropertyName, oneTouchPropertyDesc)]
	public bool oneTouch { 
		get {
			return _oneTouch;
		} 
		set {
			_oneTouch = value;
		} 
	}

	[HideInInspector]	[SerializeField]
	private bool _snapOnPage = true;
	[SuperTriggerPropertyAttribute(snapOnPagePropertyName, snapOnPagePropertyDesc)]
	public bool snapOnPage { 
		get {
			return _snapOnPage;
		} 
		set {
			_snapOnPage = value;
		} 
	}

	[HideInInspector]	[SerializeField]
	private bool _startOpened;
	[SuperTriggerPropertyAttribute(startOpenedPropertyName, startOpenedPropertyDesc)]
	public bool startOpened { 
		get {
			return _startOpened;
		} 
		set {
			_startOpened = value;
		} 
	}

	[HideInInspector]	[SerializeField]
	private bool _useIcon = false;
	[SuperTriggerPropertyAttribute(useIconPropertyName, useIconPropertyDesc)]
	public bool useIcon { 
		get {
			return _useIcon;
		} 
		set {
			_useIcon = value;
			UpdateIcon();
		} 
	}


	/// <summary>
	/// Has no backing field; it reads and writes iconImage.currentSize directly, so it needs
	/// iconImage to be set.
	/// </summary>
	[SuperTriggerPropertyAttribute(iconSizePropertyName, iconSizePropertyDesc)]
	public Vector2 iconSize { 
		get { 
			return iconImage.currentSize;
		} 
		set {
			iconImage.currentSize = value;
		}
	}

	[HideInInspector]	[SerializeField]
	private Vector2 _iconPos = Vector2.zero;
	[SuperTriggerPropertyAttribute(iconPosPropertyName, iconPosPropertyDesc)]
	public Vector2 iconPos { 
		get {
			return _iconPos;
		} 
		set {
			_iconPos = value;
			UpdateIcon();
		} 
	}

	[HideInInspector]	[SerializeField]
	private Texture[] _icons = new Texture[4];
	[SuperTriggerPropertyAttribute(iconsPropertyName, iconsPropertyDesc)]
	public Texture[] icons { 
		get {
			return _icons;
		} 
		set {
			_icons = value;
		} 
	}

	/// <summary>
	/// Set in Start and otherwise flipped only in OnSnapFinished. Open and close requests leave it
	/// untouched until the scroll reports Changed.
	/// </summary>
	[HideInInspector]	public	bool opened = false;

	[HideInInspector][SerializeField]
	private LeafletGroupingManager groupManager;

	/// <summary>
	/// Private delegates behind the explicit event accessors, so they can be passed directly to
	/// RaiseEvent.
	/// </summary>
	private EventHandler<EventArgs> leafletOpenedInvoker;
	private EventHandler<EventArgs> leafletClosedInvoker;

	[SuperTriggerEventAttribute(leafletOpenedEventName, leafletOpenedEventDesc)]
	public event EventHandler<EventArgs> leafletOpenedEvent { add { leafletOpenedInvoker += value; } remove { leafletOpenedInvoker -= value; } }
	/// <summary>
	/// String key used with RaiseEvent and as the eventsList key.
	/// </summary>
	public static readonly string evLeafletOpened = leafletOpenedEventName;

	[SuperTriggerEventAttribute(leafletClosedEventName, leafletClosedEventDesc)]
	public event EventHandler<EventArgs> leafletClosedEvent { add { leafletClosedInvoker += value; } remove { leafletClosedInvoker -= value; } }
	public static readonly string evLeafletClosed = leafletClosedEventName;
	#endregion

	#region Setters and Getters
	[SuperTriggerPropertyAttribute(isOpenedPropertyName, isOpenedPropertyDesc)]
	public bool isOpened {
		get {
			return opened;
		} 
	}
	#endregion

	#region SuperTrigger Logic
	[SuperTriggerActionAttribute(openLeafletActionName, openLeafletActionDesc)]
	public void OpenLeaflet ()
	{
		// opened changes only when a snap finishes, so a call made while a scroll is still running
		// sees the previous state.
		if(!opened){
			scrollable.Next();
		}
	}

	[SuperTriggerActionAttribute(closeLeafletActionName, closeLeafletActionDesc)]
	public void CloseLeaflet ()
	{
		if(opened){
			scrollable.Previous();
		}
	}
	#endregion	

	#region Private Properties
	/// <summary>
	/// Uses the icon's scrollable when useIcon is on and iconImage exists, otherwise the main
	/// image's. Start subscribes once to whichever one is current at that moment.
	/// </summary>
	private SolnonexScrollable scrollable{
		get{
			if(useIcon && iconImage != null){
				return iconImage.GetComponent<SolnonexScrollable>();
			}
			return mainImage.GetComponent<SolnonexScrollable>();
		}
	}

	private SolnonexButtonBase button{
		get{
			if(useIcon && iconImage != null){
				return iconImage.GetComponent<SolnonexButtonBase>();
			}
			return mainImage.GetComponent<SolnonexButtonBase>();
		}
	}

	/// <summary>
	/// Looked up on every access; UpdateMask writes its clipRange.
	/// </summary>
	private MaskWindow regionMask{
		get{
			return gameObject.GetComponent<MaskWindow>();
		}
	}
	#endregion

	#region Monobehaviour callbacks
	protected override void Awake(){
		base.Awake();
	}

	protected override void Start ()
	{
		base.Start();

		// Captured before any opening movement so BackFromTop has the resting depth.
		originalPosition = transform.position;
		opened = false;
		// The UserEvent handler is attached only below, so the start-up open is recorded by
		// setting opened directly rather than through OnSnapFinished.
		if(startOpened){
			OpenLeaflet();
			opened = true;
		}

		scrollable.UserEvent += OnSnapFinished;
		// The one-touch toggle is wired only here, so changing oneTouch after Start does not
		// attach or detach it.
		if(oneTouch) button.Activate += OnLeafletTouch;

		// The true argument includes inactive children, so hidden effect images are refreshed too.
		ImageEfxBehaviour[] ims = gameObject.GetComponentsInChildren<ImageEfxBehaviour>(true);
		foreach(ImageEfxBehaviour im in ims){
			im.ForceRefresh();
		}
	}

	/// <summary>
	/// Recomputes the scroll settings on every enable, in the editor as well as at runtime.
	/// </summary>
	void OnEnable(){
		UpdateScroll();
	}
	#endregion

	#region Behaviour methods
	public void DoTouch ()
	{
		if(!opened){
			OpenLeaflet();
		} else {
			CloseLeaflet();
		}
	}

	public void SendToTop(){
		// Moves only z, to 50 units beyond the current camera's z; BackFromTop puts back the depth
		// saved in Start.
		transform.position = new Vector3(transform.position.x, transform.position.y, AppController.mainCameraInUse.transform.position.z + 50);
	}

	public void BackFromTop(){
		transform.position = new Vector3(transform.position.x, transform.position.y, originalPosition.z);
	}
	#endregion

	#region Callbacks
	void OnLeafletTouch (object sender, EventArgs e)
	{
		DoTouch();
	}

	void OnSnapFinished (object sender, UserEventArgs e)
	{
		// Only Changed events count, and each one toggles between opened and closed.
		if(e.type == UserEventType.Changed){
			// A managed leaflet with a grouping manager hands the snap to the manager, and opened
			// is not changed here.
			if(base.isManagedProperty && groupManager != null){
				groupManager.OnSnapFinished(this);
			} else {
				if(!opened){
					opened = true;
					// Opening reports COMPLETED and closing reports INCOMPLETE. Each then raises
					// both the string-keyed event and the delegate event.
					TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
					RaiseEvent(evLeafletOpened);
					RaiseEvent(leafletOpenedInvoker);
				} else {
					opened = false;
					TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);
					RaiseEvent(evLeafletClosed);
					RaiseEvent(leafletClosedInvoker);
				}
			}

		}
	}
	#endregion

	#region Utils
	public void SetTexture(Texture texture, UserData imageData){
		mainImage.Init(texture, imageData);
		// The collider is resized from mainImage.currentSize after Init has loaded the new image.
		UpdateCollider();
	}

	public void SetIconTexture (Texture texture)
	{
		// Stores the texture in the slot for the current orientation so a later UpdateIcon shows
		// it again.
		switch(orientation){
			case Orientation.TOTOP: icons[3] = texture; break;
			case Orientation.TODOWN: icons[2] = texture; break;
			case Orientation.TOLEFT: icons[1] = texture; break;
			case Orientation.TORIGHT: icons[0] = texture; break;
		}
		iconImage.texture = texture;
	}

	public void RemoveObject (){
		if(baseObject != null){
			// Destroys the hosted component's parent, which is the wrapper that SetObject created,
			// together with the component.
			DestroyImmediate(baseObject.transform.parent.gameObject, false);
		}
	}

	public void SetObject(LeafletObjectTemplate wrapper, BaseComponent component){
		// The wrapper sits at local z -50 under body. The component is linked back to this
		// leaflet, centred and unit-scaled in the wrapper, and moved to the page's next layer.
		wrapper.transform.parent = body.transform;
		wrapper.transform.localPosition = new Vector3(0, 0, -50);
		baseObject = component;
		component.parentComponent = this;

		component.transform.parent = wrapper.transform;
		component.transform.localPosition = Vector3.zero;
		component.transform.localScale = Vector3.one;
		component.ChangeLayer(LayerManager.GetNextLayer(GetPage()));
		component.OnInstantiate();
		// localPosition is reset again after OnInstantiate so the component ends at the wrapper's
		// origin whatever OnInstantiate did.
		component.transform.localPosition = Vector3.zero;

		// Strips every GroupComponentMaxBoundMask in the hosted hierarchy and switches every
		// Image3D to MASK, so the hosted content is clipped like the leaflet images.
		component.isRestrict = false;
		foreach(GroupComponentMaxBoundMask r in component.GetComponentsInChildren<GroupComponentMaxBoundMask>(true)){
			DestroyImmediate(r);
		}
		foreach(Image3D i in component.GetComponentsInChildren<Image3D>(true)){
			i.SetEffects(Image3D.EfxType.MASK);
		}
	}
	#endregion

	#region Editor methods
	private void UpdateScroll(){
		// Falls back to the active scrollable when there is no icon image. Both scrollables get
		// identical settings, so switching useIcon does not require a recompute.
		SolnonexScrollable iconScrollable = iconImage != null ? iconImage.GetComponent<SolnonexScrollable>() : scrollable;
		// In a player build with snapOnPage this is replaced by the live orthographic view: width
		// is aspect times orthographicSize times 2, height is orthographicSize times 2. For
		// example, 384 and 4/3 give 1024 by 768.
		Vector2 screenSize = isHPage ? AppController.CameraHorizontalSize : AppController.CameraVerticalSize;
		if(snapOnPage && !Application.isEditor){
			// With no camera it returns before applying any scroll settings or position.
			if(AppController.mainCameraInUse == null){
				UnifyDebugger.LogError("Camera main is null");
				return;
			}
			screenSize = new Vector2(AppController.mainCameraInUse.aspect * AppController.mainCameraInUse.orthographicSize * 2f, AppController.mainCameraInUse.orthographicSize * 2f);
		}
		SolnonexScrollable.Type type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
		Vector2 manualStep = Vector2.zero;
		Vector2 pos = position;
		bool invertStep = false;
		float thresholdValue = 0;
		switch(orientation){
		case Orientation.TOTOP:
			type = SolnonexScrollable.Type.ONLY_VERTICAL;
			// The step is the panel length minus offset minus 1 along the scroll axis; height 100
			// with offset 40 gives 59.
			manualStep.y = mainImage.currentSize.y - offset - 1;
			invertStep = false;
			thresholdValue = mainImage.currentSize.y;
			// With screen height 768, height 100 and offset 40, y is -(384 - 40 + 50) = -394. The
			// top edge is then at -344, 40 units above the bottom edge.
			pos.y = -(screenSize.y / 2 - offset + mainImage.currentSize.y / 2);
			break;
		case Orientation.TODOWN: 
			type = SolnonexScrollable.Type.ONLY_VERTICAL;
			manualStep.y = mainImage.currentSize.y - offset - 1;
			invertStep = true;
			thresholdValue = mainImage.currentSize.y;
			pos.y = screenSize.y / 2 - offset + mainImage.currentSize.y / 2;
			break;
		case Orientation.TOLEFT: 
			type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
			manualStep.x = mainImage.currentSize.x - offset - 1;
			invertStep = false;
			thresholdValue = mainImage.currentSize.x;
			// Mirror of the TORIGHT formula: the panel centre lies half a panel beyond the right
			// edge, pulled back by offset.
			pos.x = screenSize.x / 2 - offset + mainImage.currentSize.x / 2;
			break;
		case Orientation.TORIGHT: 
			type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
			manualStep.x = mainImage.currentSize.x - offset - 1;
			invertStep = true;
			thresholdValue = mainImage.currentSize.x;
			pos.x = -(screenSize.x / 2 - offset + mainImage.currentSize.x / 2);
			break;
		}

		iconScrollable.type = scrollable.type = type;
		iconScrollable.invertStep = scrollable.invertStep = invertStep;
		iconScrollable.manualStep = scrollable.manualStep = manualStep;
		// Truncated to int: height 100 at autocomplete 25 gives 25; width 300 at 33 gives 99.
		iconScrollable.thresholdToNextSeg = scrollable.thresholdToNextSeg = (int)(thresholdValue * (autocomplete / 100));
		// Without snapOnPage the scroll settings still apply, but the leaflet keeps its placed
		// position.
		if(snapOnPage){
			position = pos;
		}
	}

	public override void UpdateCollider(){
		BoxCollider bfBox = body.GetComponent<Collider>() as BoxCollider;
		// The body collider takes the main image size times colliderScale. The image colliders get
		// unit size, since their extent comes from elsewhere.
		bfBox.size = Vector2.Scale(mainImage.currentSize, colliderScale);
		BoxCollider collMain = mainImage.GetComponent<Collider>() as BoxCollider;
		collMain.size = Vector3.one;
		BoxCollider collIcon = iconImage.GetComponent<Collider>() as BoxCollider;
		collIcon.size = Vector3.one;
	}

	private void UpdateMask(){
		Rect mask = new Rect(0, 0, 0, 0);
		// Builds the clip rectangle in the leaflet's local space from the camera size. At the
		// resting position it covers the whole screen. For TOLEFT with local x 622, width 1024,
		// panel 300 and offset 40, the subtracted term is 0, so the width is 1024 and x is -622,
		// the screen centre.
		Vector2 sCamSize = isHPage ? AppController.CameraHorizontalSize : AppController.CameraVerticalSize;
		switch(orientation){
		case Orientation.TOTOP:
			mask.width = sCamSize.x;
			mask.height = (sCamSize.y - (sCamSize.y / 2f + transform.localPosition.y + mainImage.currentSize.y / 2 - offset));
			mask.x = -transform.localPosition.x;
			// For vertical orientations the width is always the full screen width and the height
			// shrinks by how far the panel has moved from its resting place.
			mask.y = (-transform.localPosition.y + ((sCamSize.y / 2f + transform.localPosition.y + mainImage.currentSize.y / 2 - offset) / 2f));
			break;
		case Orientation.TODOWN:
			mask.width = sCamSize.x;
			mask.height = (sCamSize.y - (sCamSize.y / 2f - transform.localPosition.y + mainImage.currentSize.y / 2 - offset));
			mask.x = -transform.localPosition.x;
			mask.y = (-transform.localPosition.y - ((sCamSize.y / 2f - transform.localPosition.y + mainImage.currentSize.y / 2 - offset) / 2f));
			break;
		case Orientation.TOLEFT:
			mask.width = sCamSize.x - (sCamSize.x / 2f - transform.localPosition.x + mainImage.currentSize.x / 2 - offset);
			mask.height = sCamSize.y;
			mask.x = -transform.localPosition.x - ((sCamSize.x / 2f - transform.localPosition.x + mainImage.currentSize.x / 2 - offset) / 2f);
			mask.y = -transform.localPosition.y;
			break;
		case Orientation.TORIGHT:
			mask.width = sCamSize.x - (sCamSize.x / 2f + transform.localPosition.x + mainImage.currentSize.x / 2 - offset);
			mask.height = sCamSize.y;
			mask.x = (-transform.localPosition.x + ((sCamSize.x / 2f + transform.localPosition.x + mainImage.currentSize.x / 2 - offset) / 2f));
			mask.y = -transform.localPosition.y;
			break;
		}
		regionMask.clipRange = mask;
	}

	private void UpdateIcon(){
		HideMeshes();
		// HideMeshes runs first so the icon renderer follows useIcon even when this returns early.
		if(!useIcon || !iconImage)
			return;

		iconImage.transform.localPosition = iconPos;
		// The icon is placed at iconPos, then moved 20 units toward negative z.
		iconImage.transform.Translate(0, 0, -20);
		Texture aTexture = null;
		switch(orientation){
		case Orientation.TOTOP: aTexture = icons[3]; break;
		case Orientation.TODOWN: aTexture = icons[2]; break;
		case Orientation.TOLEFT: aTexture = icons[1]; break;
		case Orientation.TORIGHT: aTexture = icons[0]; break;
		}
		iconImage.texture = aTexture;
	}

	void OnDrawGizmos(){
		// Drawing in local space, the red line marks the offset boundary on the panel, extended
		// 100 units past the image at each end. For example, TOLEFT with width 300 and offset 40
		// draws at x -110.
		Gizmos.matrix = this.transform.localToWorldMatrix;

		Gizmos.color = Color.red;
		Vector3 p1 = Vector3.zero;
		Vector3 p2 = Vector3.zero;
		switch(orientation){
		case Orientation.TOTOP:
			p1.x -= (mainImage.currentSize.x / 2f + 100);	p1.y += (mainImage.currentSize.y / 2f - offset);
			p2.x += (mainImage.currentSize.x / 2f + 100);	p2.y = p1.y;
			break;
		case Orientation.TODOWN:
			p1.x -= (mainImage.currentSize.x / 2f + 100);	p1.y -= (mainImage.currentSize.y / 2f - offset);
			p2.x += (mainImage.currentSize.x / 2f + 100);	p2.y = p1.y;
			break;
		case Orientation.TOLEFT:
			p1.x -= (mainImage.currentSize.x / 2f - offset); p1.y += (mainImage.currentSize.y / 2f + 100);
			p2.x = p1.x;	p2.y -= (mainImage.currentSize.y / 2f + 100);
			break;
		case Orientation.TORIGHT:
			p1.x += (mainImage.currentSize.x / 2f - offset); p1.y += (mainImage.currentSize.y / 2f + 100);
			p2.x = p1.x;	p2.y -= (mainImage.currentSize.y / 2f + 100);
			break;
		}
		Gizmos.DrawLine(p1, p2);
	}
	#endregion

	#region IBaseComponent implementations (First level)
	public override void Reset(){
		base.Reset();

		// Only outside play mode: it walks up to the first ancestor whose name contains "Page", or
		// to the root, and sets isHPage when that node's parent name contains "PageH".
		if(!Application.isPlaying){
			Transform t = transform;
			while(!t.gameObject.name.Contains("Page") && t.parent != null){
				t = t.parent;
			}
			if(t != null && t.parent != null)
				isHPage = t.parent.gameObject.name.Contains("PageH");
		}

		UpdateScroll();	
		UpdateMask();	
		UpdateCollider();	
		UpdateIcon();
		// Both images are switched to MASK so they are clipped by the region mask.
		mainImage.SetEffects(Image3D.EfxType.MASK);
		iconImage.SetEffects(Image3D.EfxType.MASK);

		if(baseObject != null){
			foreach(GroupComponentMaxBoundMask r in baseObject.GetComponentsInChildren<GroupComponentMaxBoundMask>(true)){
				DestroyImmediate(r);
			}
			// Re-parents the hosted component's wrapper under body.
			baseObject.transform.parent.parent = body.transform;
		}
	}

	/// <summary>
	/// Always reports "Leaflet".
	/// </summary>
	public override string name {
		get {
			return "Leaflet";
		}
	}

	public override void OnInstantiate ()
	{
		base.OnInstantiate();
		mainImage.Reset();
		mainImage.SetEffects(Image3D.EfxType.MASK);
		// Marks the leaflet as managed, which is what lets OnSnapFinished hand snaps to a grouping
		// manager.
		isManagedProperty = true;
		OnCluster();
		UpdateScroll();
		// Uses the same resting-position formulas as UpdateScroll, but applies them regardless of
		// snapOnPage and always uses the AppController sizes.
		Vector2 screenSize = isHPage ? AppController.CameraHorizontalSize : AppController.CameraVerticalSize;
		Vector2 pos = position;
		switch(orientation){
		case Orientation.TOTOP:
			pos.y = -(screenSize.y / 2 - offset + mainImage.currentSize.y / 2);
			break;
		case Orientation.TODOWN:
			pos.y = screenSize.y / 2 - offset + mainImage.currentSize.y / 2;
			break;
		case Orientation.TOLEFT:
			pos.x = screenSize.x / 2 - offset + mainImage.currentSize.x / 2;
			break;
		case Orientation.TORIGHT:
			pos.x = -(screenSize.x / 2 - offset + mainImage.currentSize.x / 2);
			break;
		}
		position = pos;
		if(baseObject != null) baseObject.OnInstantiate();
	}

	public override Vector2 GetMainSize ()
	{
		// The main image size multiplied component-wise by scale.
		return Vector2.Scale(mainImage.currentSize, scale);
	}

	public override BoxCollider GetMainCollider ()
	{
		return (body.GetComponent<Collider>() as BoxCollider);
	}

	public override Texture GetMainTexture()
	{
		return mainImage.texture;
	}

	public override void OnRevert ()
	{
		if(baseObject) baseObject.OnRevert();
	}

	public override void OnCluster ()
	{
		// When grouped, it finds or adds a LeafletGroupingManager on the first group and refreshes
		// it. When ungrouped, it removes this leaflet from any previous manager and clears the
		// reference.
		if(isGrouped){
			groupManager = GetFirstGroup().gameObject.GetComponent<LeafletGroupingManager>();
			if(groupManager == null){
				groupManager = GetFirstGroup().gameObject.AddComponent<LeafletGroupingManager>();
			}
			groupManager.Refresh();
		} else if (groupManager != null){
			groupManager.Destroy(this);
			groupManager = null;
		}
	}

	public override GameObject[] GetChildren ()
	{
		// Returns at most one child, the hosted component.
		if(baseObject != null)
			return new GameObject[1]{ baseObject.gameObject };
		return new GameObject[0];
	}

	public override void RemoveChild (GameObject child, bool destroy = true)
	{
		// Ignores both arguments and always removes the hosted object with its wrapper.
		RemoveObject();
	}
	#endregion

	#region IBaseComponent implementations (Second level)
	protected override void HideColliders_Child ()
	{
		// The body follows touchability. The main image takes touches only without an icon, and
		// the icon only with one.
		body.GetComponent<Collider>().enabled = touchableInHierarchy;
		mainImage.GetComponent<Collider>().enabled = touchableInHierarchy && !useIcon;
		if(iconImage != null){
			iconImage.GetComponent<Collider>().enabled = touchableInHierarchy && useIcon;
		}
		if(baseObject != null){
			baseObject.touchableSelf = touchableInHierarchy;
		}
	}

	protected override void HideMeshes (){
		// The main image renderer follows visibility alone; the icon renderer also needs useIcon.
		mainImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
		if(iconImage != null){
			iconImage.GetComponent<Renderer>().enabled = visibleInHierarchy && useIcon;
		}
		if(baseObject != null){
			baseObject.visibleSelf = visibleInHierarchy;
		}
	}
	#endregion

	#region IActionable implementations
	public override Dictionary<string, Action> actionsList {
		get {
			// Built once: it copies the base actions and adds the two leaflet actions.
			// Dictionary.Add throws if the base already uses either key.
			if(_actionsList == null){
				_actionsList = new Dictionary<string, Action>(base.actionsList);
				_actionsList.Add(openLeafletActionName, OpenLeaflet);
				_actionsList.Add(closeLeafletActionName, CloseLeaflet);
			}
			return _actionsList;
		}
	}
	#endregion
	#region IEventable implementations
	public override Dictionary<string, EventHandler<EventArgs>> eventsList {
		get {
			if(_eventsList == null){
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				// Registered with null handlers; the keys match those used when raising the
				// events.
				_eventsList.Add(evLeafletOpened, null);
				_eventsList.Add(evLeafletClosed, null);
			}
			return _eventsList;
		}
	}
	#endregion
	#region Enums
	/// <summary>
	/// The numeric values are not the icon array indices; see the icons mapping.
	/// </summary>
	public enum Orientation{
		TOTOP = 0,
		TODOWN = 1,
		TOLEFT = 2,
		TORIGHT = 3
	};
	#endregion
}
