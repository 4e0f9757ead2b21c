/*
 * Drives an Animator found under a configurable child object, choosing clips by writing an integer
 * animator parameter and raising an event when the object is touched. Awake optionally adds
 * ImageEfxBehaviour to every child renderer when masking is on. Start then looks up the Animator,
 * applies the speed, hooks a SolnonexButtonBase on the main collider to OnTouch, and refreshes
 * those effects. SetObject swaps the content object under container3D and clears the cached action
 * and event dictionaries so their properties rebuild them on next read. The animator is only
 * looked up in Start, so clip actions do nothing before it runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TouchScript.Gestures;

public class AnimationComponent : BaseComponent {

    #region Variables

    [HideInInspector]
    [SerializeField]
    GameObject _theObject;

    [SerializeField][HideInInspector]
    string _paramName = "clip";

	[SerializeField][HideInInspector]
    float _speed = 1;

    [HideInInspector][SerializeField]
    int _randomMin = 1;

	[SerializeField][HideInInspector]
    int _randomMax = 9;

	[HideInInspector][SerializeField]
    bool _useMaskWindow;

    public GameObject container3D;

    Animator animator;

	private const string theObjectPropertyName = "The Object";
	private const string theObjectPropertyDesc = "The object which contains the animator controller.";

	private const string paramNamePropertyName = "Parameter Name";
	private const string paramNamePropertyDesc = "The name of the animator parameter to be accessed.";

	private const string speedPropertyName = "Speed";
	private const string speedPropertyDesc = "The speed scale of the animation.";

	private const string randomMinPropertyName = "Random Min";
	private const string randomMinPropertyDesc = "Minimal range for playing a random clip.";

	private const string randomMaxPropertyName = "Random Max";
	private const string randomMaxPropertyDesc = "Maximal range for playing a random clip.";
	
	private const string useMaskWindowPropertyName = "Use Mask Window";
	private const string useMaskWindowPropertyDesc = "Sets the object to be hidden by a mask window.";



	private const string playRandomClipActionName = "Play Random Clip";
	private const string playRandomClipActionDesc = "Description for the <b>Play Random Clip</b> action.";

	private const string playClipActionName = "Play Clip";
	private const string playClipActionDesc = "Description for the <b>Play Clip</b> action.";
	private const string playClipActionParam0 = "Clip Number";
	/// <summary>
	/// Prefix joined with the digits 0 to 9 to form the action keys in actionsList, e.g. "Play Clip
	/// #3".
	/// </summary>
	private static readonly string acPlayClipN = "Play Clip #";



	private const string touchedInvokerEventName = "Animation Touched";
	private const string touchedInvokerEventDesc = "Description for the <b>Animation Touched</b> event.";
	/// <summary>
	/// Used both as the key added to eventsList and as the name passed to RaiseEvent in OnTouch, so
	/// the two must stay equal.
	/// </summary>
	public static readonly string evTouched = "Animation Touched";

    #endregion

	#region Events

	/// <summary>
	/// The triggers for the event.
	/// </summary>
	System.EventHandler<System.EventArgs> touchedInvoker;

    /// <summary>
    /// Invoked when touched.
    /// </summary>
	[SuperTriggerEvent(touchedInvokerEventName, touchedInvokerEventDesc)]
	public event System.EventHandler<System.EventArgs> touchedEvent
	{
		// Subscribers are stored in touchedInvoker, which OnTouch hands to RaiseEvent.
		add
		{
			this.touchedInvoker += value;
		}
		
		remove
		{
			this.touchedInvoker -= value;
		}
	}
	
	#endregion

	#region Properties

    [SuperTriggerProperty(theObjectPropertyName, theObjectPropertyDesc)]
    public GameObject theObject
    {
        get
        {
            return _theObject;
        }
        set
        {
            _theObject = value;
        }
    }

	[SuperTriggerProperty(paramNamePropertyName, paramNamePropertyDesc)]
	public string paramName
	{
		get
		{
			return _paramName;
		}
		set
		{
			_paramName = value;
		}
	}

	[SuperTriggerProperty(speedPropertyName, speedPropertyDesc)]
	public float speed
	{
		get 
		{
			return _speed;
		}
		set
		{
			_speed = value;
		}
	}

	[SuperTriggerProperty(randomMinPropertyName, randomMinPropertyDesc)]
	public int randomMin
    {
        get
        {
            return _randomMin;
        }
        set
        {
            _randomMin = value;
        }
    }

	[SuperTriggerProperty(randomMaxPropertyName, randomMaxPropertyDesc)]
	public int randomMax
    {
        get
        {
            return _randomMax;
        }
        set
        {
            _randomMax = value;
        }
    }

	[SuperTriggerProperty(useMaskWindowPropertyName, useMaskWindowPropertyDesc)]
	public bool useMaskWindow
	{
		get
		{
			return _useMaskWindow;
		}
		set
		{
			_useMaskWindow = value;
		}
	}
    #endregion

    #region Actions

    [SuperTriggerAction(playClipActionName, playClipActionDesc, playClipActionParam0)]
    public void PlayClipN(int n)
    {
        // The animator stays null until Start finds one under theObject, so calls made before
        // that, or when no Animator exists, are silently ignored.
        if (animator != null)
        {
            // Writes n to the integer parameter named by paramName; which clip that selects
            // depends on the controller's own transitions.
            animator.SetInteger(paramName, n);
        }
    }

	[SuperTriggerAction(playRandomClipActionName, playRandomClipActionDesc)]
	public void PlayRandomClip()
	{
        // The integer overload of Random.Range excludes the maximum, so the defaults 1 and 9 yield
        // 1 through 8; if randomMin equals randomMax it returns randomMin.
        PlayClipN(UnityEngine.Random.Range(randomMin, randomMax));
	}

    #endregion

	#region Behaviour
	
	protected override void Awake()
	{
        base.Awake();

        // Done in Awake so the effects exist before Start calls ForceRefresh on them; the true
        // argument includes inactive renderers.
        if(useMaskWindow)
            foreach(Renderer r in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                r.gameObject.AddComponent<ImageEfxBehaviour>();
            }
	}

	protected override void Start()
	{
		base.Start();

        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);

        if (theObject != null)
        {
            // Takes the first Animator on theObject or its descendants.
            animator = theObject.GetComponentInChildren<Animator>();
        }

        if (animator != null)
        {
            // Speed is copied only here, so later changes to the speed property do not reach a
            // running animator.
            animator.speed = speed;
        }

        if (GetMainCollider() != null )
        {   
            // Each run adds a new button component to the collider's object; its Activate event is
            // routed to OnTouch.
            GetMainCollider().gameObject.AddComponent<SolnonexButtonBase>().Activate += new EventHandler<EventArgs>(OnTouch);
        }

        if (useMaskWindow)
            foreach (ImageEfxBehaviour imageEfxBehaviour in gameObject.GetComponentsInChildren<ImageEfxBehaviour>(true))
            {
                imageEfxBehaviour.ForceRefresh();
            }
	}

    #endregion

	#region Methods

    public void SetObject(GameObject newObject)
    {
        if (theObject != null)
        {
            // The previous object is destroyed at once rather than at frame end, so its reference
            // is invalid right after this line.
            DestroyImmediate(theObject);
        }

        theObject = newObject;

        // Requires container3D to be assigned and newObject to be non-null; the object is
        // re-parented and centred in the container.
        theObject.transform.parent = container3D.transform;
        theObject.transform.localPosition = Vector3.zero;

        // For 360 content the rotation is cleared and the object scaled tenfold, e.g. a unit cube
        // becomes 10 units wide.
        if (isThreeSixty)
        {
            theObject.transform.localEulerAngles = Vector3.zero;
            theObject.transform.localScale = Vector3.one * 10f;
        }

        ChangeLayersRecursively(theObject.transform);

        // Clearing the caches makes the next read of actionsList and eventsList rebuild them from
        // the base lists.
        _actionsList = null;
        _eventsList = null;
    }

	#endregion

	#region Event Handlers
	
	void OnTouch(object sender, EventArgs e)
	{
		// Raised twice: once by name for lookups through eventsList and once through the
		// subscribers added via touchedEvent.
		RaiseEvent(evTouched);
		RaiseEvent(touchedInvoker);
	}
	
	#endregion

	#region HyperObject implementation

    public override void Reset()
    {
        base.Reset();
    }

	public override string name
	{
		get
		{
			return "Animation";
		}
	}
	
	public override void OnInstantiate()
	{
        base.OnInstantiate();
	}

    public override Texture GetMainTexture()
    {
        return null;
    }

    public override BoxCollider GetMainCollider()
    {
        // Prefers a BoxCollider inside theObject; otherwise uses this object's collider only if it
        // is a BoxCollider, else returns null.
        BoxCollider collider = theObject != null ? theObject.GetComponentInChildren<BoxCollider>() : null;

        if (collider == null)
            collider = GetComponent<Collider>() as BoxCollider;

        return collider;
    }

    public override Vector2 GetMainSize()
    {
        return Vector2.zero;
    }

    public override void OnRevert()
    {
    }

    public override void OnCluster()
    {
    }

    public override GameObject[] GetChildren()
    {
        // Returns an empty array when there is no content object.
        return theObject == null ? new GameObject[0] : new GameObject[] { theObject };
    }

    protected override void HideColliders_Child()
    {
        if (GetComponent<Collider>() != null)
        {
            // Both this object's collider and the first collider under theObject follow
            // touchableInHierarchy.
            GetComponent<Collider>().enabled = touchableInHierarchy;
        }

        if (theObject != null && theObject.GetComponentInChildren<Collider>() != null)
        {
            theObject.GetComponentInChildren<Collider>().enabled = touchableInHierarchy;
        }
    }

    public override void UpdateCollider()
    {
        // Sets the box to 100 times colliderScale in x and y with depth 1, e.g. colliderScale
        // (0.5, 2) gives a size of (50, 200, 1).
        if (GetComponent<Collider>() != null)
        {
            (GetComponent<Collider>() as BoxCollider).size = new Vector3(colliderScale.x * 100f, colliderScale.y * 100f, 1);
        }
    }

    protected override void HideMeshes()
    {
        // Visibility is applied by toggling the whole 3D container, not individual renderers.
        container3D.SetActive(visibleInHierarchy);
    }

    public override Dictionary<String, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                // Starts from a copy of the base actions; Dictionary.Add throws if the base
                // already holds a key with one of these names.
                _actionsList = new Dictionary<String, Action>(base.actionsList);

                _actionsList.Add(playRandomClipActionName, PlayRandomClip);

                // Always ten fixed entries for clips 0 to 9, independent of randomMin and
                // randomMax.
                _actionsList.Add(acPlayClipN+0, () => { PlayClipN(0); });
                _actionsList.Add(acPlayClipN+1, () => { PlayClipN(1); });
                _actionsList.Add(acPlayClipN+2, () => { PlayClipN(2); });
                _actionsList.Add(acPlayClipN+3, () => { PlayClipN(3); });
                _actionsList.Add(acPlayClipN+4, () => { PlayClipN(4); });
                _actionsList.Add(acPlayClipN+5, () => { PlayClipN(5); });
                _actionsList.Add(acPlayClipN+6, () => { PlayClipN(6); });
                _actionsList.Add(acPlayClipN+7, () => { PlayClipN(7); });
                _actionsList.Add(acPlayClipN+8, () => { PlayClipN(8); });
                _actionsList.Add(acPlayClipN+9, () => { PlayClipN(9); });
            }

            return _actionsList;
        }
    }

    public override Dictionary<String, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<String, EventHandler<EventArgs>>(base.eventsList);

                // Registered with a null handler so the event name appears in the list.
                _eventsList.Add(evTouched, null); 
            }

            return _eventsList;
        }
    }
	#endregion
}
