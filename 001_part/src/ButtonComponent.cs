using UnityEngine;
using System;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

public class ButtonComponent : BaseComponent
{
	#region Constants

	/// <summary>
	/// Selects whether the image, the label or both are drawn; HideMeshes and UpdateCollider both
	/// branch on it.
	/// </summary>
	public enum ShowType {TEXT, IMAGE, TEXTANDIMAGE}
	/// <summary>
	/// ONE and TWO run the button on the on/off pressed flag, and every other value runs it on the
	/// zero-based currentState. For the lettered values, the number of states is the value's
	/// position plus one.
	/// </summary>
	public enum States {ONE, TWO, THREE, FOUR, FIVE, N}

	private const string showTypePropertyName = "Show Type";
	private const string showTypePropertyDesc = "Description for the <b>Show Type</b> property.";

	private const string statesPropertyName = "States";
	private const string statesPropertyDesc = "Description for the <b>States</b> property.";

	private const string buttonSizePropertyName = "Button Size";
	private const string buttonSizePropertyDesc = "Description for the <b>Button Size</b> property.";

	private const string viewSizePropertyName = "View Size";
	private const string viewSizePropertyDesc = "Description for the <b>View Size</b> property.";

	private const string labelPropertyName = "Label";
	private const string labelPropertyDesc = "Description for the <b>Label</b> property.";

	private const string enabledPropertyName = "Enabled";
	private const string enabledPropertyDesc = "Description for the <b>Enabled</b> property.";

	private const string pressedPropertyName = "Pressed";
	private const string pressedPropertyDesc = "Description for the <b>Pressed</b> property.";

	private const string currentStatePropertyName = "Current State";
	private const string currentStatePropertyDesc = "Description for the <b>Current State</b> property.";

	private const string numberOfStatesPropertyName = "Number of States";
	private const string numberOfStatesPropertyDesc = "Description for the <b>Number of States</b> property.";

	private const string doTouchActionName = "Do Touch";
	private const string doTouchActionDesc = "Description for the <b>Do Touch</b> action.";
	
	private const string turnButtonOnActionName = "Turn Button On";
	private const string turnButtonOnActionDesc = "Description for the <b>Turn Button On</b> action.";
	
	private const string turnButtonOffActionName = "Turn Button Off";
	private const string turnButtonOffActionDesc = "Description for the <b>Turn Button Off</b> action.";
	
	private const string enableButtonActionName = "Enable Button";
	private const string enableButtonActionDesc = "Description for the <b>Enable Button</b> action.";

	private const string disableButtonActionName = "Disable Button";
	private const string disableButtonActionDesc = "Description for the <b>Disable Button</b> action.";
	
	private const string switchEnabledActionName = "Switch Enabled";
	private const string switchEnabledActionDesc = "Description for the <b>Switch Enabled</b> action.";

	private const string switchStateActionName = "Change State";
	private const string switchStateActionDesc = "Changes the current state of the button to the sent value.";

	private const string buttonPressedEventName = "Button Pressed";
	private const string buttonPressedEventDesc = "Description for the <b>Button Pressed</b> event.";
	
	private const string buttonReleasedEventName = "Button Released";
	private const string buttonReleasedEventDesc = "Description for the <b>Button Released</b> event.";
	
	private const string stateChangedEventName = "State Changed";
	private const string stateChangedEventDesc = "Event called when State changes";
	
	/// <summary>
	/// The three state prefixes end in a space and are joined to a one-based state number, so
	/// entering state index 2 raises "Entering State 3". The eventsList getter builds its keys the
	/// same way, so the two must stay in step.
	/// </summary>
	public static readonly string evButtonPressed = "Button Pressed";
	public static readonly string evButtonReleased = "Button Released";
	public static readonly string evStateOut = "Leaving State ";
	public static readonly string evCurrentState = "Current State ";
	public static readonly string evStateIn = "Entering State ";

	private delegate void SetButtonState();

	#endregion
	#region Editor properties

	[HideInInspector][SerializeField]
	private ShowType _showType;
	[SuperTriggerProperty(showTypePropertyName, showTypePropertyDesc)]
	public ShowType showType
	{
		get { return _showType; }
		set 
		{
			// Changing the mode changes both which renderers are on and which bounds size the
			// collider, so both are refreshed.
			_showType = value;
			HideMeshes();
			UpdateCollider();
		}
	}

