using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// <para>Plugin behaviour for adding drag and drop feature with collision behaviour.</para>
/// </summary>
public class FitBehaviour : BaseBehaviour
{
	/// <summary>
    /// Event trigger method for evSnappedRight
    /// </summary>
    public static readonly string evSnappedRight = "Snapped Right";
    
	/// <summary>
    /// Event trigger method for evSnappedWrong
    /// </summary>
    public static readonly string evSnappedWrong = "Snapped Wrong";
    
	/// <summary>
    /// Event trigger method for evReseted
    /// </summary>
    public static readonly string evReseted = "Fit Reseted";
    
	/// <summary>
    /// Event trigger method for evTouchDown
    /// </summary>
    public static readonly string evTouchDown = "Touch Down";
    
	/// <summary>
    /// Event trigger method for evTouchUp
    /// </summary>
    public static readonly string evTouchUp = "Touch Up";

	private const string snappedRightEventName = "Snapped Right";

	private const string snappedRightEventDesc = "Description for the <b>Snapped Right</b> event.";

	/// <summary>
	/// <b>"Snapped Right"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>Description for the <b>Snapped Right</b> event.</i>".
	/// <pre>
	///		@fitBehaviourRef.snappedRightEvent += ...;
	///		@fitBehaviourRef.snappedRightEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FitBehaviour.snappedRightEventName, FitBehaviour.snappedRightEventDesc)]
	public event EventHandler<EventArgs> snappedRightEvent
	{
		add
		{
			snappedRightInvoker += value;
		}
		remove
		{
			snappedRightInvoker -= value;
		}
	}
	private EventHandler<EventArgs> snappedRightInvoker;

	private const string snappedWrongEventName = "Snapped Wrong";

	private const string snappedWrongEventDesc = "Description for the <b>Snapped Wrong</b> event.";

	/// <summary>
	/// <b>"Snapped Wrong"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>Description for the <b>Snapped Wrong</b> event.</i>".
	/// <pre>
	///		@fitBehaviourRef.snappedWrongEvent += ...;
	///		@fitBehaviourRef.snappedWrongEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FitBehaviour.snappedWrongEventName, FitBehaviour.snappedWrongEventDesc)]
	public event EventHandler<EventArgs> snappedWrongEvent
	{
		add
		{
			snappedWrongInvoker += value;
		}
		remove
		{
			snappedWrongInvoker -= value;
		}
	}
	private EventHandler<EventArgs> snappedWrongInvoker;

	private const string resetedEventName = "Fit Reseted";

	private const string resetedEventDesc = "Description for the <b>Fit Reseted</b> event.";

	/// <summary>
	/// <b>"Fit Reseted"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>Description for the <b>Fit Reseted</b> event.</i>".
	/// <pre>
	///		@fitBehaviourRef.resetedEvent += ...;
	///		@fitBehaviourRef.resetedEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FitBehaviour.resetedEventName, FitBehaviour.resetedEventDesc)]
	public event EventHandler<EventArgs> resetedEvent
	{
		add
		{
			resetedInvoker += value;
		}
		remove
		{
			resetedInvoker -= value;
		}
	}
	private EventHandler<EventArgs> resetedInvoker;

	private const string touchDownEventName = "Touch Down";

	private const string touchDownEventDesc = "Description for the <b>Touch Down</b> event.";

	/// <summary>
	/// <b>"Touch Down"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>Description for the <b>Touch Down</b> event.</i>".
	/// <pre>
	///		@fitBehaviourRef.touchDownEvent += ...;
	///		@fitBehaviourRef.touchDownEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FitBehaviour.touchDownEventName, FitBehaviour.touchDownEventDesc)]
	public event EventHandler<EventArgs> touchDownEvent
	{
		add
		{
			touchDownInvoker += value;
		}
		remove
		{
			touchDownInvoker -= value;
		}
	}
	private EventHandler<EventArgs> touchDownInvoker;

