using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class GroupComponent : BaseComponent 
{
	#region Properties
	
	/// <summary>
	/// Width and height of the mask's clip rectangle. The groupSize setter pushes each change to
	/// the mask.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private Vector2 _groupSize = new Vector2(500f, 500f);
	
	/// <summary>
	/// Edge softness of the clip rectangle. The softness setter clamps both axes so they are never
	/// negative.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private Vector2 _softness = new Vector2(20f, 20f);
	
	/// <summary>
	/// The grouped components. Each one sits inside its own wrapper object, which is a child of
	/// this transform. The listObjects getter rebuilds this list from the hierarchy when needed.
	/// </summary>
	[SerializeField]
	private List<BaseComponent> _listObjects;
	
	public GroupObjectTemplate objectTemplate;
	
	[HideInInspector]
    [SerializeField]
	private bool _maskEnabled = true;
	
	#endregion
	
	#region Constructors
	
	public GroupComponent() 
	{
	}
	
	#endregion
	
	#region Static

    private const string listObjectsPropertyName = "List Objects";
    private const string listObjectsPropertyDesc = "Description for the <b>List Objects</b> property.";

    [SuperTriggerProperty(listObjectsPropertyName, listObjectsPropertyDesc)]
    public List<BaseComponent> listObjects
    {
        get
        {
            if (_listObjects == null)
            {
                _listObjects = new List<BaseComponent>();
            }

            // The list is rebuilt when it holds a null (which includes destroyed Unity objects) or
            // when it is empty while children exist. Each child contributes the first
            // BaseComponent found on itself or below it. A child without one is queued for
            // destruction.
            if (_listObjects.Contains(null) || (_listObjects.Count == 0 && this.transform.GetChildCount() > 0) )
            {
                _listObjects.Clear();
                List<GameObject> toDestroy = new List<GameObject>();
                for (int i = 0; i < this.transform.GetChildCount(); i++)
                {
                    BaseComponent comp = this.transform.GetChild(i).GetComponentInChildren<BaseComponent>();
                    if (comp == null)
                    {
                        toDestroy.Add(this.transform.GetChild(i).gameObject);
                    }
                    else
                    {
                        _listObjects.Add(comp);
                    }
                }
                // Destruction is deferred until after the scan. Destroying inside the loop would
                // shift child indices, so some children would be skipped.
                for (int i = 0; i < toDestroy.Count; i++)
                {
                    GameObject.DestroyImmediate(toDestroy[i]);
                }
            }

            return _listObjects;
        }
        set
        {
            _listObjects = value;
        }
    }

    private const string groupSizePropertyName = "Group Size";
    private const string groupSizePropertyDesc = "Description for the <b>Group Size</b> property.";

    [SuperTriggerProperty(groupSizePropertyName, groupSizePropertyDesc)]
    public Vector2 groupSize
    {
        get
        {
            return _groupSize;
        }
        set
        {
            _groupSize = value;
            UpdateMask();
        }
    }

    private const string softnessPropertyName = "Softness";
    private const string softnessPropertyDesc = "Description for the <b>Softness</b> property.";

    [SuperTriggerProperty(softnessPropertyName, softnessPropertyDesc)]
    public Vector2 softness
    {
        get
        {
            return _softness;
        }
        set
        {
            // Negative axes are clamped to zero. For example, (-5, 10) is stored as (0, 10).
            _softness = new Vector2(Mathf.Max(value.x, 0f), Mathf.Max(value.y, 0f));
            UpdateMask();
        }
    }
    
    public bool maskEnabled
    {
    	get
    	{
    		return _maskEnabled;
    	}
    	set
    	{
    		// Nothing happens unless the value changes. Because the field defaults to true, the
    		// assignment in Awake only has an effect when a serialized false was loaded.
    		if (_maskEnabled != value)
    		{
	    		_maskEnabled = value;
	    		this.groupMask.enabled = _maskEnabled;
	    		GameObject page = this.GetPage();
	    		// Every MaskWindow on the page is refreshed, including inactive ones, because
	    		// toggling this mask can affect how the others clip.
	    		foreach (MaskWindow maskWindow in page.GetComponentsInChildren<MaskWindow>(true))
	    		{
	    			maskWindow.ForceRefresh();
	    		}
    		}
    	}
    }
    
    /// <summary>
    /// Moves the group to x = 0 and sets its width to the parent component's main size. With no
    /// parent, the width comes from the camera size for the page orientation: vertical when isHPage
    /// is false, horizontal otherwise. Height is left unchanged.
    /// </summary>
    public void ExpandWidthToParent()
    {
    	float maskWidth = this.groupSize.x;
    	this.position = new Vector2(0f, this.position.y);
    	BaseComponent parentComp = this.GetParentComponent();
    	if (parentComp != null)
    	{
    		maskWidth = parentComp.GetMainSize().x;
    	}
    	else
    	{
    		Vector2 pageSize = (this.isHPage == false) ? AppController.CameraVerticalSize : AppController.CameraHorizontalSize;
    		maskWidth = pageSize.x;
    	}
    	this.groupSize = new Vector2(maskWidth, this.groupSize.y);
    }
    
    /// <summary>
    /// Same as ExpandWidthToParent, but for the y axis and the height.
    /// </summary>
    public void ExpandHeightToParent()
    {
    	float maskHeight = this.groupSize.y;
    	this.position = new Vector2(this.position.x, 0f);
    	BaseComponent parentComp = this.GetParentComponent();
    	if (parentComp != null)
    	{
    		maskHeight = parentComp.GetMainSize().y;
    	}
    	else
    	{
    		Vector2 pageSize = (this.isHPage == false) ? AppController.CameraVerticalSize : AppController.CameraHorizontalSize;
    		maskHeight = pageSize.y;
    	}
    	this.groupSize = new Vector2(this.groupSize.x, maskHeight);
    }

    /// <summary>
    /// Looked up on every access rather than cached, so it can be null when the object has no
    /// MaskWindow.
    /// </summary>
    private MaskWindow groupMask
    {
        get
        {
            return this.gameObject.GetComponent<MaskWindow>();
        }
    }

	public Texture widthTexture;
    public Texture heightTexture;
    public Texture bothTexture;
    #endregion
	
	#region Engine methods
	
	protected override void Awake()
	{
		base.Awake();
		this.maskEnabled = true;
	}
	
	protected override void Start ()
    {
    	base.Start();
    	// Signals COMPLETED once BaseComponent's Start has run.
    	this.TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
    }
	
	#endregion
	
	#region Public methods
	
	/// <summary>
	/// Builds the hierarchy group → wrapper → component. A wrapper is instantiated from
	/// objectTemplate only in play mode, so in edit mode the caller must supply one. A component
	/// already in the list is not added twice, but it is still re-parented.
	/// </summary>
	public void AddObject(GroupObjectTemplate wrapper, BaseComponent component, bool start)
	{
		if (this.listObjects.Contains(component) == false) this.listObjects.Add(component);
		if (wrapper == null && Application.isPlaying) wrapper = (GroupObjectTemplate) GameObject.Instantiate(this.objectTemplate);

        wrapper.transform.parent = this.transform;
        wrapper.transform.localPosition = Vector3.zero;
        wrapper.transform.localScale = Vector3.one;
        wrapper.transform.localRotation = Quaternion.identity;

        component.transform.parent = wrapper.transform;
        component.isGrouped = true;
        component.parentComponent = this;

        // In 360 mode the flag is passed down to the component. Only an exact TextComponent type
        // also gets its label shader updated, because the GetType comparison does not match
        // subclasses.
        if (this.isThreeSixty == true)
        {
			component.isThreeSixty = true;
			if (component.GetType() == typeof(TextComponent))
			{
				TextComponent text = (TextComponent) component;
				ImageEfxBehaviour effects = text.labelMesh.gameObject.GetComponent<ImageEfxBehaviour>();
				effects.isThreeSixty = true;
				effects.UpdateShader();
			}
        }

        // With start set, the component is placed at the wrapper's origin with unit scale and no
        // rotation. It is moved to the page's next layer and then initialised.
        if (start)
        {
            component.transform.localPosition = Vector3.zero;
            component.transform.localScale = Vector3.one;
            component.transform.localRotation = Quaternion.identity;
            component.ChangeLayer(LayerManager.GetNextLayer(this.GetPage()));
            component.OnInstantiate();
        }

        this.UpdateMask();
        // The wrapper's scale is set back to one after the mask update.
        wrapper.transform.localScale = Vector3.one;

        if (this.isThreeSixty == false)
        {
	        // Masking effects are applied only outside 360 mode, because UpdateMask does not clip
	        // in that mode either.
	        foreach (Image3D image3D in component.GetComponentsInChildren<Image3D>(true))
	        {
	            image3D.SetEffects(Image3D.EfxType.MASK);
	            image3D.GetComponent<ImageEfxBehaviour>().ForceRefresh();
	        }
        }
	}

    /// <summary>
    /// Has no effect on components that are not in the list. Otherwise it detaches the component,
    /// lets its behaviours and components react through OnCluster, and restores its Image3D
    /// effects.
    /// </summary>
    public void RemoveComponent(BaseComponent component, bool destroy)
    {
        if (this.listObjects.Contains(component) == false) return;

        this.listObjects.Remove(component);
        GameObject gameObject = component.transform.parent.gameObject;
        // The component must be moved to the page before its wrapper is destroyed. Otherwise
        // DestroyImmediate on the wrapper would take the component with it.
        component.transform.parent = this.GetPage().transform;
        component.parentComponent = null;
        component.isGrouped = false;
        
        GameObject.DestroyImmediate(gameObject, false);
        foreach (BaseBehaviour behaviour in component.gameObject.GetComponents<BaseBehaviour>())
		{
			behaviour.OnCluster();
		}
        foreach (BaseComponent comp in component.gameObject.GetComponents<BaseComponent>())
    	{
    		comp.OnCluster();
    	}
        foreach (Image3D image3D in component.GetComponentsInChildren<Image3D>(true))
        {
            image3D.RevertEffects();
        }

        // With destroy set, the component is also removed after being restored. Without it, the
        // component stays on the page as a standalone object.
        if (destroy) GameObject.DestroyImmediate(component.gameObject);
    }
    
    #endregion
    
    #region Private methods
    
    private void UpdateMask()
    {
        if (this.groupMask == null || this.isThreeSixty == true) return;

        // The clip rectangle starts at (0, 0) and takes its size from groupSize. For example,
        // (500, 500) gives a 500×500 rectangle with the current softness.
        Rect newRect = new Rect(0f, 0f, this.groupSize.x, this.groupSize.y);
        this.groupMask.clipRange = newRect;
        this.groupMask.clipSoftness = this.softness;
    }
    
    private void OnDrawGizmos()
    {
        // A yellow wire box of groupSize is drawn in local space, but only when no active mask
        // already shows the bounds.
        if (this.groupMask == null || this.maskEnabled == false)
        {
            Gizmos.matrix = this.transform.localToWorldMatrix;
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(Vector3.zero, this.groupSize);
        }
    }

    /// <summary>
    /// Reapplies the mask, copies scale x and y to the transform while keeping the current z,
    /// resets each wrapper to unit scale, and re-enables MASK effects outside 360 mode.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        this.UpdateMask();
        this.transform.localScale = new Vector3(this.scale.x, this.scale.y, this.transform.localScale.z);
        foreach (BaseComponent component in this.listObjects)
        {
            if (component == null) continue;

            component.transform.parent.localScale = Vector3.one;
            if (this.isThreeSixty == false)
            {
                foreach (Image3D image3D in component.GetComponentsInChildren<Image3D>(true))
                {
                    image3D.SetEffects(Image3D.EfxType.MASK);
                }
            }
        }
    }

    #endregion
	
	#region Overriden methods
	
	public override string name
	{
		get
		{
			return "Group";
		}
	}

    public override void OnInstantiate()
    {
        base.OnInstantiate();
        // z scale is 0.03 outside 360 mode and 1 in it. Each grouped component is then initialised
        // in turn.
        this.transform.localScale = new Vector3(this.scale.x, this.scale.y, (this.isThreeSixty == false)?0.03f:1f);
        foreach (BaseComponent component in this.listObjects)
        {
            if (component != null)
            {
                component.OnInstantiate();
            }
        }
    }
    
    public override BoxCollider GetMainCollider()
    {
        return null;
    }
    
    public override void UpdateCollider()
    {
    }
    
    /// <summary>
    /// Group size multiplied by scale per axis. For example, (500, 500) with scale (2, 0.5) gives
    /// (1000, 250).
    /// </summary>
    public override Vector2 GetMainSize()
    {
    	return Vector2.Scale(this.groupSize, this.scale);
    }

    public override void OnRevert()
    {
        foreach (BaseComponent component in this.listObjects)
        {
            component.OnRevert();
        }
    }

    public override void OnCluster()
    {
        
    }

    public override GameObject[] GetChildren()
    {
        // Returns the components' own GameObjects, not their wrappers.
        return this.listObjects.Select((comp)=>{return comp.gameObject;}).ToArray();
    }

    public override void RemoveChild(GameObject child, bool destroy = true)
    {
        // Only acts when the child itself carries a BaseComponent. Components found deeper in the
        // child are ignored.
        if (child.GetComponent<BaseComponent>() != null)
        {
            this.RemoveComponent(child.GetComponent<BaseComponent>(), destroy);
        }
    }

    #endregion

    protected override void HideColliders_Child()
    {
        foreach (BaseComponent component in this.listObjects)
        {
            // Assigning each value to itself forces its setter to run again.
            component.touchableSelf = component.touchableSelf;
        }
    }

    protected override void HideMeshes()
    {
        foreach (BaseComponent component in this.listObjects)
        {
            // The wrapper is reactivated first, so that the component's own visibility setting
            // decides what shows.
            GameObject listGroupObject = component.transform.parent.gameObject;
            listGroupObject.SetActive(true);
            component.visibleSelf = component.visibleSelf;
        }
    }
    
    public override Dictionary<string, Action> actionsList
    {
    	get
    	{
    		// The base dictionary is copied on first access and cached. Later reads return the
    		// same copy.
    		if (_actionsList == null)
    		{
    			_actionsList = new Dictionary<string, Action>(base.actionsList);
    		}
    		
    		return _actionsList;
    	}
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
    	get
    	{
    		// The base events dictionary is copied once and cached, in the same way as
    		// actionsList.
    		if (_eventsList == null)
    		{
    			_eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);
    		}
    		
    		return _eventsList;
    	}
    }
}
