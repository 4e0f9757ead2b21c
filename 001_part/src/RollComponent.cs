using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Denotes a Roll component. Use a Roll as a masked container that holds an object and lets it be panned within the Roll boundary.
/// <br />
/// Default:
/// <code>
/// Triggers: Action Name: Move Next
/// Description: Moves the contained object to show the next part, along the pan axis.
/// Triggers: Action Name: Move Previous
/// Description: Moves the contained object to show the previous part, along the pan axis.
/// Triggers: Action Name: Move Up
/// Description: Moves the contained object by one Roll height.
/// Triggers: Action Name: Move Down
/// Description: Moves the contained object by one Roll height in the opposite direction.
/// Triggers: Action Name: Move Left
/// Description: Moves the contained object by one Roll width.
/// Triggers: Action Name: Move Right
/// Description: Moves the contained object by one Roll width in the opposite direction.
/// Events: Event Name: Reached End
/// Events: Event Name: Reached Beginning
/// Properties: Property Name: Base Object
/// Description: Denotes the contained object. By default, this refers to the first component found among the Roll's children.
/// Properties: Property Name: Roll Size
/// Description: Size of the roll. This determines the boundary of the component and the step of its movements.
/// Properties: Property Name: Use Snap
/// Description: Snaps the Roll movements at specific points, determined by the Roll Size property.
/// Properties: Property Name: Pan
/// Description: Denotes the axis of panning for the Roll: horizontal, vertical or both.
/// Properties: Property Name: Softness
/// Description: Denotes the soft edges of the roll boundary.
/// </code>
/// </summary>
public class RollComponent : BaseComponent {

	private const string baseObjectPropertyName		= "Base Object";
	private const string baseObjectPropertyDesc		= "Description for the <b>Base Object</b> property.";
	private const string rollSizePropertyName			= "Roll Size";
	private const string rollSizePropertyDesc		= "Description for the <b>Roll Size</b> property.";
	private const string useSnapPropertyName		= "Use Snap";
	private const string useSnapPropertyDesc		= "Description for the <b>Use Snap</b> property.";
	private const string panPropertyName		= "Pan";
	private const string panPropertyDesc		= "Description for the <b>Pan</b> property.";
	private const string softnessPropertyName		= "Softness";
	private const string softnessPropertyDesc		= "Description for the <b>Softness</b> property.";

	private const string resetRollActionName		= "Reset Roll";
	private const string resetRollActionDesc		= "Description for the <b>Reset Roll</b> action.";
	private const string moveNextActionName			= "Move Next";
	private const string moveNextActionDesc			= "Description for the <b>Move Next</b> action.";
	private const string movePreviousActionName		= "Move Previous";
	private const string movePreviousActionDesc		= "Description for the <b>Move Previous</b> action.";
	private const string moveLeftActionName			= "Move Left";
	private const string moveLeftActionDesc			= "Description for the <b>Move Left</b> action.";
	private const string moveRightActionName		= "Move Right";
	private const string moveRightActionDesc		= "Description for the <b>Move Right</b> action.";
	private const string moveUpActionName			= "Move Up";
	private const string moveUpActionDesc			= "Description for the <b>Move Up</b> action.";
	private const string moveDownActionName			= "Move Down";
	private const string moveDownActionDesc			= "Description for the <b>Move Down</b> action.";

	private const string reachedEndEventName		= "Reached End";
	private const string reachedEndEventDesc		= "Description for the <b>Reached End</b> event.";
	private const string reachedBeginningEventName	= "Reached Beginning";
	private const string reachedBeginningEventDesc	= "Description for the <b>Reached Beginning</b> event.";

	[HideInInspector]
	[SerializeField]
	private BaseComponent _baseObject = null;
	[HideInInspector]
	[SerializeField]
	private Vector2 _rollSize = new Vector2(300f, 300f);
	[HideInInspector]
	[SerializeField]
	private bool _useSnap =  false;
	[HideInInspector]
	[SerializeField]
	private Vector2 _softness = new Vector2(20f, 20f);

	public static readonly string evReachedEnd = "Reached End";
	public static readonly string evReachedBeginning = "Reached Beginning";

	private	EventHandler<EventArgs>	reachedEndInvoker;
	private	EventHandler<EventArgs>	reachedBeginningInvoker;
	
	public RollObjectTemplate objectTemplate;

	[HideInInspector]
	[SerializeField]
	private Pan _pan = Pan.Y_AXIS;
	