	private const string touchUpEventName = "Touch Up";

	private const string touchUpEventDesc = "Description for the <b>Touch Up</b> event.";

	/// <summary>
	/// <b>"Touch Up"</b> event enables users to execute triggers from inside while the event is fired. Executed because "<i>Description for the <b>Touch Up</b> event.</i>".
	/// <pre>
	///		@fitBehaviourRef.touchUpEvent += ...;
	///		@fitBehaviourRef.touchUpEvent += delegate (object sender, EventArgs e) { ... };
	/// </pre>
	/// </summary>
	[SuperTriggerEvent(FitBehaviour.touchUpEventName, FitBehaviour.touchUpEventDesc)]
	public event EventHandler<EventArgs> touchUpEvent
	{
		add
		{
			touchUpInvoker += value;
		}
		remove
		{
			touchUpInvoker -= value;
		}
	}
	private EventHandler<EventArgs> touchUpInvoker;

	private const string allowWrongPropertyName = "Allow Wrong";

	private const string allowWrongPropertyDesc = "Description for the <b>Allow Wrong</b> property.";

	/// <summary>
	/// <b>"Allow Wrong"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.allowWrongPropertyName, FitBehaviour.allowWrongPropertyDesc)]
	public bool allowWrong
	{
		get
		{
			return _allowWrong;
		}
		set
		{
			_allowWrong = value;
		}
	}
	[HideInInspector, SerializeField]
	private bool _allowWrong;

	private const string snapToSourcePropertyName = "Snap to Source";

	private const string snapToSourcePropertyDesc = "Description for the <b>Snap to Source</b> property.";

	/// <summary>
	/// <b>"Snap to Source"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.snapToSourcePropertyName, FitBehaviour.snapToSourcePropertyDesc)]
	public bool snapToSource
	{
		get
		{
			return _snapToSource;
		}
		set
		{
			_snapToSource = value;
		}
	}
	[HideInInspector, SerializeField]
	private bool _snapToSource = true;

	private const string snapOnCompletePropertyName = "Snap on Complete";

	private const string snapOnCompletePropertyDesc = "Description for the <b>Snap on Complete</b> property.";

	/// <summary>
	/// <b>"Snap on Complete"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.snapOnCompletePropertyName, FitBehaviour.snapOnCompletePropertyDesc)]
	public bool snapOnComplete
	{
		get
		{
			return _snapOnComplete;
		}
		set
		{
			_snapOnComplete = value;
		}
	}
	[SerializeField, HideInInspector]
	private bool _snapOnComplete = true;

	private const string radiusPropertyName = "Radius";

	private const string radiusPropertyDesc = "Description for the <b>Radius</b> property.";

	/// <summary>
	/// <b>"Radius"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.radiusPropertyName, FitBehaviour.radiusPropertyDesc)]
	public float radius
	{
		get
		{
			return _radius;
		}
		set
		{
			// Negative values are clamped to zero, so a zero radius completes only on an exact
			// match with the complete position.
			_radius = Mathf.Max(value, 0f);
		}
	}
	[SerializeField, HideInInspector]
	private float _radius = 150f;

	private const string completePositionPropertyName = "Complete Position";

	private const string completePositionPropertyDesc = "Description for the <b>Complete Position</b> property.";

	/// <summary>
	/// <b>"Complete Position"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.completePositionPropertyName, FitBehaviour.completePositionPropertyDesc)]
	public Vector2 completePosition
	{
		get
		{
			return _completePosition;
		}
		set
		{
			_completePosition = value;
		}
	}
	[SerializeField, HideInInspector]
	private Vector2 _completePosition = Vector2.zero;

	private const string shrinkFactorPropertyName = "Shrink Factor";

	private const string shrinkFactorPropertyDesc = "Description for the <b>Shrink Factor</b> property.";