	[SerializeField][HideInInspector]
	private States _states;
	[SuperTriggerProperty(statesPropertyName, statesPropertyDesc)]
	public States states
	{ 
		get { return _states; }
		set 
		{ 
			_states = value;
			// N leaves numberOfStates unchanged so it can be set freely; for example THREE (value
			// 2) sets it to 3.
			if (value != States.N)
				numberOfStates = (int)value + 1;
		} 
	}

	[HideInInspector][SerializeField]
	private Vector2 _buttonSize = new Vector2 (300, 100);
	[SuperTriggerProperty(buttonSizePropertyName, buttonSizePropertyDesc)]
	public Vector2 buttonSize
	{
		get { return _buttonSize; }
		set 
		{
			// The explicit size overrides any earlier viewSize scaling of the image.
			mainImage.currentSize = value;
			_buttonSize = value;
			UpdateCollider();
		}
	}

	[HideInInspector][SerializeField]
	private float _viewSize = 1.0f;
	[SuperTriggerProperty(viewSizePropertyName, viewSizePropertyDesc)]
	public float viewSize
	{ 
		get { return _viewSize; } 
		set
		{ 
			_viewSize = value;
			// Scales from the image's original size, not the current one, so setting 2 and then 1
			// goes back to the original size instead of halving.
			mainImage.currentSize = mainImage.originalSize * value;
			UpdateCollider();
		} 
	}

	[SerializeField][HideInInspector]
	private string _label = string.Empty;
	[SuperTriggerProperty(labelPropertyName, labelPropertyDesc)]
	public string label
	{ 
		get { return _label; }
		set 
		{ 
			labelMesh.text = value;
			_label = value;
			UpdateCollider();
		} 
	}

	[HideInInspector][SerializeField]
	private bool _enabled = true;
	[SuperTriggerProperty(enabledPropertyName, enabledPropertyDesc)]
	public bool enabled
	{ 
		get { return _enabled; }
		set 
		{ 
			// Refreshes the texture (disabled texture or normal one), the renderers and the
			// collider, which HideColliders_Child turns off while disabled.
			_enabled = value;
			UpdateTexture(); 
			HideMeshes(); 
			HideColliders();
		} 
	}

	[SerializeField][HideInInspector]
	private bool _pressed = false;
	[SuperTriggerProperty(pressedPropertyName, pressedPropertyDesc)]
	public bool pressed
	{
		get { return _pressed; }
		set
		{
			// Only the texture and renderers are refreshed here; no pressed or released events are
			// raised, which is why Update can clear it silently.
			_pressed = value;
			UpdateTexture();
			HideMeshes();
		}
	}
	
	[HideInInspector][SerializeField]
	private bool _automaticStateSwitch = true;
	public bool automaticStateSwitch
	{
		get { return _automaticStateSwitch; }
		set { _automaticStateSwitch = value; }
	}

	[HideInInspector][SerializeField]
	private bool _triggerCurrentStateOnStateChange = true;
	public bool triggerCurrentStateOnStateChange
	{
		get { return _triggerCurrentStateOnStateChange; }
		set { _triggerCurrentStateOnStateChange = value; }
	}
	
	[HideInInspector][SerializeField]
	private int _currentState = 1;
	[SuperTriggerProperty(currentStatePropertyName, currentStatePropertyDesc)]
	public int currentState
	{ 
		get { return _currentState; }
		set 
		{
			// The events are raised before _currentState is written, so handlers that read
			// currentState still see the old index. Going from 0 to 2 raises "Leaving State 1",
			// "Entering State 3" and, if enabled, "Current State 3".
			if(_currentState != value)
			{
				RaiseEvent(evStateOut + (_currentState + 1).ToString());
				RaiseEvent(evStateIn + (value + 1).ToString());
				if(triggerCurrentStateOnStateChange)	RaiseEvent(evCurrentState + (value + 1).ToString());
			}
			// Reaching the last state raises the COMPLETED access every time it is set, even if it
			// was already current.
			if(value == _numberOfStates - 1) TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
			_currentState = value;
			UpdateTexture(); 
			HideMeshes();
		} 
	}

