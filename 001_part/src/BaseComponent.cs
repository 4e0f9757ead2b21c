/*
 * Provides the shared base for scene components: serialized layer, identifier, visibility,
 * touchability and collider settings, exposed to the SuperTrigger attributes as properties,
 * actions and events. Setting visibility or touchability stores the flag, asks the subclass to
 * refresh meshes and colliders, then raises both the named event through RaiseEvent and the
 * matching delegate. Layer changes use LayerManager's fake-layer scale and are pushed down the
 * transform tree, where canvases also get a sorting order from their depth between the camera's
 * clip planes. Page, lesson, group and parent lookups walk up the transform hierarchy. Awake,
 * Reset, Start and OnInstantiate fill in page data, colliders and identity, and subclasses supply
 * rendering, collider and clustering behaviour through the abstract members.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;

public abstract class BaseComponent : ActionReceiver
{
#region Strings

    /// <summary>
    /// Display names and descriptions handed to the SuperTrigger attributes below; each name and
    /// description pair belongs to one property, action or event.
    /// </summary>
    private const string layerPropertyName =
    "Component Unity Layer";

    private const string layerPropertyDesc =
    "Description for the <b>Component Unity Layer</b> property.";

    private const string identifierPropertyName =
    "Component Identifier";

    private const string identifierPropertyDesc =
    "Description for the <b>Component Identifier</b> property.";

    private const string positionPropertyName =
    "Component Position";

    private const string positionPropertyDesc =
    "Description for the <b>Component Position</b> property.";

    private const string rotationPropertyName =
    "Component Rotation";

    private const string rotationPropertyDesc =
    "Description for the <b>Component Rotation</b> property.";

    private const string scalePropertyName =
    "Component Scale";

    private const string scalePropertyDesc =
    "Description for the <b>Component Scale</b> property.";

    private const string visiblePropertyName =
    "Component Visible";

    private const string visiblePropertyDesc =
    "Description for the <b>Component Visible</b> property.";

    private const string touchablePropertyName =
    "Component Touchable";

    private const string touchablePropertyDesc =
    "Description for the <b>Component Touchable</b> property.";

    private const string touchableWhenInvisiblePropertyName =
    "Component Touchable When Invisible";

    private const string touchableWhenInvisiblePropertyDesc =
    "Description for the <b>Component Touchable When Invisible</b> property.";

    private const string colliderScalePropertyName =
    "Component Collider Scale";

    private const string colliderScalePropertyDesc =
    "Description for the <b>Component Collider Scale</b> property.";

    private const string colliderPosPropertyName =
    "Component Collider Position";

    private const string colliderPosPropertyDesc =
    "Description for the <b>Component Collider Position</b> property.";

    private const string visibilityActionName =
    "Set Component Visibility";

    private const string visibilityActionDesc =
    "Description for the <b>Set Component Visibility</b> action.";

    private const string visibilityActionParam0 =
    "Visibility Value";

    private const string touchabilityActionName =
    "Set Component Touchability";

    private const string touchabilityActionDesc =
    "Description for the <b>Set Component Touchability</b> action.";

    private const string touchabilityActionParam0 =
    "Touchability Value";

    private const string componentHidEventName =
    "Component Hid";

    private const string componentHidEventDesc =
    "Description for the <b>Component Hid</b> event.";

    private const string componentShowedEventName =
    "Component Showed";

    private const string componentShowedEventDesc =
    "Description for the <b>Component Showed</b> event.";

    private const string componentTouchEnabledEventName =
    "Component Touch Enabled";

    private const string componentTouchEnabledEventDesc =
    "Description for the <b>Component Touch Enabled</b> event.";

    private const string componentTouchDisabledEventName =
    "Component Touch Disabled";

    private const string componentTouchDisabledEventDesc =
    "Description for the <b>Component Touch Disabled</b> event.";

#endregion

#region Members

    /// <summary>
    /// Stored as a real Unity layer, converted from the fake-layer scale; ChangeLayer clamps fake
    /// layers to -10..10, so -10 is the bottom of that range.
    /// </summary>
    [SerializeField][HideInInspector]
    protected int _layer = LayerManager.FromFakeToReal(-10);

    [HideInInspector][SerializeField]
    protected string _identifier = string.Empty;

    [SerializeField][HideInInspector]
    protected bool _visible = true;

    [SerializeField][HideInInspector]
    protected bool _touchable = true;

    [HideInInspector][SerializeField]
    protected bool _touchableWhenInvisible = false;

    [SerializeField][HideInInspector]
    protected Vector2 _colliderScale = Vector2.one;

    [HideInInspector][SerializeField]
    protected Vector2 _colliderPos = Vector2.zero;

    [HideInInspector]
    public bool isRestrict = false;

    [HideInInspector]
    public bool isGrouped = false;

    [HideInInspector]
    public bool isManaged = false;

    [HideInInspector]
    public bool isThreeSixty = false;

    [HideInInspector]
    public int layer360 = -10;

    public BaseComponent parentComponent = null;

    public string guid = null;

    public int pageNum = 0;

    public bool isHPage = false;

    public string lesson = null;

    /// <summary>
    /// Kept as text in "dd/MM/yyyy HH:mm:ss" form; the default formats DateTime.MinValue, which
    /// reads back through dateInstantiated as MinValue.
    /// </summary>
    public string _dateInstantiated = string.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy HH:mm:ss}", DateTime.MinValue);

    /// <summary>
    /// Each subclass supplies a key that identifier and GetGroupedIdentifier pass to
    /// TextManager.GetText when no identifier is set.
    /// </summary>
    public abstract string name { get; }

    public enum ComponentAcessDescription
    {
        UNVISITED = 0,
        VISITED = 1,
        INCOMPLETE = 2,
        COMPLETED = 3
    }

    public delegate void OnAccessComponent(int accessType);
    /// <summary>
    /// Add and remove lock on this instance; TriggerAccessEvent reads the delegate without taking
    /// the lock.
    /// </summary>
    private OnAccessComponent onAccessComponentInvoker;
    public event OnAccessComponent onAccessComponentEvent
    {
        add { lock (this) { onAccessComponentInvoker += value; } }
        remove { lock (this) { onAccessComponentInvoker -= value; } }
    }

    protected void TriggerAccessEvent(int accessType)
    {
        // The null check skips the call when no handler is subscribed.
        if (onAccessComponentInvoker != null)
            onAccessComponentInvoker(accessType);
    }

    [SuperTriggerEvent(componentHidEventName, componentHidEventDesc)]
    public event EventHandler<EventArgs> componentHidEvent
    {
        add { componentHidInvoker += value; }
        remove { componentHidInvoker -= value; }
    }

    [SuperTriggerEvent(componentShowedEventName, componentShowedEventDesc)]
    public event EventHandler<EventArgs> componentShowedEvent
    {
        add { componentShowedInvoker += value; }
        remove { componentShowedInvoker -= value; }
    }

    [SuperTriggerEvent(componentTouchEnabledEventName, componentTouchEnabledEventDesc)]
    public event EventHandler<EventArgs> componentTouchEnabledEvent
    {
        add { componentTouchEnabledInvoker += value; }
        remove { componentTouchEnabledInvoker -= value; }
    }

    [SuperTriggerEvent(componentTouchDisabledEventName, componentTouchDisabledEventDesc)]
    public event EventHandler<EventArgs> componentTouchDisabledEvent
    {
        add { componentTouchDisabledInvoker += value; }
        remove { componentTouchDisabledInvoker -= value; }
    }

    /// <summary>
    /// These counts match the four entries built by actionsList and eventsList.
    /// </summary>
    [HideInInspector]
    public readonly int numActions = 4;
    [HideInInspector]
    public readonly int numEvents = 4;

    /// <summary>
    /// Same text as the event name constants, so RaiseEvent by name reaches the events declared
    /// above.
    /// </summary>
    public static readonly string evComponentHid = "Component Hid";
    public static readonly string evComponentShowed = "Component Showed";
    public static readonly string evComponentTouchEnabled = "Component Touch Enabled";
    public static readonly string evComponentTouchDisabled = "Component Touch Disabled";

    protected EventHandler<EventArgs> componentHidInvoker;
    protected EventHandler<EventArgs> componentShowedInvoker;
    protected EventHandler<EventArgs> componentTouchEnabledInvoker;
    protected EventHandler<EventArgs> componentTouchDisabledInvoker;

#endregion

#region Properties

    [SuperTriggerProperty(layerPropertyName, layerPropertyDesc)]
    public virtual int layer
    {
        get { return _layer; }
        // Storing the value alone does not move anything; ChangeLayersRecursively applies it to
        // this object and every descendant.
        set
        {
            _layer = value;
            ChangeLayersRecursively(transform);
        }
    }

    [SuperTriggerProperty(identifierPropertyName, identifierPropertyDesc)]
    public virtual string identifier
    {
        get { return _identifier; }
        set
        {
            _identifier = value;
            // A null or empty identifier falls back to the localized name, so the object is always
            // renamed to something.
            gameObject.name = ComponentUtils.FormatString((!string.IsNullOrEmpty(value)) ? value : TextManager.GetText(this.name));
        }
    }

    [SuperTriggerProperty(positionPropertyName, positionPropertyDesc)]
    public virtual Vector2 position
    {
        get { return transform.localPosition; }
        // Only x and y are replaced; z is kept, so depth-based canvas sorting is not disturbed by
        // a position set.
        set { transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z); }
    }

    [SuperTriggerProperty(rotationPropertyName, rotationPropertyDesc)]
    public virtual float rotation
    {
        // A negative angle is shifted by 360, e.g. -90 becomes 270.
        get { return (transform.localEulerAngles.z < 0) ? (transform.localEulerAngles.z + 360) : transform.localEulerAngles.z; }
        set { transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, value); }
    }

    [SuperTriggerProperty(scalePropertyName, scalePropertyDesc)]
    public virtual Vector2 scale
    {
        get { return transform.localScale; }
        set { transform.localScale = new Vector3(value.x, value.y, transform.localScale.z); }
    }

    [SuperTriggerProperty(visiblePropertyName, visiblePropertyDesc)]
    public virtual bool visibleSelf
    {
        get { return _visible; }
        // The field is stored first, so HideMeshes and HideColliders run with the new value in
        // place. Both events fire on every set, even when the value is unchanged.
        set
        {
            _visible = value;
            HideMeshes();
            HideColliders();
            RaiseEvent(value == false ? evComponentHid : evComponentShowed);
            RaiseEvent(value == false ? componentHidInvoker : componentShowedInvoker);
        }
    }

    [SuperTriggerProperty(touchablePropertyName, touchablePropertyDesc)]
    public virtual bool touchableSelf
    {
        get { return _touchable; }
        // Touchability only touches colliders, not meshes, and like visibleSelf it raises its
        // events on every set.
        set
        {
            _touchable = value;
            HideColliders();
            RaiseEvent(value == false ? evComponentTouchDisabled : evComponentTouchEnabled);
            RaiseEvent(value == false ? componentTouchDisabledInvoker : componentTouchEnabledInvoker);
        }
    }

    [SuperTriggerProperty(touchableWhenInvisiblePropertyName, touchableWhenInvisiblePropertyDesc)]
    public virtual bool touchableWhenInvisible
    {
        get { return _touchableWhenInvisible; }
        set { _touchableWhenInvisible = value; }
    }

    [SuperTriggerProperty(colliderScalePropertyName, colliderScalePropertyDesc)]
    public virtual Vector2 colliderScale
    {
        get { return _colliderScale; }
        set
        {
            // Unchanged values are ignored, so UpdateCollider runs only on a real change.
            if(value != _colliderScale)
            {
                _colliderScale = value;
                UpdateCollider();
            }
        }
    }

    [SuperTriggerProperty(colliderPosPropertyName, colliderPosPropertyDesc)]
    public virtual Vector2 colliderPos
    {
        get { return _colliderPos; }
        set
        {
            // The new offset is written to the main collider's center with z set to 0; with no
            // collider only the field changes.
            if(value != _colliderPos)
            {
                _colliderPos = value;
                if(GetMainCollider() != null)
                    GetMainCollider().center = value;
            }
        }
    }

    public virtual void Hide()
    {
        visibleSelf = false;
    }

    public virtual void Show()
    {
        visibleSelf = true;
    }

    public virtual void DisableTouch()
    {
        touchableSelf = false;
    }

    public virtual void EnableTouch()
    {
        touchableSelf = true;
    }

    [SuperTriggerAction(visibilityActionName, visibilityActionDesc, visibilityActionParam0)]
    public virtual void SetVisibility(bool value)
    {
        visibleSelf = value;
    }

    [SuperTriggerAction(touchabilityActionName, touchabilityActionDesc, touchabilityActionParam0)]
    public virtual void SetTouchability(bool value)
    {
        touchableSelf = value;
    }

    public bool isManagedProperty
    {
        get { return isManaged; }
        // OnCluster runs only when the flag actually flips; writing the public isManaged field
        // directly skips it.
        set
        {
            if(value != isManaged)
            {
                isManaged = value;
                OnCluster();
            }
        }
    }

    public virtual string dateInstantiatedAsString 
    {
        get { return _dateInstantiated; }
    }

    public virtual DateTime dateInstantiated
    {
        get {
            
            DateTime dt;
            // Both a seconds and a minutes-only format are accepted; text matching neither reads
            // back as DateTime.MinValue.
            if (!DateTime.TryParseExact(_dateInstantiated, new string[] { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                dt = DateTime.MinValue;
            }
            return dt;
        }
        set
        {
            // Formatting keeps whole seconds, so milliseconds are lost on a round trip.
            _dateInstantiated = string.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy HH:mm:ss}", value);
        }
    }

    public bool hasChildren
    {
        get { return (GetChildren().Length > 0); }
    }

    public bool isUIComponent { 
        // Any Canvas on this object counts, not one on a child.
        get { return this.gameObject.GetComponent<Canvas>() != null; }
    }

    #endregion

    #region Methods

    protected virtual void Awake()
    {
        // Awake reuses Reset so colliders are built and, outside play mode in the editor, page
        // data refreshed when the object loads.
        Reset();
    }

	protected virtual void Start()
	{
        // Applies the serialized visibility and touch flags to the subclass's meshes and
        // colliders, then reports a VISITED (1) access to subscribers.
        HideMeshes();
        HideColliders();
        TriggerAccessEvent((int)ComponentAcessDescription.VISITED);
	}

    public virtual void ChangeLayer(int fakeLayer)
    {
        // A request for fake layer 0 is turned into a step away from the middle: if the current
        // fake layer is above 0 it becomes -1, otherwise 1, e.g. current 3 gives -1 and current 0
        // or -2 gives 1. In 360 mode layer360 is compared instead of layer.
        if (fakeLayer == 0)
        {
            if (!isThreeSixty)
            {
                if (LayerManager.FromRealToFake(this.layer) > fakeLayer)
                {
                    fakeLayer = -1;
                }
                else
                {
                    fakeLayer = 1;
                }
            }
            else
            {
                if (LayerManager.FromRealToFake(this.layer360) > fakeLayer)
                {
                    fakeLayer = -1;
                }
                else
                {
                    fakeLayer = 1;
                }
            }
        }

        // Clamped to -10..10 before insertion, e.g. 15 becomes 10, so 0 never reaches
        // InsertComponentInLayer from this path.
        LayerManager.InsertComponentInLayer(this, Mathf.Max(-10, Mathf.Min(10, fakeLayer)));
    }
	
    public virtual void SnapToLayer(bool isRight)
    {
        LayerManager.SnapComponentToLayer(this, isRight);
    }

    protected virtual void ChangeLayersRecursively(Transform t)
    {
        t.gameObject.layer = layer;
		
		if(t.GetComponent<Canvas>() != null)
        {
            // Canvas sorting order comes from this component's world z between the camera's near
            // and far planes: at farZ interp is 0 and the order is short.MinValue, at nearZ it is
            // 1 and short.MaxValue, halfway gives about 0. Mathf.Lerp clamps interp, so points
            // outside the planes keep those limits. 360 mode reverses the sign.
            float nearZ = AppController.mainCameraInUse.transform.position.z + AppController.mainCameraInUse.nearClipPlane;
            float farZ = AppController.mainCameraInUse.transform.position.z + AppController.mainCameraInUse.farClipPlane;
            float interp = (transform.position.z - farZ) / (nearZ - farZ);
            int sortOrder = Mathf.RoundToInt(Mathf.Lerp(short.MinValue, short.MaxValue, interp));
            if (isThreeSixty)
                sortOrder *= -1;
            t.GetComponent<Canvas>().sortingOrder = sortOrder;
        }

        foreach (Transform child in t)
            ChangeLayersRecursively(child);

        // Containers anywhere below this component, inactive ones included, are sent
        // ChangeLayer(0), which the base version turns into a one-step move off the middle layer.
        foreach (ContainerComponent container in GetComponentsInChildren<ContainerComponent>(true))
            container.ChangeLayer(0);
    }

	public virtual void SetComponentPage(int pageNumber, bool isHorizontal)
	{
		pageNum = pageNumber; 
		isHPage = isHorizontal;
    }

    public virtual GameObject GetPage()
    {
        // Starting from the parent lets a page object's child find that page even if the child's
        // own name contains "Page".
        Transform t = (this.transform.parent != null) ? this.transform.parent : this.transform;
        // Walks up to the first ancestor whose name contains "Page". With none, it stops at the
        // root; a component at the root starts from, and returns, its own object.
        while (!t.name.Contains("Page") && t.parent != null)
        {t = t.parent;}
        return t.gameObject;
    }
    protected virtual int GetPageNumber()
    {
		int iRes = 0;
		// Reads whatever follows the first four characters of the page object's name, e.g. "Page3"
		// gives 3; text that is not an integer leaves 0.
		int.TryParse(GetPage().transform.name.Substring(4), out iRes);
		return iRes;
    }
        
    public virtual Vector2 GetPositionRelativeToPage()
    {
        Vector2 res = Vector2.zero;

        Transform t = this.transform;
		// Unlike GetPage this starts at the component itself and adds each local position until a
		// "Page" transform or the root is reached, e.g. (10,5) inside a group at (100,0) under a
		// page gives (110,5). Parent rotation and scale are not applied.
		while(!t.name.Contains("Page") && t.parent != null)
        {
            res += (Vector2)t.localPosition;
            t = t.parent;
        }

        return res;
    }

    protected virtual string GetLesson()
    { return string.IsNullOrEmpty(ContentUtil.m_sCurrentContentPrefix) ? string.Empty : ContentUtil.m_sCurrentContentPrefix; }

    public virtual string GetGroupedIdentifier()
    {		
        // Group names are prepended while walking up, so the result reads outermost first, e.g.
        // "Outer > Inner > Btn"; any group without an identifier uses its localized name.
        string res = (!string.IsNullOrEmpty(identifier)) ? identifier : TextManager.GetText(this.name);

        for(Transform t = this.transform.parent; t != null; t = t.transform.parent)
        {
            if(t.GetComponent<GroupComponent>() != null)
            {
                string group = t.GetComponent<GroupComponent>().identifier;
                string groupName = t.GetComponent<GroupComponent>().name;
                res = ((!string.IsNullOrEmpty(group)) ? group : TextManager.GetText(groupName)) + " > " + res;
            }
        }

        return res;
    }

    public virtual GroupComponent GetFirstGroup()
    {
        // The search starts at the parent, so a group component never returns itself; the nearest
        // enclosing group wins.
        for(Transform t = this.transform.parent; t != null; t = t.transform.parent)
        {
            if(t.GetComponent<GroupComponent>() != null)
            {
                return t.GetComponent<GroupComponent>();
            }
        }

        return null;
    }

    public virtual GroupComponent[] GetAllGroups()
    {
        List<GroupComponent> groups = new List<GroupComponent>();
        // Groups are collected nearest first, the reverse of the order shown by
        // GetGroupedIdentifier.
        for(Transform t = this.transform.parent; t != null; t = t.transform.parent)
        {
            if(t.GetComponent<GroupComponent>() != null)
            {
                groups.Add(t.GetComponent<GroupComponent>());
            }
        }

        return groups.ToArray();
    }

    public virtual BaseComponent GetParentComponent()
    {
        // Finds the nearest ancestor carrying any BaseComponent; the parentComponent field is
        // neither read nor set here.
        for(Transform t = this.transform.parent; t != null; t = t.transform.parent)
        {
            if(t.GetComponent<BaseComponent>() != null)
            {
                return t.GetComponent<BaseComponent>();
            }
        }

        return null;
    }

    public virtual void HideColliders()
    {
        // Collider hiding happens only in play mode, so edit-mode changes to visibility or touch
        // leave colliders as they are.
        if(Application.isPlaying)
        {
            HideColliders_Child();
        }
    }

    /// <summary>
    /// Unity also calls Reset in the editor when the component is added or reset; page and lesson
    /// are refreshed only outside play mode there, while the collider is rebuilt in every case.
    /// </summary>
    public virtual void Reset()
    {
        if(Application.isEditor && !Application.isPlaying)
        {
            pageNum = GetPageNumber();
            lesson = GetLesson();
        }

        UpdateCollider();
    }

    public virtual void OnInstantiate()
    {
        // Each instantiation gets a fresh guid and the current local time; the page orientation is
        // the inverse of PageUtil's vertical selection.
        guid = System.Guid.NewGuid().ToString();
        isHPage = !PageUtil.m_sSelectedVertical;
        pageNum = GetPageNumber();
        lesson = GetLesson();
        dateInstantiated = System.DateTime.Now;
    }

    public virtual Texture GetMainTexture()
    {return null;}

    public virtual GameObject[] GetChildren()
    {return new GameObject[0];}

    public virtual void RemoveChild(GameObject child, bool destroy = true)
    {return;}

    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // Built once and cached in _actionsList, so later calls return the same dictionary.
            return _actionsList ?? (_actionsList = new Dictionary<string, Action>
            {
                {"Hide Component", Hide},
                {"Show Component", Show},
                {"Disable Component Touch", DisableTouch},
                {"Enable Component Touch", EnableTouch}
            });
        }
    }

    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // Event entries start with null handlers and are cached in _eventsList after the first
            // call.
            return _eventsList ?? (_eventsList = new Dictionary<string, EventHandler<EventArgs>>
            {
                { evComponentHid, null},
                { evComponentShowed, null},
                { evComponentTouchEnabled, null},
                { evComponentTouchDisabled, null}
            });
        }
    }

    public virtual string[] GetWarnings()
    {
        List<string> res = new List<string>();

        return res.ToArray();
    }

    public bool visibleInHierarchy
    {
        get
        {
            // Recurses through the nearest group, whose own check looks further up, so any hidden
            // ancestor group makes this false.
            GroupComponent parent = GetFirstGroup();
            bool parentVisible = (parent != null) ? parent.visibleInHierarchy : true;
            return (visibleSelf == true && parentVisible == true);
        }
    }

    public bool touchableInHierarchy
    {
        get
        {
            GroupComponent parent = GetFirstGroup();
            bool parentTouchable = (parent != null) ? parent.touchableInHierarchy : true;
            // Needs this and every enclosing group touchable, plus visibility or
            // touchableWhenInvisible. Because the group's check applies the same rule, a hidden
            // group whose own touchableWhenInvisible is false blocks touch even when this
            // component allows touch while invisible.
            return (touchableSelf == true && parentTouchable == true && (visibleInHierarchy || touchableWhenInvisible));
        }
    }

    /// <summary>
    /// Called from Start, HideColliders, the visibility and touch setters, Reset and colliderScale,
    /// so overrides decide how meshes and colliders follow the stored flags and sizes.
    /// </summary>
    protected abstract void HideColliders_Child();
    protected abstract void HideMeshes();
    public abstract void UpdateCollider();
    public abstract BoxCollider GetMainCollider();
    public abstract Vector2 GetMainSize();

    /// <summary>
    /// OnCluster is called by isManagedProperty after the managed flag changes.
    /// </summary>
    public abstract void OnRevert();
    public abstract void OnCluster();

#endregion
}