	/// <summary>
	/// Define notifications
	/// </summary>
	[SuperTriggerEvent(reachedEndEventName, reachedEndEventDesc)]
	public event EventHandler<EventArgs> reachedEndEvent {
		add {
			reachedEndInvoker += value;
		}
		remove {
			reachedEndInvoker -= value;
		}
	}
	
	[SuperTriggerEvent(reachedBeginningEventName, reachedBeginningEventDesc)]
	public event EventHandler<EventArgs> reachedBeginningEvent {
		add {
			reachedBeginningInvoker += value;
		}
		remove {
			reachedBeginningInvoker -= value;
		}
	}

	/// <summary>
	/// Base Component contained in the roll.
	/// </summary>
	/// <value>The base object.</value>
	[SuperTriggerProperty(baseObjectPropertyName, baseObjectPropertyDesc)]
	public BaseComponent baseObject {
		get {
			// The found child is cached in the serialized field, so the child search runs only
			// while the field is null. A destroyed object compares equal to null in Unity, which
			// makes the getter search again.
			if (_baseObject == null && this.transform.GetChildCount() > 0) {
				foreach (BaseComponent c in GetComponentsInChildren<BaseComponent>()) {
					if (c.gameObject != this.gameObject) {
						_baseObject = c;
						break;
					}
				}
			}
			
			return _baseObject;
		}
		
		set {
			_baseObject = value;
		}
	}

	/// <summary>
	/// Size of the Roll.
	/// </summary>
	/// <value>The size of the roll.</value>
	[SuperTriggerProperty(rollSizePropertyName, rollSizePropertyDesc)]
	public Vector2 rollSize {
		get {
			return _rollSize;
		}
		
		set {
			_rollSize = value;
			
			// The mask is updated first. UpdateMask also repositions the wrapper, so a new size
			// takes effect before the scroll step is copied.
			UpdateMask();
			UpdateSroll();
		}
	}

	/// <summary>
	/// Snap to specfic points within the Roll.
	/// </summary>
	/// <value><c>true</c> if use snap; otherwise, <c>false</c>.</value>
	[SuperTriggerProperty(useSnapPropertyName, useSnapPropertyDesc)]
	public bool useSnap {
		get {
			return _useSnap;
		}
		
		set {
			_useSnap = value;

			UpdateSroll();
		}
	}

	/// <summary>
	/// Denotes axes of pan.
	/// </summary>
	/// <value>The pan.</value>
	[SuperTriggerProperty(panPropertyName, panPropertyDesc)]
	public Pan pan {
		get {
			return _pan;
		}
		
		set {
			_pan = value;
			
			UpdateSroll();
		}
	}

	/// <summary>
	/// Soft edges for the Roll mask.
	/// </summary>
	/// <value>The softness.</value>
	[SuperTriggerProperty(softnessPropertyName, softnessPropertyDesc)]
	public Vector2 softness {
		get {
			return _softness;
		}
		
		set {
			// Each axis is clamped at zero, so a negative softness is stored as 0.
			_softness = new Vector2(Mathf.Max(value.x, 0), Mathf.Max(value.y, 0));
			
			UpdateMask();
		}
	}

	[SuperTriggerAction(moveNextActionName, moveNextActionDesc)]
	public void MoveNext() {
		// The switch has no AXIS_BOTH case. With both axes panning, Move Next and Move Previous do
		// nothing.
		switch (pan) {
			case Pan.X_AXIS:
				MoveRight();
				break;
			case Pan.Y_AXIS:
				MoveDown();
				break;
		}
	}

	[SuperTriggerAction(movePreviousActionName, movePreviousActionDesc)]
	public void MovePrevious() {
		switch (pan) {
			case Pan.X_AXIS:
				MoveLeft();
				break;
			case Pan.Y_AXIS:
				MoveUp();
				break;
		}
	}

	[SuperTriggerAction(moveLeftActionName, moveLeftActionDesc)]
	public void MoveLeft() {
		float moveUntil;
		Vector3 currentPos;
		// Every move action reads baseObject and its parent wrapper without a null check. They
		// must not run before SetObject or after RemoveObject.
		Vector2 size = baseObject.GetMainSize();
		
		// The limit is the wrapper offset that puts the content's left edge at the roll's left
		// edge. With content 900 wide and a roll 300 wide it is 450 - 150 = 300.
		moveUntil = (size.x / 2) - (rollSize.x / 2);

		currentPos = baseObject.transform.parent.localPosition;
		// The wrapper steps one roll width, or only the remainder when a full step would pass the
		// limit. From x = 100 with limit 300, 100 + 300 is not below 300, so it moves 200 and
		// stops exactly at 300.
		baseObject.transform.parent.Translate((currentPos.x + rollSize.x < moveUntil ? rollSize.x : (moveUntil - (baseObject.transform.parent.localPosition.x))), 
		                                      0, 
		                                      0);
		RaiseReachedEvent(currentPos.x, baseObject.transform.parent.localPosition.x, moveUntil, false);
	}
	