	[SerializeField][HideInInspector]
	private int _numberOfStates = 1;
	[SuperTriggerProperty(numberOfStatesPropertyName, numberOfStatesPropertyDesc)]
	public int numberOfStates
	{ 
		get { return _numberOfStates; }
		set 
		{
			// Setting the same count does nothing, so the cached lists and textures survive
			// repeated assignment.
			if(value != _numberOfStates)
			{
				// The cached action and event lists are dropped so their getters rebuild them with
				// per-state entries for the new count.
				_eventsList = null;
				_actionsList = null;
				// Only more than two states gets a per-state texture array; two or fewer use the
				// on/off/disabled textures, and the array is dropped.
				if(value > 2)
				{
					Texture[] oldArray = stateTextures;
					stateTextures = new Texture[value];
					for(int i = 0; i < value ; i++)
					{
						// Keeps existing textures at the same indices and fills the rest with the
						// default. Growing from 3 to 5 keeps slots 0 to 2 and fills 3 and 4;
						// shrinking keeps the leading slots.
						if(oldArray != null && i < oldArray.Length && oldArray[i] != null)
						{
							stateTextures[i] = oldArray[i];
						}
						else stateTextures[i] = defaultStateTeture;
					}
				}
				else
				{
					stateTextures = null;
				}
			}
			_numberOfStates = value; 
		} 
	}

	public Texture defaultStateTeture;

	[HideInInspector]
	public Texture onTexture;

	[HideInInspector]
	public Texture offTexture;

	[HideInInspector]
	public Texture disabledTexture;

	[HideInInspector]
	public Texture[] stateTextures = null;

	public Image3D mainImage;
	
	public TextMesh labelMesh;

	[SerializeField][HideInInspector]
	private ButtonGroupingManager groupManager;

	[SuperTriggerAction(doTouchActionName, doTouchActionDesc)]
	public void DoTouch()
	{
		// A disabled button ignores the action entirely.
		if(!enabled) return;

		OnActivate();
		
		// For ONE the second OnActivate undoes the first, so one call presses and releases,
		// raising both the pressed and released events.
		if(states == States.ONE)
			OnActivate();
	}

	[SuperTriggerAction(turnButtonOnActionName, turnButtonOnActionDesc)]
	public void TurnButtonOn()
	{
		if (states == States.ONE || states == States.TWO) 
		{
			// Repeated calls while already pressed raise nothing. COMPLETED and the pressed events
			// fire before pressed is set, so handlers still see the unpressed state.
			if(!pressed)
			{
				TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				RaiseEvent(evButtonPressed);
				RaiseEvent(buttonPressedInvoker);
				pressed = true;
				// In a managed group a TWO button behaves like one option in a set: turning it on
				// makes the manager switch the others off.
				if(isManagedProperty && groupManager != null && states == States.TWO)
				{
					groupManager.TurnAllOffButMe(this);
				}
			}
		}
		else currentState = numberOfStates - 1;

	}
	