	/// <summary>
	/// <b>"Shrink Factor"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.shrinkFactorPropertyName, FitBehaviour.shrinkFactorPropertyDesc)]
	public float shrinkFactor
	{
		get
		{
			return _shrinkFactor;
		}
		set
		{
			// Clamped at zero, because Start multiplies the original scale by this factor for the
			// resting size.
			_shrinkFactor = Mathf.Max(value, 0f);
		}
	}
	[SerializeField, HideInInspector]
	private float _shrinkFactor = 1f;

	private const string resetOthersOnCompletePropertyName = "Reset Others on Complete";

	private const string resetOthersOnCompletePropertyDesc = "Description for the <b>Reset Others on Complete</b> property.";

	/// <summary>
	/// <b>"Reset Others on Complete"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.resetOthersOnCompletePropertyName, FitBehaviour.resetOthersOnCompletePropertyDesc)]
	public bool resetOthersOnComplete
	{
		get
		{
			return _resetOthersOnComplete;
		}
		set
		{
			_resetOthersOnComplete = value;
		}
	}
	[HideInInspector, SerializeField]
	private bool _resetOthersOnComplete;

	private const string changeLayersPropertyName = "Change Layers";

	private const string changeLayersPropertyDesc = "Description for the <b>Change Layers</b> property.";

	/// <summary>
	/// <b>"Change Layers"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.changeLayersPropertyName, FitBehaviour.changeLayersPropertyDesc)]
	public bool changeLayers
	{
		get
		{
			return _changeLayers;
		}
		set
		{
			_changeLayers = value;
		}
	}
	[SerializeField, HideInInspector]
	private bool _changeLayers;

	private const string fkLayerMovePropertyName = "Fake Layer Move";

	private const string fkLayerMovePropertyDesc = "Description for the <b>Fake Layer Move</b> property.";

	/// <summary>
	/// <b>"Fake Layer Move"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.fkLayerMovePropertyName, FitBehaviour.fkLayerMovePropertyDesc)]
	public int fkLayerMove
	{
		get
		{
			return _fkLayerMove;
		}
		set
		{
			_fkLayerMove = value;
		}
	}
	[SerializeField, HideInInspector]
	private int _fkLayerMove = 10;

	private const string fkLayerEndPropertyName = "Fake Layer End";

	private const string fkLayerEndPropertyDesc = "Description for the <b>Fake Layer End</b> property.";

	/// <summary>
	/// <b>"Fake Layer End"</b> property._description_
	/// </summary>
	[SuperTriggerProperty(FitBehaviour.fkLayerEndPropertyName, FitBehaviour.fkLayerEndPropertyDesc)]
	public int fkLayerEnd
	{
		get
		{
			return _fkLayerEnd;
		}
		set
		{
			_fkLayerEnd = value;
		}
	}
	[SerializeField, HideInInspector]
	private int _fkLayerEnd = -10;

	private const string resetOneActionName = "Reset One";

	private const string resetOneActionDesc = "Description for the <b>Reset One</b> action.";

	/// <summary>
	/// <b>"Reset One"</b> method_description_
	/// </summary>
	[SuperTriggerAction(FitBehaviour.resetOneActionName, FitBehaviour.resetOneActionDesc)]
	public void ResetOne()
	{
		// The reset logic runs first so the snap position is set to the original position before
		// GoToSnapPosition moves the piece.
		OnReset();
		dragScroll.GoToSnapPosition();
	}

	private const string completeOneActionName = "Complete One";

	private const string completeOneActionDesc = "Description for the <b>Complete One</b> action.";

	/// <summary>
	/// <b>"Complete One"</b> method_description_
	/// </summary>
	[SuperTriggerAction(FitBehaviour.completeOneActionName, FitBehaviour.completeOneActionDesc)]
	public void CompleteOne()
	{
		// OnComplete sets the snap position to completePosition first, so the move goes to the
		// target and not to the old spot.
		OnComplete();
		dragScroll.GoToSnapPosition();
	}

	[HideInInspector]
	public bool isComplete = false;
	