	[SuperTriggerAction(moveRightActionName, moveRightActionDesc)]
	public void MoveRight() {
		float moveUntil;
		Vector3 currentPos;
		Vector2 size = baseObject.GetMainSize();

		// This is the mirror limit, which puts the content's right edge at the roll's right edge.
		// For 900 and 300 it is -300.
		moveUntil = -((size.x / 2) - (rollSize.x / 2));

		currentPos = baseObject.transform.parent.localPosition;
		// The wrapper steps back one roll width, clamped at the negative limit. From x = -100 with
		// limit -300 it moves -200, not -300.
		baseObject.transform.parent.Translate((currentPos.x - rollSize.x > moveUntil ? -rollSize.x : moveUntil - (baseObject.transform.parent.localPosition.x)), 
		                                      0, 
		                                      0);
		RaiseReachedEvent(currentPos.x, baseObject.transform.parent.localPosition.x, moveUntil, true);
	}
	
	[SuperTriggerAction(moveUpActionName, moveUpActionDesc)]
	public void MoveUp() {
		float moveUntil;
		Vector3 currentPos;
		Vector2 size = baseObject.GetMainSize();
		
		// The negative limit is the top bound, since vertical start positions are negative (see
		// UpdateBaseObject). Content 900 high in a 300 roll gives -300.
		moveUntil = -((size.y / 2) - (rollSize.y / 2));		
		
		currentPos = baseObject.transform.parent.localPosition;
		baseObject.transform.parent.Translate(0, 
		                                      (currentPos.y - rollSize.y > moveUntil ? -rollSize.y : moveUntil - (baseObject.transform.parent.localPosition.y)), 
		                                      0);
		RaiseReachedEvent(currentPos.y, baseObject.transform.parent.localPosition.y, moveUntil, false);
	}
	
	[SuperTriggerAction(moveDownActionName, moveDownActionDesc)]
	public void MoveDown() {
		float moveUntil;
		Vector3 currentPos;
		Vector2 size = baseObject.GetMainSize();
		
		// The positive limit is the bottom bound. For 900 and 300 it is 300. The clamp works the
		// same way as in MoveLeft.
		moveUntil = (size.y / 2) - (rollSize.y / 2);
		
		currentPos = baseObject.transform.parent.localPosition;
		baseObject.transform.parent.Translate(0, 
		                                      (currentPos.y + rollSize.y < moveUntil ? rollSize.y : moveUntil - (baseObject.transform.parent.localPosition.y)), 
		                                      0);
		RaiseReachedEvent(currentPos.y, baseObject.transform.parent.localPosition.y, moveUntil, true);
	}

	/// <summary>
	/// Raises Reached End (isEnd) or Reached Beginning when a move brought the wrapper's offset
	/// along its axis from elsewhere to that end's limit.
	/// </summary>
	private void RaiseReachedEvent(float from, float to, float limit, bool isEnd) {
		if (!Mathf.Approximately(from, limit) && Mathf.Approximately(to, limit)) {
			RaiseReachedEvent(isEnd);
		}
	}

	private void RaiseReachedEvent(bool isEnd) {
		RaiseEvent(isEnd ? evReachedEnd : evReachedBeginning);
		RaiseEvent(isEnd ? reachedEndInvoker : reachedBeginningInvoker);
	}

	/// <summary>
	/// A drag steps the wrapper's scrollable: its last step shows the end, its first the beginning.
	/// </summary>
	private void OnScrollableEvent(object sender, UserEventArgs e) {
		SolnonexScrollable scrollable = (SolnonexScrollable)sender;
		if (e.type == UserEventType.Changed && (scrollable.CurrentStep == scrollable.StepQty || scrollable.CurrentStep == Point.One)) {
			RaiseReachedEvent(scrollable.CurrentStep == scrollable.StepQty);
		}
	}
	
	private MaskWindow rollMask {
		get {
			return this.gameObject.GetComponent<MaskWindow>();
		}
	}

