/*
 * Presents a set of child components as a strip laid out in a row or a column. The strip is
 * clipped by a mask window and has two arrow buttons and one marker image per item. Property
 * setters keep the layout current by re-running UpdateObjectsArray, UpdateMarkersArray,
 * UpdateMask, UpdateScrolls or HideMeshes. Navigation (arrows, actions, or the timer in Update
 * when play is on) goes through the SolnonexScrollableContainer on containerObject. That
 * container's Changed user event drives OnSnapFinished, which records currentIndex, recolours the
 * markers and raises the change and end-reached events. AddObject and RemoveComponent edit the
 * strip: they reparent or destroy wrapper objects and markers under containerObject and
 * containerMarker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public class ObjectStripComponent : BaseComponent
{
    /// <summary>
    /// Only TOP and BOTTOM move the marker container in UpdateMarkersArray; FREE, LEFT and RIGHT
    /// reach the default branch there, so markerPosition is used as given.
    /// </summary>
    public enum MarkerAnchor {FREE, TOP, BOTTOM, LEFT, RIGHT}
    /// <summary>
    /// HORIZONTAL lays items along +x and gives wrappers horizontal-only scrolling; VERTICAL lays
    /// them along -y, gives wrappers vertical-only scrolling and turns the arrows by -90 degrees.
    /// </summary>
    public enum Orientation {HORIZONTAL, VERTICAL}

    /// <summary>
    /// Each entry's transform parent is a wrapper object carrying the BoxCollider and
    /// SolnonexScrollable, so layout code works on comp.transform.parent rather than on the
    /// component.
    /// </summary>
    [SerializeField] private List<BaseComponent> _listObjects;
    [SerializeField] private List<Image3D> _listMarkers;
    [HideInInspector, SerializeField] private Orientation _orientation;
    [SerializeField, HideInInspector] private MarkerAnchor _markerAnchor;
    [SerializeField, HideInInspector] private bool _markerHidden;

    [SuperTriggerProperty(listObjectsPropertyName, listObjectsPropertyDesc)]
    public List<BaseComponent> listObjects
    {
        get
        {
            // Lazily creates the list so callers never get null.
            if (_listObjects == null)
            {
                _listObjects = new List<BaseComponent>();
            }

            // Rebuilds from containerObject's children, in child order, when an entry has become
            // null (a destroyed object compares equal to null) or when the list is empty while
            // children exist. Each child contributes the first BaseComponent found in it or its
            // descendants.
            if (_listObjects.Contains(null) || (_listObjects.Count == 0 && containerObject.transform.GetChildCount() > 0))
            {
                _listObjects.Clear();
                for (int i = 0; i < containerObject.transform.GetChildCount(); i++)
                {
                    _listObjects.Add(containerObject.transform.GetChild(i).GetComponentInChildren<BaseComponent>());
                }
            }

            return _listObjects;
        }
        // Stores the list as given with no relayout; a later get may still rebuild it from the
        // children.
        set {
			_listObjects = value; 
		}
    }
    private const string listObjectsPropertyName = "List Objects";
    private const string listObjectsPropertyDesc = "Description for the <b>List Objects</b> property.";

    [SuperTriggerProperty(listMarkersPropertyName, listMarkersPropertyDesc)]
    public List<Image3D> listMarkers
    {
        get
        {
            if (_listMarkers == null)
            {
                _listMarkers = new List<Image3D>();
            }

            // Same rebuild rule as listObjects, but each marker is taken from the child of
            // containerMarker itself, not from its descendants.
            if (_listMarkers.Contains(null) || (_listMarkers.Count == 0 && containerMarker.transform.GetChildCount() > 0))
            {
                _listMarkers.Clear();
                for (int i = 0; i < containerMarker.transform.GetChildCount(); i++)
                {
                    _listMarkers.Add(containerMarker.transform.GetChild(i).GetComponent<Image3D>());
                }
            }

            return _listMarkers;
        }
        set {
			_listMarkers = value; 
		}
    }
    private const string listMarkersPropertyName = "List Markers";
    private const string listMarkersPropertyDesc = "Description for the <b>List Markers</b> property.";

    [HideInInspector, SerializeField] private bool _showButtons = true;
    [SuperTriggerProperty(showButtonsPropertyName, showButtonsPropertyDesc)]
    public bool showButtons
    {
        get {return _showButtons;}
        set {
            _showButtons = value;
            // Arrow renderers follow this flag through HideMeshes; arrow colliders follow it in
            // HideColliders_Child.
            HideMeshes();
        }
    }
    private const string showButtonsPropertyName = "Show Buttons";
    private const string showButtonsPropertyDesc = "Description for the <b>Show Buttons</b> property.";

    [HideInInspector, SerializeField] private bool _loop = true;
    [SuperTriggerProperty(loopPropertyName, loopPropertyDesc)]
    public bool loop
    {
        get {return _loop;}
        set {_loop = value;}
    }
    private const string loopPropertyName = "Loop";
    private const string loopPropertyDesc = "Description for the <b>Loop</b> property.";

    /// <summary>
    /// Seconds of accumulated frame time between automatic advances while play is on; see Update.
    /// </summary>
    [SerializeField, HideInInspector] private float _time = 1f;
    [SuperTriggerProperty(timePropertyName, timePropertyDesc)]
    public float time
    {
        get {return _time;}
        set {_time = value;}
    }
    private const string timePropertyName = "Time";
    private const string timePropertyDesc = "Description for the <b>Time</b> property.";

    /// <summary>
    /// Number of slots visible through the mask. Items beyond it are still positioned, further
    /// along the axis.
    /// </summary>
    [HideInInspector, SerializeField] private int _size = 3;
    [SuperTriggerProperty(sizePropertyName, sizePropertyDesc)]
    public int size
    {
        get {return _size;}
        set {
            // Clamped to at least 1. With 5 objects and size 3, layout and mask use min(5, 3) = 3
            // slots.
            _size = Mathf.Max(value, 1);
            UpdateObjectsArray();
            UpdateMask();
        }
    }
    private const string sizePropertyName = "Size";
    private const string sizePropertyDesc = "Description for the <b>Size</b> property.";

    [SuperTriggerProperty(orientationPropertyName, orientationPropertyDesc)]
    public Orientation orientation
    {
        get {return _orientation;}
        set {
            _orientation = value;
            UpdateObjectsArray();
            UpdateMarkersArray();
            UpdateScrolls();
            UpdateMask();
        }
    }
    private const string orientationPropertyName = "Orientation";
    private const string orientationPropertyDesc = "Description for the <b>Orientation</b> property.";

    [SuperTriggerProperty(markerAnchorPropertyName, markerAnchorPropertyDesc)]
    public MarkerAnchor markerAnchor
    {
        get {return _markerAnchor;}
        set {
            _markerAnchor = value;
            UpdateMarkersArray();
        }
    }
    private const string markerAnchorPropertyName = "Marker Anchor";
    private const string markerAnchorPropertyDesc = "Description for the <b>Marker Anchor</b> property.";

    /// <summary>
    /// Distance between item centres and also the side of each square slot, so it sets collider
    /// size, mask size and the marker offset from the strip edge.
    /// </summary>
    [HideInInspector, SerializeField] private float _spaceObjs = 300f;
    [SuperTriggerProperty(spaceObjsPropertyName, spaceObjsPropertyDesc)]
    public float spaceObjs
    {
        get {return _spaceObjs;}
        set {
				_spaceObjs = value;
				UpdateObjectsArray();
				UpdateMask();
            }
    }
    private const string spaceObjsPropertyName = "Space Objs";
    private const string spaceObjsPropertyDesc = "Description for the <b>Space Objs</b> property.";

    /// <summary>
    /// x is extra space shared between the two arrows beyond the strip ends (half on each side); y
    /// is an offset across the strip axis.
    /// </summary>
    [HideInInspector, SerializeField] private Vector2 _arrowsPosition = new Vector2(200f, 0f);
    [SuperTriggerProperty(arrowsPositionPropertyName, arrowsPositionPropertyDesc)]
    public Vector2 arrowsPosition
    {
        get {return _arrowsPosition;}
        set {
            _arrowsPosition = value;
            UpdateObjectsArray();
        }
    }
    private const string arrowsPositionPropertyName = "Arrows Position";
    private const string arrowsPositionPropertyDesc = "Description for the <b>Arrows Position</b> property.";

    [HideInInspector, SerializeField] private Vector2 _softness = new Vector2(20f, 20f);
    [SuperTriggerProperty(softnessPropertyName, softnessPropertyDesc)]
    public Vector2 softness
    {
        get {return _softness;}
        set {
            // Negative components are clamped to 0 before reaching the mask softness.
            _softness = new Vector2(Mathf.Max(value.x, 0f), Mathf.Max(value.y, 0f)); 
            UpdateMask();
        }
    }
    private const string softnessPropertyName = "Softness";
    private const string softnessPropertyDesc = "Description for the <b>Softness</b> property.";

    /// <summary>
    /// Index 0 holds the highlighted texture and index 1 the normal one, read by the two properties
    /// below.
    /// </summary>
    [SerializeField, HideInInspector] private Texture[] _markersTexture = new Texture[2];
    [SuperTriggerProperty(markerOnTexturePropertyName, markerOnTexturePropertyDesc)]
    public Texture markerOnTexture
    {
        get {return _markersTexture[0];}
        set {
            _markersTexture[0] = value;
            UpdateMarker();
        }
    }
    private const string markerOnTexturePropertyName = "Marker On Texture";
    private const string markerOnTexturePropertyDesc = "Description for the <b>Marker On Texture</b> property.";

    [SuperTriggerProperty(markerOffTexturePropertyName, markerOffTexturePropertyDesc)]
    public Texture markerOffTexture
    {
        get {return _markersTexture[1];}
        set {
            _markersTexture[1] = value;
            UpdateMarker();
        }
    }
    private const string markerOffTexturePropertyName = "Marker Off Texture";
    private const string markerOffTexturePropertyDesc = "Description for the <b>Marker Off Texture</b> property.";

    [HideInInspector, SerializeField] private Vector2 _markerSize = new Vector2(16f, 16f);
    [SuperTriggerProperty(markerSizePropertyName, markerSizePropertyDesc)]
    public Vector2 markerSize
    {
        get {return _markerSize;}
        set {
            _markerSize = value;
            UpdateMarkersArray();
        }
    }
    private const string markerSizePropertyName = "Marker Size";
    private const string markerSizePropertyDesc = "Description for the <b>Marker Size</b> property.";

    [HideInInspector, SerializeField] private Vector2 _markerPosition = Vector2.zero;
    [SuperTriggerProperty(markerPositionPropertyName, markerPositionPropertyDesc)]
    public Vector2 markerPosition
    {
        get {return _markerPosition;}
        set {
            _markerPosition = value;
            UpdateMarkersArray();
        }
    }
    private const string markerPositionPropertyName = "Marker Position";
    private const string markerPositionPropertyDesc = "Description for the <b>Marker Position</b> property.";

    [SuperTriggerProperty(markerHiddenPropertyName, markerHiddenPropertyDesc)]
    public bool markerHidden
    {
        get {return _markerHidden;}
        set {
            _markerHidden = value;
            HideMeshes();
        }
    }
    private const string markerHiddenPropertyName = "Marker Hidden";
    private const string markerHiddenPropertyDesc = "Description for the <b>Marker Hidden</b> property.";

    /// <summary>
    /// Gap between the strip edge and the marker row; only the TOP and BOTTOM anchors use it.
    /// </summary>
    [HideInInspector, SerializeField] private float _markerDistance = 16f;
    [SuperTriggerProperty(markerDistancePropertyName, markerDistancePropertyDesc)]
    public float markerDistance
    {
        get {return _markerDistance;}
        set {
            _markerDistance = value;
            UpdateMarkersArray();
        }
    }
    private const string markerDistancePropertyName = "Marker Distance";
    private const string markerDistancePropertyDesc = "Description for the <b>Marker Distance</b> property.";

    #region Actions
    [SuperTriggerAction(startPlayActionName, startPlayActionDesc)]
    public void StartPlay()
    {
		// Update reads this flag. Neither StartPlay nor StopPlay resets currentTime, so a
		// restarted timer continues from whatever had accumulated.
		play = true;
	}
	private const string startPlayActionName = "Start Play";
	private const string startPlayActionDesc = "Description for the <b>Start Play</b> action.";
        
    [SuperTriggerAction(stopPlayActionName, stopPlayActionDesc)]
    public void StopPlay()
    {
			play = false;
	}
	private const string stopPlayActionName = "Stop Play";
	private const string stopPlayActionDesc = "Description for the <b>Stop Play</b> action.";
    
    [SuperTriggerAction(nextObjectActionName, nextObjectActionDesc)]
    public void NextObject()
    {
        // Asks the container to step forward; when it reports no step and loop is set, it jumps
        // back to index 0. currentIndex is assigned here before any snap callback, and
        // OnSnapFinished compares the container's index against this stored value to choose its
        // event.
        TriggerAccessEvent((int)ComponentAcessDescription.INCOMPLETE);

        if(stripScrollContainer.Next(false))
        {
            currentIndex = stripScrollContainer.currentIndex;
        }
        else if(loop)
        {
            currentIndex = 0;
            stripScrollContainer.MoveTo(0);
        }
	}
	private const string nextObjectActionName = "Next Object";
	private const string nextObjectActionDesc = "Description for the <b>Next Object</b> action.";
    
    [SuperTriggerAction(previousObjectActionName, previousObjectActionDesc)]
    public void PreviousObject()
    {
        // Mirror of NextObject. When stepping back fails and loop is set, it jumps to the last
        // index, Count - 1.
        if(stripScrollContainer.Previous(false))
        {
            currentIndex = stripScrollContainer.currentIndex;
        }
        else if(loop)
        {
            currentIndex = stripScrollContainer.Count-1;
            stripScrollContainer.MoveTo(stripScrollContainer.Count-1);
        }
	}
	private const string previousObjectActionName = "Previous Object";
	private const string previousObjectActionDesc = "Description for the <b>Previous Object</b> action.";
    
    [SuperTriggerAction(resetStripActionName, resetStripActionDesc)]
    public void ResetStrip()
    {
        // Moves to the first item and raises the reached-first event directly, whether or not a
        // snap callback follows.
        currentIndex = 0;
        stripScrollContainer.MoveTo(0);

        RaiseEvent(evReachedFirstObject);
        RaiseEvent(reachedFirstObjectInvoker);
	}
	private const string resetStripActionName = "Reset Strip";
	private const string resetStripActionDesc = "Description for the <b>Reset Strip</b> action.";
    #endregion

    #region Events
    /// <summary>
    /// String key used both by RaiseEvent and as the entry name in eventsList; the invoker field
    /// below carries the delegate subscribers for the same event.
    /// </summary>
    public static readonly string evChangedToNext = "Changed to Next";
    [SuperTriggerEvent(changedToNextEventName, changedToNextEventDesc)]
    public event EventHandler<EventArgs> Event
    {
        add{changedToNextInvoker+=value;}
        remove{changedToNextInvoker-=value;}
    }
    /// <summary>
    /// Backing delegate; the custom add/remove accessors above route subscriptions here so it can
    /// be passed to RaiseEvent.
    /// </summary>
    EventHandler<EventArgs> changedToNextInvoker;
    private const string changedToNextEventName = "Changed to Next";
    private const string changedToNextEventDesc = "Description for the <b>Changed to Next</b> event.";

    public static readonly string evChangedToPrevious = "Changed to Previous";
    [SuperTriggerEvent(changedToPreviousEventName, changedToPreviousEventDesc)]
    public event EventHandler<EventArgs> changedToPreviousEvent
    {
        add{changedToPreviousInvoker+=value;}
        remove{changedToPreviousInvoker-=value;}
    }
    EventHandler<EventArgs> changedToPreviousInvoker;
    private const string changedToPreviousEventName = "Changed to Previous";
    private const string changedToPreviousEventDesc = "Description for the <b>Changed to Previous</b> event.";

    public static readonly string evReachedFirstObject = "Reached First Object";
    [SuperTriggerEvent(reachedFirstObjectEventName, reachedFirstObjectEventDesc)]
    public event EventHandler<EventArgs> reachedFirstObjectEvent
    {
		add{reachedFirstObjectInvoker+=value;}
		remove{reachedFirstObjectInvoker-=value;}
	}
	EventHandler<EventArgs> reachedFirstObjectInvoker;
	private const string reachedFirstObjectEventName = "Reached First Object";
	private const string reachedFirstObjectEventDesc = "Description for the <b>Reached First Object</b> event.";

	public static readonly string evReachedLastObject = "Reached Last Object";
    [SuperTriggerEvent(reachedLastObjectEventName, reachedLastObjectEventDesc)]
    public event EventHandler<EventArgs> reachedLastObjectEvent
    {
		add{reachedLastObjectInvoker+=value;}
		remove{reachedLastObjectInvoker-=value;}
	}
	EventHandler<EventArgs> reachedLastObjectInvoker;
	private const string reachedLastObjectEventName = "Reached Last Object";
	private const string reachedLastObjectEventDesc = "Description for the <b>Reached Last Object</b> event.";

    #endregion

    /// <summary>
    /// Scene references that Start, Reset, OnInstantiate and the layout methods dereference without
    /// checks, so they must be assigned before those run.
    /// </summary>
    public ObjectStripObjectTemplate	objectTemplate;
    public Image3D                      imagePrefab;
    public Image3D                      arrowLeft;
    public Image3D                      arrowRight;
	public GameObject                   containerObject;
	public GameObject                   containerMarker;

	/// <summary>
	/// Looked up on every access. UpdateMask returns early when no MaskWindow is present.
	/// </summary>
	MaskWindow stripMask
	{
		get
		{
			return gameObject.GetComponent<MaskWindow>();
		}
	}

	/// <summary>
	/// Fetched from containerObject on each access; wrappers added by AddObject become children of
	/// this same transform.
	/// </summary>
	SolnonexScrollableContainer stripScrollContainer
	{
		get
		{
			return containerObject.GetComponent<SolnonexScrollableContainer>();
		}
	}

	[HideInInspector]
	public int currentIndex = -1;
	bool  		 play = false;
	float  		 currentTime;

	protected override void Awake()
	{
		base.Awake ();
	}

	protected override void Start ()
	{
		base.Start();
		// Start subscribes to both arrow buttons and to the container's user events, then sets
		// index 0 and repaints the markers so the first one shows the on texture.
		arrowRight.GetComponent<SolnonexButtonBase>().Activate += OnArrowRightPress;
		arrowLeft.GetComponent<SolnonexButtonBase>().Activate += OnArrowLeftPress;
		stripScrollContainer.UserEvent += OnSnapFinished;

		currentIndex = 0;
		UpdateMarker();
	}

	void Update()
	{
		if(play)
		{
			// Any surplus over time is dropped on reset. For example, with time 1 and frames of
			// 0.4 s the total goes 0.4, 0.8, 1.2; the strip advances on the third frame and the
			// count restarts at 0, not 0.2.
			currentTime += Time.deltaTime;
			if(currentTime >= time)
			{
				NextObject();
				currentTime = 0;
			}
		}
	}

	void OnArrowRightPress(object sender, EventArgs e)
	{
		NextObject();
	}

	void OnArrowLeftPress(object sender, EventArgs e)
	{
		PreviousObject();
	}

	void OnSnapFinished(object sender, UserEventArgs e)
	{
		// Only Changed events are handled. The direction comes from comparing the container's new
		// index with the last recorded one; equal indices raise neither change event.
		if(e.type == UserEventType.Changed)
		{
			if(stripScrollContainer.currentIndex > currentIndex)
			{
				RaiseEvent(evChangedToNext);
				RaiseEvent(changedToNextInvoker);
				print(evChangedToNext);
			}
			else if(stripScrollContainer.currentIndex < currentIndex)
			{
				RaiseEvent(evChangedToPrevious);
				RaiseEvent(changedToPreviousInvoker);
				print(evChangedToPrevious);
			}

			// Recorded before the end checks so that the marker highlight and the first/last tests
			// use the new position.
			currentIndex = stripScrollContainer.currentIndex;
			UpdateMarker();

			// The last-item test runs first. With a single item (Count 1, index 0) only the
			// reached-last branch runs, together with the COMPLETED access event.
			if(currentIndex == stripScrollContainer.Count-1)
			{
				TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
				RaiseEvent(evReachedLastObject);
				RaiseEvent(reachedLastObjectInvoker);
				print(evReachedLastObject);
			}
			else if(currentIndex == 0)
			{
				RaiseEvent(evReachedFirstObject);
				RaiseEvent(reachedFirstObjectInvoker);
				print(evReachedFirstObject);
			}
		}
	}
	
	// MODEL EDIT AND SAVE

	public void AddObject(ObjectStripObjectTemplate wrapper, BaseComponent component, Image3D marker)
	{
		// A component already in the list is not added again, but a marker is appended on every
		// call.
		if(!listObjects.Contains(component))
        {
            listObjects.Add(component);
        }
		
		listMarkers.Add(marker);

		// Wrapper
		
		wrapper.transform.parent = stripScrollContainer.transform;
		// Zeroed here; UpdateObjectsArray below gives the wrapper its slot position.
		wrapper.transform.localPosition = Vector3.zero;
		wrapper.transform.localScale = Vector3.one;

        // The scroll axis matches the current orientation. The collider starts as a full spaceObjs
        // square and is narrowed across the axis by UpdateObjectsArray.
        wrapper.GetComponent<SolnonexScrollable>().type = (orientation == Orientation.HORIZONTAL) ? SolnonexScrollable.Type.ONLY_HORIZONTAL : SolnonexScrollable.Type.ONLY_VERTICAL;
        wrapper.GetComponent<SolnonexScrollable>().useMaskWindow = true;
        (wrapper.GetComponent<Collider>() as BoxCollider).size = new Vector3(spaceObjs, spaceObjs, 0);

        // Component

        component.parentComponent = this;
        // The component is moved onto the next layer of its page, and its position is zeroed again
        // after OnInstantiate. It is then offset 10 along its own z; Reset later sets local z to
        // 10 directly.
        component.transform.parent = wrapper.transform;
		component.transform.localPosition = Vector3.zero;
		component.transform.localScale = Vector3.one;
		component.ChangeLayer(LayerManager.GetNextLayer(GetPage()));
        component.OnInstantiate();
        component.transform.localPosition = Vector3.zero;
		component.transform.Translate(0, 0, 10);
        component.isRestrict = true;
        component.touchableSelf = false;

        // Every Image3D underneath, inactive ones included, switches to the mask effect. Any
        // GroupComponentMaxBoundMask underneath is destroyed immediately.
        foreach(var img in component.GetComponentsInChildren<Image3D>(true))
            img.SetEffects(Image3D.EfxType.MASK);

        foreach(var groupComp in component.GetComponentsInChildren<GroupComponentMaxBoundMask>(true))
            DestroyImmediate(groupComp);
		
		UpdateObjectsArray();
		UpdateMask();
		
		// Marker
		
		UserData md = new UserData(16, 16, true);
        // A new marker starts with the off texture; UpdateMarker only switches it on once
        // currentIndex matches its position.
        marker.Init(markerOffTexture, md);

        marker.SetEffects(Image3D.EfxType.MASK);
        
        // When this strip is grouped, the marker is clipped by the first group's MaskWindow.
        if(isGrouped)
            marker.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());

        marker.transform.parent = containerMarker.transform;
		marker.transform.localPosition = Vector3.zero;
		marker.transform.localEulerAngles = Vector3.zero;

		UpdateMarkersArray();
	}

	public void RemoveComponent(BaseComponent component)
	{
		listObjects.Remove(component);
        // Destroys the wrapper, the component's parent, so the component and its collider and
        // scrollable go with it.
        DestroyImmediate(component.transform.parent.gameObject);
		UpdateObjectsArray();
		
		// Removes the first marker in the list, whichever component was removed, so the marker
		// count drops by one; the remaining markers are then laid out again.
		if(listMarkers.Count > 0)
		{	
			Image3D removedMarker = listMarkers[0];
			listMarkers.RemoveAt(0);
			DestroyImmediate(removedMarker.gameObject);
			UpdateMarkersArray();
		}
	}

	private void UpdateObjectsArray()
	{
		// Centres the visible slots on the origin. For example, horizontal with nGrids 3 and
		// spaceObjs 300 starts at x = -(2 × 300) / 2 = -300, giving -300, 0, 300. Further items
		// continue at 600, 900 and so on. Vertical starts at +300 and steps downward.
		Vector3 pos = Vector3.zero;
		Vector3 spaceVector = Vector3.zero;
		Vector3 arrowLeftPos = Vector3.zero, arrowRightPos = Vector3.zero;

		int nGrids = Mathf.Min(listObjects.Count, size);

		switch(orientation)
		{
			case Orientation.HORIZONTAL:
				pos.x = -(nGrids - 1) * spaceObjs / 2;
				spaceVector.x = spaceObjs;
				break;
			case Orientation.VERTICAL:
				pos.y = (nGrids - 1) * spaceObjs / 2;
				spaceVector.y = -spaceObjs;
				break;
		}

		foreach (BaseComponent comp in listObjects)
		{
			comp.transform.parent.localPosition = pos;
			pos += spaceVector;

            // Along the strip axis the collider spans the full slot. Across it, it is limited to
            // the smaller of the component's main size and the slot size.
            Vector3 collSize = new Vector3(spaceObjs, spaceObjs, 0);
            switch(orientation)
            {
				case Orientation.HORIZONTAL:
                    collSize.y = Mathf.Min(comp.GetMainSize().y, spaceObjs);
					break;
				case Orientation.VERTICAL:
					collSize.x = Mathf.Min(comp.GetMainSize().x, spaceObjs);
					break;
            }

            (comp.transform.parent.GetComponent<Collider>() as BoxCollider).size = collSize;
		}

		switch(orientation)
		{
			case Orientation.HORIZONTAL:
				// Arrows sit past the visible slots. With nGrids 3, spaceObjs 300 and
				// arrowsPosition (200, 0), x = -(450 + 100) = -550, so the arrows go to ±550. In
				// vertical mode the same value goes on y and arrowLeft is placed at the top. Both
				// use z -10.
				pos.x = -(nGrids * spaceObjs / 2 + arrowsPosition.x / 2);
				pos.y = arrowsPosition.y;
				arrowLeftPos = new Vector3(pos.x, pos.y, -10);
				arrowRightPos = new Vector3(-pos.x, pos.y, -10);
				break;
			case Orientation.VERTICAL:
				pos.x = arrowsPosition.y;
				pos.y = nGrids * spaceObjs / 2 + arrowsPosition.x / 2;
				arrowLeftPos = new Vector3(pos.x, pos.y, -10);
				arrowRightPos = new Vector3(pos.x, -pos.y, -10);
				break;
		}

		arrowLeft.transform.localPosition = arrowLeftPos;
		arrowRight.transform.localPosition = arrowRightPos;

		// Turns both arrows by -90 degrees in vertical mode, matching the vertical step direction.
		float angle = (orientation == Orientation.HORIZONTAL) ? 0 : -90;
		arrowLeft.transform.localEulerAngles = new Vector3(0, 0, angle);
		arrowRight.transform.localEulerAngles = new Vector3(0, 0, angle);
	}

	private void UpdateMarkersArray()
	{
		// Markers are packed edge to edge, one markerSize apart, starting from the container
		// origin: to the right when horizontal, downward when vertical.
		Vector2 markerPos = Vector2.zero;
		Vector2 spaceVector = Vector2.zero;

		switch(orientation)
		{
			case Orientation.HORIZONTAL:
				spaceVector.x = markerSize.x;
				break;
			case Orientation.VERTICAL:
				spaceVector.y = -markerSize.y;
				break;
		}

		foreach (Image3D marker in listMarkers)
        {
			marker.currentSize = markerSize;
			marker.transform.localPosition = markerPos;
			markerPos += spaceVector;
		}

		// Anchored placement centres the marker row and places it beyond the strip edge. For
		// example, TOP, horizontal, 4 markers of 16×16, spaceObjs 300 and distance 16 gives x =
		// -(3 × 16 × 0.5) = -24 and y = 150 + 8 + 16 = 174. In vertical mode TOP puts the column
		// on the +x side; BOTTOM mirrors both cases.
		Vector2 newMarkerPosition = markerPosition;
		switch(markerAnchor)
		{
			case MarkerAnchor.TOP:
				switch(orientation)
				{
					case Orientation.HORIZONTAL:
						newMarkerPosition.x = -((listMarkers.Count - 1) * markerSize.x * 0.5f);
						newMarkerPosition.y = (spaceObjs * 0.5f) + (markerSize.y * 0.5f) + markerDistance;
						break;
					case Orientation.VERTICAL:
						newMarkerPosition.x = (spaceObjs * 0.5f) + (markerSize.x * 0.5f) + markerDistance;
						newMarkerPosition.y = (listMarkers.Count - 1) * markerSize.y * 0.5f;
						break;
					default:
						break;
				}
				break;
			case MarkerAnchor.BOTTOM:
				switch(orientation)
				{
					case Orientation.HORIZONTAL:
						newMarkerPosition.x = -((listMarkers.Count - 1) * markerSize.x * 0.5f);
						newMarkerPosition.y = -((spaceObjs * 0.5f) + (markerSize.y * 0.5f) + markerDistance);
						break;
					case Orientation.VERTICAL:
						newMarkerPosition.x = -((spaceObjs * 0.5f) + (markerSize.x * 0.5f) + markerDistance);
						newMarkerPosition.y = (listMarkers.Count - 1) * markerSize.y * 0.5f;
						break;
					default:
						break;
				}
				break;
			default:
				break;
		}

		containerMarker.transform.localPosition = newMarkerPosition;
		// After being placed, the container is moved 90 along its own negative z.
		containerMarker.transform.Translate(0,0,-90);
	}

	/// <summary>
	/// Exactly one marker, the one at currentIndex, gets the on texture; when currentIndex is out
	/// of range, every marker shows off.
	/// </summary>
	public void UpdateMarker()
	{
		for(int i = 0; i < listMarkers.Count; i++)
			listMarkers[i].texture = (i == currentIndex) ? markerOnTexture : markerOffTexture;
	}

	private void UpdateMask()
	{
		if(stripMask == null)
			return;

        // The clip window spans the visible slots. For example, horizontal with nGrids 3 and
        // spaceObjs 300 gives 900 × 300; vertical swaps the two sides.
        int nGrids = Mathf.Min(listObjects.Count, size);
        Rect maskRect = new Rect(0, 0, 0, 0);

        switch(orientation)
		{
			case Orientation.HORIZONTAL:
                maskRect.width = nGrids * spaceObjs;
                maskRect.height = spaceObjs;
				break;
			case Orientation.VERTICAL:
                maskRect.width = spaceObjs;
                maskRect.height = nGrids * spaceObjs;
				break;
		}
		
		stripMask.clipRange = maskRect;
		stripMask.clipSoftness = softness;
	}
	
	/// <summary>
	/// Re-applies the orientation's scroll axis to every wrapper; the orientation setter relies on
	/// this after a change.
	/// </summary>
	private void UpdateScrolls()
	{
		foreach(BaseComponent comp in listObjects)
        {
            comp.transform.parent.GetComponent<SolnonexScrollable>().type = (orientation == Orientation.HORIZONTAL) ? SolnonexScrollable.Type.ONLY_HORIZONTAL : SolnonexScrollable.Type.ONLY_VERTICAL;
            comp.transform.parent.GetComponent<SolnonexScrollable>().useMaskWindow = true;

        }
	}
	
	// COMPONENT RELATED

	public override void Reset()
	{
		// Re-runs every layout step, re-applies masking to arrows, items and markers, and then
		// refreshes visibility. It then rebuilds the container's scrollables list from
		// containerObject's children.
		base.Reset ();

		UpdateObjectsArray();
		UpdateMarkersArray();
		UpdateMask();
		UpdateScrolls();

		arrowLeft.SetEffects(Image3D.EfxType.MASK);
		arrowRight.SetEffects(Image3D.EfxType.MASK);

		if(isGrouped)
        {
            arrowLeft.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            arrowRight.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
        }

        foreach(var comp in listObjects)
        {
			// The list getter rebuilds when it sees a null, but a child without any BaseComponent
			// still yields a null entry, which this check skips.
			if(comp == null)
				continue;
			
			// Keeps local x and y and forces local z to 10, the same depth AddObject gives new
			// items.
			comp.transform.localPosition = new Vector3(comp.transform.localPosition.x, comp.transform.localPosition.y, 10);

            if(comp.GetComponent<ImageComponent>() != null)
            {
                comp.touchableSelf = false;
            }

            foreach(var img in comp.GetComponentsInChildren<Image3D>(true))
                img.SetEffects(Image3D.EfxType.MASK);

            foreach(var groupComp in comp.GetComponentsInChildren<GroupComponentMaxBoundMask>(true))
                DestroyImmediate(groupComp);
        }

		foreach(var marker in listMarkers)
		{
			marker.SetEffects(Image3D.EfxType.MASK);
			
			if(isGrouped)
				marker.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
		}

		HideMeshes();

		transform.localScale = new Vector3(scale.x, scale.y, 0.03f);
		
		// Turns off the container's own search and fills scrollables in child order, so the
		// container's indices match the wrapper order under containerObject.
		stripScrollContainer.autoFindOnChildrens = false;
		stripScrollContainer.scrollables = new SolnonexScrollable[containerObject.transform.childCount];
		for(int i = 0; i < containerObject.transform.childCount; i++)
		{
			stripScrollContainer.scrollables[i] = containerObject.transform.GetChild(i).GetComponent<SolnonexScrollable>();
		}

		// Puts the arrows back at depth -10 without moving them in x or y.
		arrowLeft.transform.localPosition = new Vector3(arrowLeft.transform.localPosition.x, arrowLeft.transform.localPosition.y, -10);
        arrowRight.transform.localPosition = new Vector3(arrowRight.transform.localPosition.x, arrowRight.transform.localPosition.y, -10);
	}

	/// <summary>
	/// A fixed label, whatever the GameObject is called.
	/// </summary>
	public override string name { get {return "Object Strip";} }

	/// <summary>
	/// Prepares the arrows the same way Reset does, resets them, applies the same z scale, and then
	/// passes OnInstantiate on to each non-null item.
	/// </summary>
	public override void OnInstantiate()
    {
        base.OnInstantiate();

		arrowLeft.SetEffects(Image3D.EfxType.MASK);
		arrowRight.SetEffects(Image3D.EfxType.MASK);

		if(isGrouped)
        {
            arrowLeft.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            arrowRight.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
        }

        arrowLeft.Reset();
        arrowRight.Reset();

        transform.localScale = new Vector3(scale.x, scale.y, 0.03f);
		
		foreach(BaseComponent comp in listObjects)
        {
			if(comp == null)
				continue;

			comp.OnInstantiate();
        }
    }

	/// <summary>
	/// The strip has no collider of its own; hit areas are the per-item wrapper colliders and the
	/// arrow colliders that this class sizes and enables.
	/// </summary>
	public override BoxCollider GetMainCollider()
    {
        return null;
    }

	public override void UpdateCollider()
    {

    }

    /// <summary>
    /// The mask's clip size times the component scale. For example, a 900 × 300 clip with scale
    /// (0.5, 1) gives 450 × 300.
    /// </summary>
    public override Vector2 GetMainSize()
    {
		return Vector2.Scale(new Vector2(stripMask.clipRange.width, stripMask.clipRange.height), scale);
	}

	/// <summary>
	/// Forwards the revert to every item in the list.
	/// </summary>
	public override void OnRevert()
    {
        foreach(BaseComponent comp in listObjects)
            comp.OnRevert();
    }

	public override void OnCluster()
	{
	}

	/// <summary>
	/// Returns the items' own GameObjects, not the wrappers that hold them.
	/// </summary>
	public override GameObject[] GetChildren()
    {
        return listObjects.Select(comp => comp.gameObject).ToArray();
    }

	public override void RemoveChild(GameObject child, bool destroy = true)
    {
        // Acts only when the child has a BaseComponent, and then goes through RemoveComponent,
        // which also removes a marker.
        if(child.GetComponent<BaseComponent>() != null)
            RemoveComponent(child.GetComponent<BaseComponent>());
    }

	protected override void HideColliders_Child()
	{
		// Arrows accept touches only when the strip is touchable in the hierarchy and the buttons
		// are shown. Image items are never touchable themselves; all wrappers follow the strip's
		// touchability.
		arrowLeft.GetComponent<Collider>().enabled = this.touchableInHierarchy && showButtons;
		arrowRight.GetComponent<Collider>().enabled = this.touchableInHierarchy && showButtons;

		foreach(BaseComponent comp in listObjects)
        {
            comp.touchableSelf = (comp.GetComponent<ImageComponent>() != null) ? false : touchableInHierarchy;
			comp.transform.parent.GetComponent<Collider>().enabled = touchableInHierarchy;
        }
	}

	protected override void HideMeshes()
	{
		// Arrows render only when the strip is visible and the buttons are shown. Items follow the
		// strip's visibility, and markers also require markerHidden to be false.
		arrowLeft.GetComponent<Renderer>().enabled = this.visibleInHierarchy && showButtons;
		arrowRight.GetComponent<Renderer>().enabled = this.visibleInHierarchy && showButtons;

		foreach(BaseComponent comp in listObjects)
            comp.visibleSelf = visibleInHierarchy;
		
		foreach(var marker in listMarkers)
		{
			bool markerVisibility = visibleInHierarchy && !markerHidden;
			marker.SetVisible(markerVisibility);
		}
	}

    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once from the base dictionary plus the five strip actions, keyed by their
            // display names, and cached in _actionsList from then on.
            if (_actionsList == null)
                _actionsList = new Dictionary<string, Action>(base.actionsList)
                {
                    {startPlayActionName, StartPlay},
                    {stopPlayActionName, StopPlay},
                    {nextObjectActionName, NextObject},
                    {previousObjectActionName, PreviousObject},
                    {resetStripActionName, ResetStrip}
                };

            return _actionsList;
        }
    }

    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // Built once with the four strip event names mapped to null handlers on top of the
            // base entries, and cached in _eventsList.
            if (_eventsList == null)
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList)
                {
                    {evChangedToNext, null},
                    {evChangedToPrevious, null},
                    {evReachedFirstObject, null},
                    {evReachedLastObject, null}
                };

            return _eventsList;
        }
    }
}