	[HideInInspector]
	public bool isRight = false;

	/* GROUPING FEATURE */

	/// <summary>
	/// Reference to the fit behaviour this one snapped on
	/// </summary>
	[HideInInspector]
	public FitBehaviour theOneISnappedOn;

    /// <summary>
    /// Reference to the fit behaviour which snapped on this one
    /// </summary>
    [HideInInspector]
    public FitBehaviour theOneWhichSnappedOnMe;
	
	[HideInInspector, SerializeField]
	private FitGroupingManager groupManager;

	[HideInInspector, SerializeField]
	private Color gizmoColor;

	// Private stuff

	private BoxCollider dragCollider
	{
		// Read on every access; dragCollider and dragScroll search again each time, so the
		// collider must exist for the piece's whole life.
		get { return myComponent.GetMainCollider(); }
	}
	
	private SolnonexDragNDrop dragScroll
	{
		get { return dragCollider.gameObject.GetComponent<SolnonexDragNDrop>(); }
	}

	private Camera mainCamera;

	void Awake()
	{
		base.Awake();
	}
	
	void Start()
	{
		// Check fake layer
		originalFkLayer = LayerManager.FromRealToFake(myComponent.layer);

		// Add drag and drop component on the collider's game object
		dragCollider.gameObject.AddComponent<SolnonexDragNDrop>();
		
		// Set common feature
		dragScroll.SetDragger(myComponent.transform);
		dragScroll.snapToSource = snapToSource;
		dragScroll.useMaskWindow = true;
		dragScroll.waitToFinish = false;
		// Subscribing here sends touch down and touch up into OnDragDropChange, which is where
		// every complete or reset decision starts.
		dragScroll.UserEvent += new EventHandler<UserEventArgs>(OnDragDropChange);

		// Store original position and center scale to setScaleDefault
		originalPosition = myComponent.position;
		startGlobalPosition = transform.position;
		myComponent.touchableSelf = true;
		scaleOriginal = new Vector3(myComponent.scale.x, myComponent.scale.y, 1);
		// A shrink factor of 0.5 with scale (200,100) gives a resting size of (100,50,0.5);
		// touching restores the full size.
		scaleShrink = scaleOriginal * shrinkFactor;
		iTween.ScaleUpdate(myComponent.gameObject, scaleShrink, 0);

		// Grouped pieces are placed in layer 1 at start, the same layer OnCluster uses when it
		// joins a group.
		if (myComponent.isGrouped)
		{
			LayerManager.InsertComponentInLayer(myComponent, 1);
		}
	}

	/// <summary>
	/// Performs animations when the drag and drop state changes
	/// </summary>
	/// <param name="sender">Event sender.</param>
	/// <param name="e">Drag and drop event data.</param>
	private void OnDragDropChange(object sender, UserEventArgs e)
	{
		// Began drag drop movement
		if (e.type == UserEventType.Touched)
		{
			RaiseEvent(FitBehaviour.evTouchDown);
			RaiseEvent(touchDownInvoker);
			
			// An inactive object cannot run iTween, so the full scale is set at once.
			if (gameObject.activeInHierarchy)
			{
				iTween.ScaleTo(myComponent.gameObject, scaleOriginal, 0.1f);
			}
			else
			{
				myComponent.gameObject.transform.localScale = scaleOriginal;
			}

			// check fake layer
			if (changeLayers)
			{
				LayerManager.InsertComponentInLayer(myComponent, fkLayerMove);
			}
		}
		else
		// Ended drag drop movement
		if (e.type == UserEventType.EndTouched)
		{
			// if its from a group will send command to GM
			if (groupManager != null)
			{
				groupManager.OnDrop(this);
			}
			// if its a single one will handle it normally
			else
			{
				// if in complete area will COMPLETE
				if (Vector2.Distance(myComponent.position, completePosition) <= radius)
				{
					OnComplete();
				}
				// if in reset area will RESET
				else
				{
					OnReset();
				}
			}
			// Touch up is raised after the complete or reset handling, so listeners see the final
			// right, wrong or reset state.
			RaiseEvent(FitBehaviour.evTouchUp);
			RaiseEvent(touchUpInvoker);
		}
	}
	