	protected override void Awake() {
		base.Awake();
	}
	
	protected override void Start() {
		base.Start();
		
		TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
	}

	/// <summary>
	/// Removes the contained object, already added to the Roll.
	/// </summary>
	public void RemoveObject() {
		if (baseObject != null) {
			// This destroys the wrapper along with the content. The cached baseObject then reads
			// as null, so the getter searches the children again.
			DestroyImmediate(baseObject.transform.parent.gameObject, false);
		}
	}

	/// <summary>
	/// Sets the object so it may be activated within the Roll.
	/// </summary>
	/// <param name="wrapper">Wrapper.</param>
	/// <param name="component">Component.</param>
	public void SetObject(RollObjectTemplate wrapper, BaseComponent component) {
		// The wrapper is parented to the roll and centred. The component is then parented inside
		// it. Move actions, UpdateSroll and colliders all rely on the component's parent being
		// this wrapper.
		wrapper.transform.parent = this.transform;
		wrapper.transform.localPosition = Vector3.zero;
		baseObject = component;

		component.transform.parent = wrapper.transform;
		component.transform.localPosition = Vector3.zero;

		component.transform.localScale = Vector3.one;
		
		// The component is given the page's next layer before OnInstantiate runs.
		component.ChangeLayer(LayerManager.GetNextLayer(GetPage()));

		component.OnInstantiate();
		// Depth is set after OnInstantiate so it overrides any position set there. Groups sit at
		// -10 and other components at 10. Reset applies the same rule.
		component.transform.localPosition = new Vector3(0f, 0f, 10f);

		component.isRestrict = true;
		component.touchableSelf = false;
		
		if (component as GroupComponent != null) {
			component.transform.localPosition = new Vector3(0f, 0f, -10f);
		}

		// Scroll settings are pushed before the wrapper is positioned. Both read baseObject, which
		// was assigned above.
		UpdateSroll();
		UpdateBaseObject();
		
		foreach (Image3D i in component.GetComponentsInChildren<Image3D>(true)) {
			i.SetEffects(Image3D.EfxType.MASK);
		}

		// Group max-bound masks inside the content are destroyed here and again in Reset. Every
		// Image3D is switched to the mask effect instead, so the roll's mask window does the
		// clipping.
		foreach (GroupComponentMaxBoundMask gcmb in component.GetComponentsInChildren<GroupComponentMaxBoundMask>(true)) {
			DestroyImmediate(gcmb);
		}
	}
	
	private void UpdateMask() {
		// This does nothing until a MaskWindow sits on the same GameObject. The clip rect starts
		// at the origin and spans one roll size.
		if (rollMask == null) {
			return;
		}
		
		rollMask.clipRange = new Rect(0f, 0f, rollSize.x, rollSize.y);
		rollMask.clipSoftness = softness;

		UpdateBaseObject();
	}
	
	private void UpdateSroll() {
		if (baseObject == null) {
			return;
		}
		
		Vector2 canvasSize = Vector2.zero;
		SolnonexScrollable.Type type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
		
		switch (pan) {
			case Pan.X_AXIS:
				type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
				break;
			case Pan.Y_AXIS:
				type = SolnonexScrollable.Type.ONLY_VERTICAL;
				break;
			case Pan.AXIS_BOTH:
				type = SolnonexScrollable.Type.BOTH_AXIS;
				break;
		}
		
		// The wrapper must carry an SolnonexScrollable. The pan axis, the step of one roll size and
		// the snap flag are copied to it on every change, and the roll hears the steps it takes once.
		baseObject.transform.parent.GetComponent<SolnonexScrollable>().type = type;
		baseObject.transform.parent.GetComponent<SolnonexScrollable>().manualStep = rollSize;
		baseObject.transform.parent.GetComponent<SolnonexScrollable>().snapToSource = useSnap;
		baseObject.transform.parent.GetComponent<SolnonexScrollable>().UserEvent -= OnScrollableEvent;
		baseObject.transform.parent.GetComponent<SolnonexScrollable>().UserEvent += OnScrollableEvent;
	}
	