	[SuperTriggerAction(turnButtonOffActionName, turnButtonOffActionDesc)]
	public void TurnButtonOff()
	{
		if (states == States.ONE || states == States.TWO) 
		{
			if(pressed)
			{
				RaiseEvent(evButtonReleased);
				RaiseEvent(buttonReleasedInvoker);
				pressed = false;
			}
		}
		else currentState = 0;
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
	
	[SuperTriggerAction(switchStateActionName, switchStateActionDesc)]
	public void SetStateTo(int state)
	{
		// Ignored for ONE and TWO. The state-changed invoker fires after currentState has been
		// updated, and it fires even when the index did not change.
		if(states != States.ONE && states != States.TWO)
		{
			currentState = state;
			RaiseEvent(stateChangedInvoker);
		}
	}
	
	[SuperTriggerEvent(buttonPressedEventName, buttonPressedEventDesc)]
	public event EventHandler<EventArgs> buttonPressedEvent
	{
		// The custom accessors store handlers in private delegates so RaiseEvent can invoke them
		// directly.
		add
		{
			buttonPressedInvoker += value;
		}
		remove
		{
			buttonPressedInvoker -= value;
		}
	}
	
	[SuperTriggerEvent(buttonReleasedEventName, buttonReleasedEventDesc)]
	public event EventHandler<EventArgs> buttonReleasedEvent
	{
		add
		{
			buttonReleasedInvoker += value;
		}
		remove
		{
			buttonReleasedInvoker -= value;
		}
	}
	
	[SuperTriggerEvent(stateChangedEventName, stateChangedEventDesc)]
	public event EventHandler<EventArgs> valueChangedEvent
	{
		add
		{
			stateChangedInvoker += value;
		}
		remove
		{
			stateChangedInvoker -= value;
		}
	}

	#endregion

	private EventHandler<EventArgs> buttonPressedInvoker;
	private EventHandler<EventArgs> buttonReleasedInvoker;
	private EventHandler<EventArgs> stateChangedInvoker;

	protected override void Awake()
	{
		base.Awake();
		// The gesture is added at runtime, and its begin and end callbacks drive all touch
		// handling below.
		MetaGesture mg = gameObject.AddComponent<MetaGesture>();
		mg.TouchPointBegan += OnTouchBegin;
		mg.TouchPointEnded += OnTouchEnd;
	}
	
	protected override void Start()
	{
		base.Start();
	}

	bool isTouching = false;
	Vector2 beginScreenPoint;
	bool windowsTouchLock = false;

	/// <summary>
	/// While a touch is tracked, the button's screen position is measured in inches (pixels divided
	/// by dpi). If the button moves at least 0.0787402 inches under the finger, the touch is
	/// dropped and pressed cleared, so moving content does not end in an activation.
	/// </summary>
	private void Update()
	{
		if(!isTouching)
			return;

		if(AppController.mainCameraInUse != null)
		{
			Vector2 currentScreenPoint = AppController.mainCameraInUse.WorldToScreenPoint(transform.position) / Screen.dpi;

			if(Vector2.Distance(currentScreenPoint, beginScreenPoint) >= 0.0787402f)
			{
				isTouching = false;
				pressed = false;
			}
		}
	}

	private void OnTouchBegin(object sender, MetaGestureEventArgs args)
	{
		// Touch begins within 0.1 s of the last accepted one are ignored. The Invoke string must
		// match the UnlockTouch method name or the lock never clears.
		if(windowsTouchLock) return;

		windowsTouchLock = true;
		Invoke("UnlockTouch", 0.1f);

		// TWO buttons are not tracked, so their touch end never activates them; other modes are
		// tracked and checked again on touch end.
		if(states != States.TWO)
		{
			isTouching = true;
			beginScreenPoint = AppController.mainCameraInUse.WorldToScreenPoint(transform.position) / Screen.dpi;
		}

		// ONE and TWO react as soon as the finger goes down. For ONE this turns it on, and the
		// matching turn-off comes from OnTouchEnd. Multi-state buttons advance only on touch end.
		if(states == States.ONE || states == States.TWO)
			OnActivate();
	}

	private void OnTouchEnd(object sender, MetaGestureEventArgs args)
	{
		RaycastHit hitInfo = new RaycastHit();

		// If the touch ends off this collider, the touch is cancelled and a push button released, so
		// lifting the finger outside the button does not activate it; a toggle keeps its state.
		if(touchableInHierarchy && !GetComponent<Collider>().Raycast(args.TouchPoint.Layer.Camera.ScreenPointToRay(args.TouchPoint.Position), out hitInfo, float.MaxValue))
		{
			isTouching = false;
			if(states == States.ONE) TurnButtonOff();
		}

		// Reached only if the touch was still tracked, so a touch cancelled by movement or by
		// ending off the collider does nothing here. For ONE this second activation releases the
		// button.
		if(isTouching && states != States.TWO)
		{
			isTouching = false;
			OnActivate();	
		}
	}

	void UnlockTouch()
	{
		windowsTouchLock = false;
	}

	private void OnActivate()
	{
		// Grouped TWO buttons leave the decision to the group manager; everything else toggles
		// locally.
		if(isManagedProperty && groupManager != null && states == States.TWO)
		{
			groupManager.OnButtonPress(this);
		}
		else
			ToggleState();
	}

	/// <summary>
	/// For ONE and TWO this flips pressed through TurnButtonOn/Off, so their events fire. For other
	/// modes it advances currentState.
	/// </summary>
	public void ToggleState()
	{
		if(states == States.ONE || states == States.TWO)
		{
			if(!pressed)
			{
				TurnButtonOn();
				return;
			}
			else
			{
				TurnButtonOff();
			}
		}
		else
		{
			if(automaticStateSwitch)
			{
				// Wraps to the first state. With 3 states, index 2 goes to 0 and 0 goes to 1.
				if ((currentState + 1) >= numberOfStates)
					currentState = 0;
				else
					currentState += 1;
			}
			else
			{
				// With automatic switching off, the state stays put and only the current one-based
				// state is announced again.
				RaiseEvent(evCurrentState + (currentState + 1).ToString());
			}
		}
	}
	
	/// <summary>
	/// This and the setters below always store the texture, but only reinitialise the image when
	/// that texture matches what the button is showing now.
	/// </summary>
	public void SetOnTexture(Texture texture, UserData imageData)
	{
		onTexture = texture;
		if(enabled && pressed)
		{
			mainImage.Init(texture, imageData);
		}
	}

	public void SetOffTexture(Texture texture, UserData imageData)
	{
		offTexture = texture;
		if(enabled && !pressed)
		{
			mainImage.Init(texture, imageData);
		}
	}
	
	public void SetDisabledTexture(Texture texture, UserData imageData)
	{
		disabledTexture = texture;
		if(!enabled)
		{
			mainImage.Init(texture, imageData);
		}
	}

	public void SetStateTexture(int state, Texture texture, UserData imageData)
	{
		// The state is zero-based, and stateTextures exists only when numberOfStates is above two.
		stateTextures[state] = texture;
		if(enabled && state == currentState)
		{
			mainImage.Init(texture, imageData);
		}
	}
	
	private void UpdateTexture()
	{
		// A null texture for the current case leaves the image's existing texture in place rather
		// than clearing it.
		if (states == States.ONE || states == States.TWO) 
		{
			if (enabled && !pressed)
			{
				if (offTexture != null)
				{
					mainImage.texture = offTexture;
				}
			}
			
			else if (enabled && pressed)
			{
				if (onTexture != null)
				{
					mainImage.texture = onTexture;
				}
			}
			else if (disabledTexture != null)
			{
				mainImage.texture = disabledTexture;
			}
		}
		else
		{
			if(enabled)
			{
				if (stateTextures[currentState] != null)
				{
					mainImage.texture = stateTextures[currentState];
				}
			}
			else if (disabledTexture != null)
			{
				mainImage.texture = disabledTexture;
			}

		}
	}
	
	public void UpdateLabelFont(Font font, int fontSize, Color fontColor)
	{
		// A new font gets a fresh copy of its material and loses any custom effect material, so
		// the label is drawn with the new font's glyphs. Size and colour are assigned only when
		// they change.
		if(font != labelMesh.font)
		{
			labelMesh.font = font;
			ImageEfxBehaviour labelEfx = labelMesh.gameObject.GetComponent<ImageEfxBehaviour>();
			labelEfx.customMaterial = null;
			labelMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
		}
		if(fontSize != labelMesh.fontSize)
		{
			labelMesh.fontSize = fontSize;
		}
		if(fontColor != labelMesh.color)
		{
			labelMesh.color = fontColor;
		}
	}

	/// <summary>
	/// Re-applies the texture and collider from the stored fields after the base reset.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		UpdateTexture();
		UpdateCollider();
	}
	