	private void OnComplete()
	{
		OnComplete(completePosition);
	}
	
	public void OnComplete(Vector2 pos)
	{
		// always scale on completed
		transform.localScale = scaleOriginal;
		
		// setting layer
		if (changeLayers)
		{
			LayerManager.InsertComponentInLayer(myComponent, fkLayerEnd);
		}

		// settings for drag and drop
		dragScroll.snapToSource = snapOnComplete;
		// Snap on complete replaces snap to source, so a completed piece returns to its completion
		// point when dragged and released.
		dragScroll.SetSnapPosition(pos);
		isComplete = true;
		
		// checks if the position for complete if the RIGHT ONE
		isRight = pos == completePosition;

		// If this bitmap is grouped, will send command to GM
		if (groupManager != null)
		{
			// The group manager is told before the events are raised, so group listeners update
			// first.
			groupManager.OnComplete(this);	
		}

		// Fire right or wrong event
		if (isRight)
		{
			RaiseEvent(FitBehaviour.evSnappedRight);
			RaiseEvent(snappedRightInvoker);
			
			// restore touchable depending of setup
			myComponent.touchableSelf = false;
		}
		else
		{
			RaiseEvent(FitBehaviour.evSnappedWrong);
			RaiseEvent(snappedWrongInvoker);
		}
	}
	
	public void OnReset()
	{
		if (gameObject.activeInHierarchy)
		{
			iTween.ScaleTo(myComponent.gameObject, scaleShrink, 0.1f);
		}
		else
		{
			myComponent.gameObject.transform.localScale = scaleShrink;
		}

		// setting layer
		if (changeLayers)
		{
			LayerManager.InsertComponentInLayer(myComponent, originalFkLayer);
		}

		// settings for drag and drop
		dragScroll.snapToSource = snapToSource;
		dragScroll.SetSnapPosition(originalPosition);
		isComplete = isRight = false;

		// restore touchable depending of setup
		myComponent.touchableSelf = true;

		// If this bitmap is grouped, will send command to GM
		if (groupManager != null)
		{
			groupManager.OnReset(this);	
		}
		
		RaiseEvent(FitBehaviour.evReseted);
		RaiseEvent(resetedInvoker);
	}

	private Vector3 scaleOriginal;
	
	private Vector3 scaleShrink;

	void OnDrawGizmos()
	{
		// draw gizmoos for visual confirm
		Gizmos.color = gizmoColor;
		Gizmos.matrix = transform.localToWorldMatrix;
		// The radius is drawn as radius / 2 here while the drop test uses the full radius as the
		// distance.
		Gizmos.DrawWireSphere(Vector3.zero, radius / 2);
		// The target is drawn in the group's space when grouped, else the parent's, to match where
		// the local completePosition lies.
		Gizmos.matrix = (myComponent.isGrouped) ? myComponent.GetFirstGroup().transform.localToWorldMatrix : myComponent.transform.parent.localToWorldMatrix;
		Vector3 completedGizmoPos = completePosition;
		completedGizmoPos.z = myComponent.transform.localPosition.z;
		Gizmos.DrawWireSphere(completedGizmoPos, radius / 2);
	}

	private int originalFkLayer;
	
	private Vector2 originalPosition;

	private Vector3 startGlobalPosition;

	private string GetDragAndDropDescription()
	{
		string dndDesc = "*" + TextManager.GetText("Not grouped") + "*";
		if (myComponent.isGrouped)
		{
			dndDesc = "[" + TextManager.GetText("Grouped on") + " \"";
			dndDesc += (!string.IsNullOrEmpty(myComponent.GetFirstGroup().identifier)) ? myComponent.GetFirstGroup().identifier : TextManager.GetText(myComponent.GetFirstGroup().name);
			dndDesc += "\"]";
		}
		
		return dndDesc;
	}