	private void UpdateBaseObject() {
		if (baseObject == null) {
			return;
		}
		
		Vector3 basePos = Vector3.zero;
		
		// The wrapper is placed so the content's top-left corner meets the roll's top-left corner.
		// With content 900x900 and a 300x300 roll, basePos = (300, -300). This equals the MoveLeft
		// and MoveUp limits, so the roll starts at the beginning on both axes.
		basePos.x += ((baseObject.GetMainSize().x / 2) - (rollSize.x / 2));
		basePos.y -= ((baseObject.GetMainSize().y / 2) - (rollSize.y / 2));
		
		baseObject.transform.parent.localPosition = basePos;
		
		(baseObject.transform.parent.GetComponent<Collider>() as BoxCollider).size = (Vector2.Scale(baseObject.GetMainSize(), colliderScale));
	}
	
	public override void Reset() {
		base.Reset();

		// Reset applies the mask first, then scroll settings, then wrapper position. It then
		// reapplies mask effects and content depth.
		UpdateMask();
		UpdateSroll();
		UpdateBaseObject();

		if (baseObject != null) {
			foreach (Image3D i in baseObject.GetComponentsInChildren<Image3D>(true)) {
				i.SetEffects(Image3D.EfxType.MASK);
			}
		}

		if (baseObject != null) {
			baseObject.transform.localPosition = new Vector3(baseObject.transform.localPosition.x,
			                                                 baseObject.transform.localPosition.y,
			                                                 (baseObject as GroupComponent != null ? -10f : 10f));

			foreach (GroupComponentMaxBoundMask gcmb in baseObject.GetComponentsInChildren<GroupComponentMaxBoundMask>(true)) {
				DestroyImmediate(gcmb);
			}
		}
	}

	#region implemented abstract members of BaseComponent
	public override string name {
		get {
			return "Roll";
		}
	}

	public override void OnInstantiate() {
		base.OnInstantiate();
		
		if (baseObject != null) {
			baseObject.OnInstantiate();
		}
	}
	
	public override BoxCollider GetMainCollider() {
		return (baseObject != null ? baseObject.transform.parent.GetComponent<Collider>() as BoxCollider : null);
	}
	
	public override void UpdateCollider() {
		
	}
	
	public override Vector2 GetMainSize() {
		// The roll reports its window size times scale, not the size of its content.
		return Vector2.Scale(rollSize, scale);
	}
	
	public override void OnRevert() {
		if (baseObject != null) {
			baseObject.OnRevert();
		}
	}
	
	public override void OnCluster() {
		
	}
	
	public override GameObject[] GetChildren() {
		return (baseObject != null ? new GameObject[] { baseObject.gameObject } : (new GameObject[0]));
	}
	
	public override void RemoveChild(GameObject child, bool destroy = true) {
		RemoveObject();
	}

	protected override void HideColliders_Child() {
		if (baseObject != null) {
			// Image content is never touchable itself. Other content follows the roll's
			// touchability, and the wrapper collider is always enabled or disabled with it.
			baseObject.touchableSelf = (baseObject.GetComponent<ImageComponent>() != null ? false : touchableInHierarchy);
			baseObject.transform.parent.GetComponent<Collider>().enabled = touchableInHierarchy;
		}
	}

	protected override void HideMeshes() {
		if (baseObject != null) {
			baseObject.visibleSelf = visibleInHierarchy;
		}
	}
	#endregion
	
	
	#region implemented abstract members of BaseComponent
	public override Dictionary<string, Action> actionsList {
		get {
			if (_actionsList == null) {
				// The dictionary is built once and then cached. Add throws if the base list
				// already has one of these names.
				_actionsList = new Dictionary<string, Action>(base.actionsList);
				
				_actionsList.Add(moveNextActionName, MoveNext);
				_actionsList.Add(movePreviousActionName, MovePrevious);
				_actionsList.Add(moveUpActionName, MoveUp);
				_actionsList.Add(moveDownActionName, MoveDown);
				_actionsList.Add(moveLeftActionName, MoveLeft);
				_actionsList.Add(moveRightActionName, MoveRight);
			}
			
			return _actionsList;
		}
	}
	

	public override Dictionary<string, EventHandler<EventArgs>> eventsList {
		get {
			if (_eventsList == null) {
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
				
				// Event entries are placeholders with no handler. The handlers are stored in the
				// invoker fields through the custom add and remove accessors.
				_eventsList.Add(evReachedEnd, null);
				_eventsList.Add(evReachedBeginning, null);
			}
			
			return _eventsList;
		}
	}
	#endregion

	/// <summary>
	/// The values are serialized in _pan, so renumbering them would change saved rolls.
	/// </summary>
	public enum Pan {
		X_AXIS = 0,
		Y_AXIS = 1,
		AXIS_BOTH = 2,
	}

}