	public override string name
	{
		get{return "Button";}
	}

	/// <summary>
	/// Puts the image back to its initial state, marks the label effect as 360 (isThreeSixty), and
	/// then picks up any group membership.
	/// </summary>
	public override void OnInstantiate()
	{
		base.OnInstantiate();

		mainImage.Reset();
		ImageEfxBehaviour labelEfx = labelMesh.gameObject.GetComponent<ImageEfxBehaviour>();
		labelEfx.isThreeSixty = true;
		labelEfx.UpdateShader();
		OnCluster();
	}
	
	public override Texture GetMainTexture()
	{
		return mainImage.texture;
	}

	public override BoxCollider GetMainCollider()
	{
		return this.transform.GetComponent<Collider>() as BoxCollider;
	}

	/// <summary>
	/// In TEXT mode the label renderer's bounds size is scaled per axis by colliderScale divided by
	/// this component's scale, with depth kept as is. Otherwise the image's current size is scaled
	/// by colliderScale, and depth becomes 0.
	/// </summary>
	public override void UpdateCollider()
	{
		(GetComponent<Collider>() as BoxCollider).size = showType == ShowType.TEXT ? Vector3.Scale(labelMesh.GetComponent<Renderer>().bounds.size, new Vector3(colliderScale.x / (this.scale.x), colliderScale.y / (this.scale.y), 1.0f)) : (Vector3)Vector2.Scale(mainImage.currentSize, colliderScale);
	}