	/// <summary>
	/// Plugin name
	/// </summary>
	public override string name
	{
		get { return "Fit"; }
	}
	
	/// <summary>
	/// Plugin description
	/// </summary>
	public override string description
	{
		get
		{
			return GetDragAndDropDescription();
		}
	}
	
	/// <summary>
	/// <para>* This method is automatically called on AddComponent mode. *</para>
	/// </summary>
	public override void OnAdd()
	{
		base.OnAdd();
		
		// Without a main collider the piece cannot be dragged, so the behaviour is removed at
		// once and nothing more is set up.
		if (dragCollider == null)
		{
			DestroyImmediate(this);
			return;
		}
		
		OnCluster();
		
		// A random gizmo colour per piece helps tell pieces and their targets apart in the editor.
		gizmoColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
	}

	public override void OnDestroying()
	{
		base.OnDestroying();

		// notify grouping manger to destroy me
		if (groupManager != null)
		{
			groupManager.Destroy(this);
		}
	}

	public override void OnCluster()
	{
		// verify if its grouped and search for grouping manager to control all bitmaps in the same group
		if (myComponent.isGrouped)
		{
			// All pieces in the same first group share one manager on that group's object, made by
			// whichever piece joins first.
			groupManager = myComponent.GetFirstGroup().gameObject.GetComponent<FitGroupingManager>();
			if (groupManager == null)
			{
				groupManager = myComponent.GetFirstGroup().gameObject.AddComponent<FitGroupingManager>();
			}
			
			// try to restore to original layer
			LayerManager.InsertComponentInLayer(myComponent, 1);	
		}
		// else if it has grouping manager, notify it that im not grouped anymore
		else if (groupManager != null)
		{
			// A piece that leaves its group unregisters from the manager and drops the reference,
			// so drops go back to the single-piece radius test.
			groupManager.Destroy(this);
			groupManager = null;	
		}
	}
	
	/// <summary>
	/// <para>* This method is automatically called on Reset mode. *</para>
	/// <para>A list of <b>actions</b> as the Dictionary { key: action name, value: action method }.</para>
	/// </summary>
	public override Dictionary<string, Action> actionsList
	{
		get
		{
			if (_actionsList == null)
			{
				_actionsList = new Dictionary<string, Action>()
				{
					{ FitBehaviour.resetOneActionName, ResetOne },
					{ FitBehaviour.completeOneActionName, CompleteOne },
				};
				
				// The group actions are added only if a manager exists when the list is first
				// built; because the list is cached, grouping later does not add them.
				if (groupManager != null)
				{
					_actionsList.Add("Reset All", groupManager.ResetAll);
					_actionsList.Add("Complete All", groupManager.CompleteAll);
				}
			}
			return _actionsList;
		}
	}
	
	/// <summary>
	/// <para>* This method is automatically called on Reset mode. *</para>
	/// <para>A list of <b>events</b> as the Dictionary { key: event name, value: custom EventHandler }.</para>
	/// </summary>
	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			if (_eventsList == null)
			{
				_eventsList = new Dictionary<string, EventHandler<EventArgs>>()
				{
					{ FitBehaviour.evSnappedRight, null },
					{ FitBehaviour.evSnappedWrong, null },
					{ FitBehaviour.evReseted, null },
					{ FitBehaviour.evTouchDown, null },
					{ FitBehaviour.evTouchUp, null },
				};
				
				// The same caching holds for the group events; pieces grouped after the first read
				// will not list them.
				if (groupManager != null)
				{
					_eventsList.Add(FitGroupingManager.evCompletedRight, null);
					_eventsList.Add(FitGroupingManager.evCompletedWrong, null);
				}
			}
			return _eventsList;
		}
	}
}
