/*
 * Drives a dial gauge whose pointer image turns between minAngle and maxAngle according to
 * currentValue. Every setter that affects the pointer calls UpdatePointer, which recomputes the
 * target angle currentAngle. In edit mode that angle is applied at once; in play mode Update eases
 * the pointer's parent toward it every frame. The value changes through four actions, clamped to
 * minValue..maxValue, or, when basedOnLabel is set, by parsing a numeric TextComponent's text each
 * frame, with step and range copied from that label in Start. UpdateAnglesDir samples the two end
 * directions that the gizmos draw.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GaugeComponent : BaseComponent 
{
	#region Global variables
	public Image3D				backgroundImage;
	public Image3D				pointerImage;
	/// <summary>
	/// Rotated to each end angle in UpdateAnglesDir; the position of its first child marks the
	/// direction of the pointer tip.
	/// </summary>
	public Transform			pointerGhost;
	
	/// <summary>
	/// Not serialized; Start sets it and ResetValue returns to it.
	/// </summary>
	float						startValue;
	[HideInInspector]
	[SerializeField]
	float						currentAngle;
	[SerializeField]
	[HideInInspector]
	Vector3						minAngleDir;
	[SerializeField]
	[HideInInspector]
	Vector3						maxAngleDir;
	#endregion
	
	#region Get/Set variables
	[SerializeField]
	[HideInInspector]
	Vector2						_backgroundSize = new Vector2(192,130);
	const string backgroundSizePropertyName = "Background Size";
	const string backgroundSizePropertyDesc = "Description for the <b>Background Size</b> property.";
	[SuperTriggerProperty(backgroundSizePropertyName,
						  backgroundSizePropertyDesc)]
	public Vector2 backgroundSize
	{
		get{
			return _backgroundSize;
		}
		
		set{
			// The chained assignment stores the size and applies it to the background image in one
			// step.
			backgroundImage.currentSize = _backgroundSize = value;
		}
	}
	
	[HideInInspector]
	[SerializeField]
	Vector2						_pointerSize = new Vector2(10, 86);
	const string pointerSizePropertyName = "Pointer Size";
	const string pointerSizePropertyDesc = "Description for the <b>Pointer Size</b> property.";
	[SuperTriggerProperty(pointerSizePropertyName,
						  pointerSizePropertyDesc)]
	public Vector2 pointerSize
	{
		get{
			return _pointerSize;
		}
		
		set{
			// The pointer's offset from its pivot depends on its height, so UpdatePointer
			// positions it again.
			pointerImage.currentSize = _pointerSize = value;
			UpdatePointer();
		}
	}
	
	[SerializeField]
	[HideInInspector]
	Vector2						_pointerPos = Vector2.zero;
	const string pointerPosPropertyName = "Pointer Pos";
	const string pointerPosPropertyDesc = "Description for the <b>Pointer Pos</b> property.";
	[SuperTriggerProperty(pointerPosPropertyName,
						  pointerPosPropertyDesc)]
	public Vector2 pointerPos
	{
		get{
			return _pointerPos;
		}
		
		set{
			_pointerPos = value;
			// Moves the pivot, which is the pointer's parent, and keeps its z, so the pointer
			// turns around the new point.
			pointerImage.transform.parent.localPosition = new Vector3(value.x, value.y, pointerImage.transform.parent.localPosition.z);
		}
	}
	
	[SerializeField]
	[HideInInspector]
	float						_currentValue = 0;
	const string currentValuePropertyName = "Current Value";
	const string currentValuePropertyDesc = "Description for the <b>Current Value</b> property.";
	[SuperTriggerProperty(currentValuePropertyName,
						  currentValuePropertyDesc)]
	public float currentValue
	{
		get {return _currentValue;}
		
		set {
			// When basedOnLabel re-parses the same number every frame, this check skips
			// UpdatePointer.
			if (value != _currentValue) {
				_currentValue = value;
				UpdatePointer();
			}
		}
	}
	
	[HideInInspector]
	[SerializeField]
	float						_minValue = 0;
	const string minValuePropertyName = "Min Value";
	const string minValuePropertyDesc = "Description for the <b>Min Value</b> property.";
	[SuperTriggerProperty(minValuePropertyName,
						  minValuePropertyDesc)]
	public float minValue
	{
		get {return _minValue;}
		
		set {
			_minValue = value;
			// The angle calculation in UpdatePointer does not use minValue; it only bounds
			// Increment and Decrement.
			UpdatePointer();
		}
	}
	
	[SerializeField]
	[HideInInspector]
	float						_maxValue = 70;
	const string maxValuePropertyName = "Max Value";
	const string maxValuePropertyDesc = "Description for the <b>Max Value</b> property.";
	[SuperTriggerProperty(maxValuePropertyName,
						  maxValuePropertyDesc)]
	public float maxValue
	{
		get {return _maxValue;}
		
		set {
			_maxValue = value;
			UpdatePointer();
		}
	}
	
	[SerializeField]
	[HideInInspector]
	float						_incrementValue = 1;
	const string incrementValuePropertyName = "Increment Value";
	const string incrementValuePropertyDesc = "Description for the <b>Increment Value</b> property.";
	[SuperTriggerProperty(incrementValuePropertyName,
						  incrementValuePropertyDesc)]
	public float incrementValue
	{
		get {return _incrementValue;}
		
		set {
			// A negative step becomes 0, so Increment never lowers the value.
			_incrementValue = Mathf.Max(value, 0f);
		}
	}
	
	[HideInInspector]
	[SerializeField]
	int							_maxAngle = -113;
	const string maxAnglePropertyName = "Max Angle";
	const string maxAnglePropertyDesc = "Description for the <b>Max Angle</b> property.";
	[SuperTriggerProperty(maxAnglePropertyName,
						  maxAnglePropertyDesc)]
	public int maxAngle
	{
		get {return _maxAngle;}
		
		set {
			if (value != _maxAngle) {
				_maxAngle = value;
				UpdatePointer();
				// Recomputes the gizmo end directions for the new angle.
				UpdateAnglesDir();
			}
		}
	}
	
	[HideInInspector]
	[SerializeField]
	int							_minAngle = 113;
	const string minAnglePropertyName = "Min Angle";
	const string minAnglePropertyDesc = "Description for the <b>Min Angle</b> property.";
	[SuperTriggerProperty(minAnglePropertyName,
						  minAnglePropertyDesc)]
	public int minAngle
	{
		get {return _minAngle;}
		
		set {
			if (value != _minAngle) {
				_minAngle = value;
				UpdatePointer();
				UpdateAnglesDir();
			}
		}
	}
	
	[SerializeField]
	[HideInInspector]
	bool						_basedOnLabel;
	const string basedOnLabelPropertyName = "Based On Label";
	const string basedOnLabelPropertyDesc = "Description for the <b>Based On Label</b> property.";
	[SuperTriggerProperty(basedOnLabelPropertyName,
						  basedOnLabelPropertyDesc)]
	public bool basedOnLabel
	{
		get { return _basedOnLabel; }
		set { _basedOnLabel = value; }
	}
	
	[SerializeField]
	[HideInInspector]
	TextComponent				_labelComponent;
	const string labelComponentPropertyName = "Label Component";
	const string labelComponentPropertyDesc = "Description for the <b>Label Component</b> property.";
	[SuperTriggerProperty(labelComponentPropertyName,
						  labelComponentPropertyDesc)]
	public TextComponent labelComponent
	{
		get { return _labelComponent; }
		set { _labelComponent = value; }
	}
	#endregion
	
	#region Actions
	const string incrementActionName = "Increment";
	const string incrementActionDesc = "Description for the <b>Increment</b> action.";
	[SuperTriggerAction(incrementActionName,
						incrementActionDesc)]
	public void Increment()
	{
		if (!basedOnLabel)
		{
			// Clamps to the range, e.g. value 69.5, step 1, max 70: Min(70, 70.5) = 70 and Max(0,
			// 70) = 70.
			currentValue = Mathf.Max(minValue, Mathf.Min(maxValue, (currentValue + incrementValue)));
		}
	}
	
	const string decrementActionName = "Decrement";
	const string decrementActionDesc = "Description for the <b>Decrement</b> action.";
	[SuperTriggerAction(decrementActionName,
						decrementActionDesc)]
	public void Decrement()
	{
		if (!basedOnLabel)
		{
			currentValue = Mathf.Max(minValue, Mathf.Min(maxValue, (currentValue - incrementValue)));
		}
	}
	
	const string resetValueActionName = "Reset Value";
	const string resetValueActionDesc = "Description for the <b>Reset Value</b> action.";
	[SuperTriggerAction(resetValueActionName,
						resetValueActionDesc)]
	public void ResetValue()
	{
		if (!basedOnLabel)
		{
			// startValue stays 0 until Start has run.
			currentValue = startValue;
		}
	}
	
	const string zeroValueActionName = "Zero Value";
	const string zeroValueActionDesc = "Description for the <b>Zero Value</b> action.";
	[SuperTriggerAction(zeroValueActionName,
						zeroValueActionDesc)]
	public void ZeroValue()
	{
		if (!basedOnLabel)
		{
			currentValue = 0;
		}
	}
	#endregion
	
	#region Inherited Methods
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
		
		// Raises the access event with the UNVISITED code when the gauge starts.
		TriggerAccessEvent((int)ComponentAcessDescription.UNVISITED);
		
		// Captured before the label overrides the range, so Reset Value returns to the serialized
		// value.
		startValue = currentValue;
		
		if (basedOnLabel)
		{
			// Label mode is kept only for an existing label of type INTNUMBER or FLOATNUMBER;
			// otherwise the gauge falls back to its own actions.
			if (labelComponent == null || 
				(labelComponent.labelType != TextComponent.LabelType.INTNUMBER &&
				 labelComponent.labelType != TextComponent.LabelType.FLOATNUMBER))
			{
				basedOnLabel = false;
			}
			else
			{
				incrementValue = labelComponent.incrementValue;
				// These setters also call UpdatePointer, so the pointer takes on the label's range
				// straight away.
				minValue = labelComponent.minValue;
				maxValue = labelComponent.maxValue;
			}
		}
	}
	
	void Update()
	{
		if (basedOnLabel)
		{
			// float.Parse uses the current culture and throws FormatException on text that is not
			// a number.
			currentValue = float.Parse(labelComponent.labelValue);
		}
		Vector3 ang = pointerImage.transform.parent.localEulerAngles;
		// Each frame covers 25% of the remaining shortest angular gap, e.g. from 0 toward 100: 25,
		// then 43.75; so the speed depends on frame rate.
		ang.z = Mathf.LerpAngle(ang.z, currentAngle, 0.25f);
		
		pointerImage.transform.parent.localEulerAngles = ang;
	}
	#endregion
	
	#region Public Methods
	public void SetBackgroundTexture(Texture texture, UserData imageData)
	{
		backgroundImage.Init(texture, imageData);
	}
	
	public void SetPointerTexture(Texture texture, UserData imageData)
	{
		pointerImage.Init(texture, imageData);
		UpdatePointer();
	}
	#endregion
	
	#region Private Methods
	void UpdatePointer()
	{
		// Places the pointer 45% of its height above the pivot, e.g. height 86 gives 38.7.
		pointerImage.transform.localPosition = new Vector3(0, pointerImage.currentSize.y * 0.45f, 0);
		// The fraction runs from 0, not from minValue, and Mathf.Lerp clamps it to 0..1. For
		// example, min 113, max -113, value 35 and maxValue 70 give t = 0.5 and an angle of 0.
		currentAngle = Mathf.Lerp(minAngle, maxAngle, currentValue / maxValue);
		// Without play mode Update does not run, so the rotation is applied directly here.
		if (!Application.isPlaying)
		{
			Vector3 ang = pointerImage.transform.parent.localEulerAngles;
			ang.z = currentAngle;
			pointerImage.transform.parent.localEulerAngles = ang;
		}
	}
	
	void UpdateAnglesDir()
	{
		// Keeps the ghost's x and y rotation, sets z to each end in turn and measures the world
		// offset from the ghost to its first child.
		Vector3 tempAngle = pointerGhost.localEulerAngles;
		tempAngle.z = minAngle;
		pointerGhost.localEulerAngles = tempAngle;
		minAngleDir = (pointerGhost.GetChild(0).position - pointerGhost.position).normalized;
		
		tempAngle.z = maxAngle;
		pointerGhost.localEulerAngles = tempAngle;
		maxAngleDir = (pointerGhost.GetChild(0).position - pointerGhost.position).normalized;
	}
	#endregion
	
	#region GUI
	void OnDrawGizmos()
	{
		// Rays start at the pivot in this component's local space and are 1.5 times the pointer's
		// height long.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.cyan;
		Gizmos.DrawRay(pointerImage.transform.parent.localPosition, minAngleDir * pointerImage.currentSize.y * 1.5f);
		
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(pointerImage.transform.parent.localPosition, maxAngleDir * pointerImage.currentSize.y * 1.5f);
	}

	#endregion
	
	#region Inherited Methods
	public override void Reset()
	{
		base.Reset();
	}
	
	public override string name
	{
		get { return "Gauge"; }
	}
	
	public override void OnInstantiate()
	{
		base.OnInstantiate();
		backgroundImage.Reset();
		// Both images are reset when the gauge is instantiated, and again on revert.
		pointerImage.Reset();
	}
	
	public override Texture GetMainTexture()
	{
		return backgroundImage.texture;
	}
	
	public override BoxCollider GetMainCollider()
	{
		return null;
	}
	
	public override void UpdateCollider()
	{
	}
	
	public override Vector2 GetMainSize()
	{
		// The background's current size, multiplied component-wise by scale.
		return Vector2.Scale(backgroundImage.currentSize, scale);
	}
	
	public override void OnRevert()
	{
		backgroundImage.Reset();
		pointerImage.Reset();
	}
	
	public override void OnCluster()
	{
	}
	#endregion
	
	#region Hierarchy visibility
	protected override void HideColliders_Child()
	{
	}
	
	protected override void HideMeshes()
	{
		// Turns the renderers on or off without deactivating the objects.
		backgroundImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
		pointerImage.GetComponent<Renderer>().enabled = visibleInHierarchy;
	}
	#endregion
	
	#region Editor Only
	public override Dictionary<string, Action> actionsList 
	{ 
		get
		{
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action>(base.actionsList);
				// Adds the four actions to the base entries; Add throws if any of these names is
				// already a key.
				_actionsList.Add(incrementActionName, Increment);
				_actionsList.Add(decrementActionName, Decrement);
				_actionsList.Add(zeroValueActionName, ZeroValue);
				_actionsList.Add(resetValueActionName, ResetValue);

			}
			return _actionsList; 
		}
	}
	
	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{ 
		get
		{
			if (_eventsList == null)
			{
				// Adds no events of its own beyond the base list.
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
			}
			return _eventsList; 
		}
	}
	#endregion
}