	public override Vector2 GetMainSize()
	{
		// Uses the same source as the collider (label bounds or image size), scaled by the
		// component's scale.
		return Vector2.Scale(showType == ShowType.TEXT ? (Vector2)labelMesh.GetComponent<Renderer>().bounds.size : mainImage.currentSize, scale);
	}

	public override void OnRevert()
	{
		mainImage.Reset();
	}

	/// <summary>
	/// When grouped, reuses the first group's manager or adds one, marks this button as managed and
	/// refreshes the manager. When ungrouped, it leaves the old manager and forgets it.
	/// </summary>
	public override void OnCluster()
	{
		if(isGrouped)
		{
			groupManager = GetFirstGroup().gameObject.GetComponent<ButtonGroupingManager>();
			if(groupManager == null)
				groupManager = GetFirstGroup().gameObject.AddComponent<ButtonGroupingManager>();
			
			isManagedProperty = true;
			groupManager.Refresh();
		}
		else if(groupManager != null)
		{
			groupManager.Destroy(this);
			groupManager = null;
		}
	}

	public override Dictionary<string, Action> actionsList 
	{
		get 
		{
			// Built once and cached until numberOfStates clears it; the base entries are copied
			// first and this button's actions are added to them.
			if(_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action> (base.actionsList);
				_actionsList.Add(doTouchActionName, DoTouch);
				_actionsList.Add(turnButtonOnActionName, TurnButtonOn);
				_actionsList.Add(turnButtonOffActionName, TurnButtonOff);
				_actionsList.Add(switchEnabledActionName, SwitchEnabled);
				_actionsList.Add(enableButtonActionName, EnableButton);
				_actionsList.Add(disableButtonActionName, DisableButton);

				if(states != States.ONE && states != States.TWO)
				{
					for(int i = 0 ; i < numberOfStates; i++ )
					{
						// nI is declared inside the loop, so each delegate captures its own copy
						// and sets its own zero-based index, while the action name shows the
						// one-based number.
						int nI;
						int.TryParse(i.ToString(), out nI);
						_actionsList.Add(TextManager.GetText("Change Button State to") + " " + (i + 1).ToString(), 
						                 
						                 delegate() 
						                 {
							SetStateTo(nI);
						}
						                 );
					}
				}
			}
			return _actionsList;
			
		}
	}
	
	public override Dictionary<string, EventHandler<EventArgs>> eventsList 
	{
		get 
		{
			if(_eventsList == null)
			{
				_eventsList = new Dictionary<string, EventHandler<EventArgs>> (base.eventsList);
				_eventsList.Add(evButtonPressed, null);
				_eventsList.Add(evButtonReleased, null);
				// THREE and above, the same modes that use currentState. Each state gets entering,
				// leaving and current entries with the one-based names raised by the currentState
				// setter.
				if((int)states > 1)
				{
					for(int i = 0; i < numberOfStates; i++)
					{
						_eventsList.Add(evStateIn + (i + 1).ToString(), null);
						_eventsList.Add(evStateOut + (i + 1).ToString(), null);
						_eventsList.Add(evCurrentState + (i + 1).ToString(), null);
					}
				}
			}
			return _eventsList;
		}
	}

	protected override void HideColliders_Child ()
	{
		// Touches reach the button only while it is both touchable in the hierarchy and enabled.
		gameObject.GetComponent<Collider>().enabled = touchableInHierarchy && enabled;
	}

	protected override void HideMeshes ()
	{
		// TEXTANDIMAGE shows both renderers, and nothing is shown while the hierarchy is hidden.
		mainImage.GetComponent<Renderer>().enabled = (visibleInHierarchy && (showType == ShowType.IMAGE || showType == ShowType.TEXTANDIMAGE));
		labelMesh.GetComponent<Renderer>().enabled = (visibleInHierarchy && (showType == ShowType.TEXT || showType == ShowType.TEXTANDIMAGE));
	}
}
