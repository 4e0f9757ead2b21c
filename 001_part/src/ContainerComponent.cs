/*
 * Renders a 3D object kept under container3D through camera3D into an off-screen RenderTexture and
 * shows that texture on imageView. The SuperTriggerProperty properties write through to serialized
 * backing fields and the camera, and several of them trigger a rebuild. UpdateCameraRender builds
 * the texture from the render enums. UpdateWindow then fits the field of view and orthographic
 * size to windowSize and sets tiling and offset so imageView shows only the part of the texture
 * that matches the window's aspect. Touches on imageView are turned into texture coordinates and
 * passed to a ContainerObjectManager child, which also supplies the cached action and event lists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System.IO;

using TouchScript.Gestures.Simple;

public class ContainerComponent : BaseComponent
{
	/// <summary>
	/// Each name and description pair feeds one SuperTriggerProperty attribute below.
	/// </summary>
	private const string ortographicPropertyName = "Ortographic";
    private const string ortographicPropertyDesc = "Description for the <b>Ortographic</b> property.";
    private const string ortographicSizePropertyName = "Ortographic Size";
    private const string ortographicSizePropertyDesc = "Description for the <b>Ortographic Size</b> property.";
    private const string theObjectPropertyName = "The Object";
    private const string theObjectPropertyDesc = "Description for the <b>The Object</b> property.";
    private const string windowSizePropertyName = "Window Size";
    private const string windowSizePropertyDesc = "Description for the <b>Window Size</b> property.";
    private const string cameraDistancePropertyName = "Camera Distance";
    private const string cameraDistancePropertyDesc = "Description for the <b>Camera Distance</b> property.";
    private const string cameraFOVPropertyName = "Camera FOV";
    private const string cameraFOVPropertyDesc = "Description for the <b>Camera FOV</b> property.";
    private const string theObjectPositionPropertyName = "The Object Position";
    private const string theObjectPositionPropertyDesc = "Description for the <b>The Object Position</b> property.";
    private const string theObjectRotationPropertyName = "The Object Rotation";
    private const string theObjectRotationPropertyDesc = "Description for the <b>The Object Rotation</b> property.";
    private const string theObjectScalePropertyName = "The Object Scale";
    private const string theObjectScalePropertyDesc = "Description for the <b>The Object Scale</b> property.";
    private const string renderWidthPropertyName = "Render Width";
    private const string renderWidthPropertyDesc = "Description for the <b>Render Width</b> property.";
    private const string renderHeightPropertyName = "Render Height";
    private const string renderHeightPropertyDesc = "Description for the <b>Render Height</b> property.";
    private const string renderAAPropertyName = "Render AA";
    private const string renderAAPropertyDesc = "Description for the <b>Render AA</b> property.";
    private const string backgroundColorPropertyName = "Background Color";
    private const string backgroundColorPropertyDesc = "Description for the <b>Background Color</b> property.";
    private const string forceOpaqueRenderingPropertyName = "Force Opaque Rendering";
    private const string forceOpaqueRenderingPropertyDesc = "Description for the <b>Force Opaque Rendering</b> property.";

    public Image3D imageView;

	/// <summary>
	/// The backing fields are serialized but hidden in the inspector, so edits go through the
	/// properties, which also update the camera or rebuild the texture.
	/// </summary>
	[SerializeField][HideInInspector]
	private GameObject _theObject;
	[HideInInspector][SerializeField]
	private Vector2 _windowSize = new Vector2(512,512);
	
	[SerializeField][HideInInspector]
	private RenderAA _renderAA;
	[HideInInspector][SerializeField]
	private RenderSize _renderWidth = RenderSize._512;
	[HideInInspector][SerializeField]
	private RenderSize _renderHeight = RenderSize._512;
	[SerializeField][HideInInspector]
	private bool _ortographic = false;
	[HideInInspector][SerializeField]
	private float _ortographicSize = 100;

	/// <summary>
	/// UpdateCameraRender turns ordinal n into 2^(n+4) pixels, so _16 (0) gives 16 and _1024 (6)
	/// gives 1024; reordering or inserting members changes those sizes.
	/// </summary>
	public enum RenderSize
	{
		_16,
		_32,
		_64,
		_128,
		_256,
		_512,
		_1024
	}

	/// <summary>
	/// The value n becomes antiAliasing = 2^n, so _0 gives 1 sample, _2 gives 2 and _4 gives 4.
	/// </summary>
	public enum RenderAA
	{
		_0 = 0,
		_2 = 1,
		_4 = 2,
	}

	public Camera camera3D;
	public GameObject container3D;
	
	/// <summary>
	/// The argument is ignored: the component is always moved to fake layer 0, and only when its
	/// current layer differs.
	/// </summary>
	public override void ChangeLayer(int fakeLayer)
	{		
		if(layer!=LayerManager.FromFakeToReal(0))
		{
			LayerManager.InsertComponentInLayer(this,0);

			imageView.gameObject.layer = 0;
		}
	}
	
	/// <summary>
	/// The direction flag is ignored; snapping always ends in layer 0.
	/// </summary>
	public override void SnapToLayer(bool isRight)
	{
		ChangeLayer(LayerManager.FromFakeToReal(0));
	}

    [SuperTriggerProperty(ortographicPropertyName, ortographicPropertyDesc)]
    public bool ortographic
	{
		// UpdateWindow resets orthographicSize to half the window height, so toggling the
		// projection discards any earlier ortographicSize.
		set
		{
			_ortographic = value;
            camera3D.orthographic = value;
			
			UpdateWindow();
		}
		get
		{
			return _ortographic;
		}
	}

    [SuperTriggerProperty(ortographicSizePropertyName, ortographicSizePropertyDesc)]
    public float ortographicSize
    {
        // This value lasts only until the next UpdateWindow, which overwrites both the field and
        // the camera with windowSize.y / 2.
        set
        {
            _ortographicSize = value;
            camera3D.orthographicSize = value;
        }
        get
        {
            return _ortographicSize;
        }
    }
	
    [SuperTriggerProperty(theObjectPropertyName, theObjectPropertyDesc)]
    public GameObject theObject
	{
		// Only the reference is stored; SetObject is the path that reparents, positions and
		// relayers the object.
		set
		{
			_theObject = value;
		}
		get
		{
			return _theObject;
		}
	}

    [SuperTriggerProperty(windowSizePropertyName, windowSizePropertyDesc)]
    public Vector2 windowSize
    {
        set
        {
            _windowSize = value;
            UpdateWindow();
        }
        get
        {
            return _windowSize;
        }
    }

    [SuperTriggerProperty(cameraDistancePropertyName, cameraDistancePropertyDesc)]
    public float cameraDistance
	{
		// The distance is not stored but read back from the camera's local z. The camera sits on
		// the local -z axis, the far plane is twice the distance, and the FOV is set so the window
		// height exactly fills the view. For example, height 512 and distance 256 give 2 *
		// atan2(256, 256) = 90 degrees.
		set
		{
            if(value != -camera3D.transform.localPosition.z)
            {
                camera3D.transform.localPosition = new Vector3(0, 0, -value);
                camera3D.farClipPlane = 2 * (value);
                camera3D.fieldOfView = 2 * Mathf.Atan2(windowSize.y / 2.0f, value) * Mathf.Rad2Deg;
            }
		}
		get
		{
			return -camera3D.transform.localPosition.z;
		}
	}

    [SuperTriggerProperty(cameraFOVPropertyName, cameraFOVPropertyDesc)]
    public float cameraFOV
    {
        // A value set here lasts only until the next UpdateWindow or cameraDistance change, since
        // both recompute the FOV.
        set
        {
            camera3D.fieldOfView = value;
        }
        get
        {
            return camera3D.fieldOfView;
        }
    }

    [SuperTriggerProperty(theObjectPositionPropertyName, theObjectPositionPropertyDesc)]
    public Vector3 theObjectPosition
    {
        // The position, rotation and scale accessors dereference theObject directly, so an object
        // must be assigned first.
        set
        {
            theObject.transform.localPosition = value;
        }
        get
        {
            return theObject.transform.localPosition;
        }
    }
	
    [SuperTriggerProperty(theObjectRotationPropertyName, theObjectRotationPropertyDesc)]
    public Vector3 theObjectRotation
	{
		set
		{
			theObject.transform.localEulerAngles = value;
		}
		get
		{
			return theObject.transform.localEulerAngles;
		}
	}

    [SuperTriggerProperty(theObjectScalePropertyName, theObjectScalePropertyDesc)]
    public Vector3 theObjectScale
    {
        set
        {
            theObject.transform.localScale = value;
        }
        get
        {
            return theObject.transform.localScale;
        }
    }

	
    [SuperTriggerProperty(renderWidthPropertyName, renderWidthPropertyDesc)]
    public RenderSize renderWidth
	{
		set
		{
			// The texture is rebuilt only when the size actually changes, and true makes
			// UpdateCameraRender destroy the old texture first.
			if(value != _renderWidth)
			{
				_renderWidth = value;
				UpdateCameraRender(true);
			}
		}
		get
		{
			return _renderWidth;
		}
	}

    [SuperTriggerProperty(renderHeightPropertyName, renderHeightPropertyDesc)]
    public RenderSize renderHeight
	{
		set
		{
			if(value != _renderHeight)
			{
				_renderHeight = value;
				UpdateCameraRender(true);
			}
		}
		get
		{
			return _renderHeight;
		}
	}

    [SuperTriggerProperty(renderAAPropertyName, renderAAPropertyDesc)]
    public RenderAA renderAA
	{
		set
		{
			if(value != _renderAA)
			{
				_renderAA = value;
				UpdateCameraRender(true);				
				
			}
		}
		get
		{
			return _renderAA;
		}
	}

    [SuperTriggerProperty(backgroundColorPropertyName, backgroundColorPropertyDesc)]
    public Color backgroundColor
    {
        set
        {
            camera3D.backgroundColor = value;
        }
        get
        {
            return camera3D.backgroundColor;
        }
    }

    [SuperTriggerProperty(forceOpaqueRenderingPropertyName, forceOpaqueRenderingPropertyDesc)]
    public bool forceOpaqueRendering
    {
        set
        {
            // Both accessors require a ForceAlphaChannel component on camera3D.
            camera3D.GetComponent<ForceAlphaChannel>().enabled = value;
        }
        get
        {
            return camera3D.GetComponent<ForceAlphaChannel>().enabled;
        }
    }
	
	protected override void Awake()
	{
		// The touch flags are set before base.Awake so they are already in place when it runs.
		touchableSelf = true;
		touchableWhenInvisible = false;
		
		base.Awake();
	}
	
	protected override void Start() 
	{
        base.Start();

		// The controller is looked up again on each touch, so after SetObject swaps the object the
		// new manager is used. A hit's texture coordinate is scaled by tiling and shifted by
		// offset, which gives the point in the render texture that imageView is showing there.
		// With tiling (0.5, 1) and offset (0.25, 0), a hit at uv (0, 0) maps to (0.25, 0).
		TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
        
        MetaGesture mg = imageView.gameObject.AddComponent<MetaGesture>();
        mg.TouchPointBegan += delegate(object sender, MetaGestureEventArgs args) {
			ContainerObjectManager controller = gameObject.GetComponentInChildren<ContainerObjectManager>();
			if(controller != null)
            	controller.OnTouchBegan(Vector2.Scale(args.TouchPoint.Hit.textureCoord, imageView.tiling) + imageView.offset);
        };
        mg.TouchPointMoved += delegate (object sender, MetaGestureEventArgs args) {
			ContainerObjectManager controller = gameObject.GetComponentInChildren<ContainerObjectManager>();
			if(controller != null)
			{
				// Moves do not use the gesture's hit. Instead a new ray goes from the touch
				// layer's camera through the current screen position against imageView's own
				// collider, and the move is forwarded only when it hits.
				Ray inputRay = args.TouchPoint.Layer.Camera.ScreenPointToRay(args.TouchPoint.Position);
				RaycastHit hit;
				if(imageView.GetComponent<Collider>().Raycast(inputRay, out hit, float.MaxValue))
	            	controller.OnTouchMoved(Vector2.Scale(hit.textureCoord, imageView.tiling) + imageView.offset);
			}
        };
        mg.TouchPointEnded += delegate (object sender, MetaGestureEventArgs args) {
			ContainerObjectManager controller = gameObject.GetComponentInChildren<ContainerObjectManager>();
			if(controller != null)
	            controller.OnTouchEnded(Vector2.Scale(args.TouchPoint.Hit.textureCoord, imageView.tiling) + imageView.offset);
        };
	}
	
	 void Update()
	 {
	 	// The texture and window layout are rebuilt whenever the camera has no target texture.
	 	if(camera3D.targetTexture == null)
		{
			UpdateCameraRender(false);
			UpdateWindow();
		}
	 }
	 
	public void SetObject(GameObject newObject)
	{
		// The previous object is destroyed at once, and newObject is then dereferenced, so it must
		// not be null.
		if(theObject != null)
			DestroyImmediate(theObject);
		
		theObject = newObject;
		theObject.transform.parent = container3D.transform;
		theObject.transform.localPosition = Vector3.zero;
		ChangeLayersRecursively(theObject.transform);

        // Clearing both caches makes actionsList and eventsList rebuild from the new object's
        // manager on next access.
        _actionsList = null;
        _eventsList = null;
	}
    
	private void UpdateWindow()
	{
		// A texture must exist first because the aspect calculation below reads its width and
		// height.
		if(camera3D.targetTexture == null)
			UpdateCameraRender(false);
			
		camera3D.fieldOfView = 2 * Mathf.Atan2(windowSize.y / 2.0f, cameraDistance) * Mathf.Rad2Deg;
		// Half the window height as orthographic size makes the view's vertical extent equal the
		// window height in world units.
		_ortographicSize = windowSize.y / 2.0f;
		camera3D.orthographicSize = _ortographicSize;

        imageView.currentSize = windowSize;
        Vector2 scale = Vector2.one;
        Vector2 offset = Vector2.zero;
        {
            // ar1 is the window's aspect and ar2 the texture's, and the texture is cropped along
            // the axis where it is relatively larger. A 256x512 window on a 512x512 texture gives
            // ar1 0.5 <= 1, so scale.x is 0.5 and offset.x is 0.25. A 512x256 window takes the
            // else branch with scale.y 0.5 and offset.y 0.25, so only the middle half is sampled.
            float ar1 = imageView.currentSize.x / imageView.currentSize.y;
            float ar2 = (float)camera3D.targetTexture.width / (float)camera3D.targetTexture.height;
            if (ar1 <= ar2)
            {
                scale.x = ar1 / ar2;
                offset.x = (1 - scale.x) / 2;
            }
            else
            {
                ar1 = imageView.currentSize.y / imageView.currentSize.x;
                ar2 = (float)camera3D.targetTexture.height / (float)camera3D.targetTexture.width;
                scale.y = ar1 / ar2;
                offset.y = (1 - scale.y) / 2;
            }

            imageView.tiling = scale;
            imageView.offset = offset;
        }
	}

	private void UpdateCameraRender(bool checkDelete)
	{
		// With checkDelete the current target texture is destroyed before the new one replaces it.
		if(checkDelete && camera3D.targetTexture != null)
			DestroyImmediate(camera3D.targetTexture);
		
        // The texture starts at 512x512 with a 24-bit depth buffer, but width and height are
        // reassigned from the enums before Create(). For example, renderWidth _256 (ordinal 4)
        // gives 2^8 = 256.
        RenderTexture memoryRenderTexture = new RenderTexture(512, 512, 24);
        memoryRenderTexture.width = (int)Mathf.Pow(2, (float)renderWidth + 4);
        memoryRenderTexture.height = (int)Mathf.Pow(2, (float)renderHeight + 4);
		memoryRenderTexture.antiAliasing = (int)Mathf.Pow(2, (float)renderAA);
		memoryRenderTexture.filterMode = FilterMode.Bilinear;
		memoryRenderTexture.wrapMode = TextureWrapMode.Clamp;
		memoryRenderTexture.name = "MemoryRenderTexture";
		// The camera and imageView are given the same texture, so whatever camera3D draws is what
		// imageView displays.
		camera3D.targetTexture = memoryRenderTexture;
		imageView.texture = memoryRenderTexture;
		
		memoryRenderTexture.Create();
		imageView.Reset();

        camera3D.enabled = false;
        camera3D.enabled = true;
    }
	
	void OnDrawGizmos()
	{
		// The gizmos show the window bounds as a yellow box around the component, container3D as a
		// white sphere, and axis markers spaced 50 units apart covering half the window size.
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(gameObject.transform.position, windowSize);
		Gizmos.color = Color.white;
		Gizmos.DrawSphere(container3D.transform.position, 10);
		
		DrawGizmoAxis(Vector3.forward, Color.blue, Mathf.FloorToInt(windowSize.x / 2 / 50f));
		DrawGizmoAxis(Vector3.right, Color.red, Mathf.FloorToInt(windowSize.x / 2 / 50f));
		DrawGizmoAxis(Vector3.up, Color.green, Mathf.FloorToInt(windowSize.y / 2 / 50f));
		
		DrawGizmoAxis(Vector3.back, Color.white, Mathf.FloorToInt(windowSize.x / 2 / 50f));
		DrawGizmoAxis(Vector3.left, Color.white, Mathf.FloorToInt(windowSize.x / 2 / 50f));
		DrawGizmoAxis(Vector3.down, Color.white, Mathf.FloorToInt(windowSize.y / 2 / 50f));
	}

	void DrawGizmoAxis(Vector3 dir, Color color, int num)
	{
		// The loop draws num spheres 50 units apart along dir, each fading by 1/num. A window
		// width of 512 gives floor(512 / 2 / 50) = 5 spheres at alpha 1, 0.8, 0.6, 0.4 and 0.2,
		// while num 0 draws nothing.
		for(int i = 0;i < num;i++)
		{
			color.a = 1f - (1f/num * i);
			Gizmos.color = color;
			Gizmos.DrawSphere(container3D.transform.position + dir * 50f * (i+1), 10);
		}
	}

	public override void Reset()
	{
		base.Reset();
		ChangeLayer(LayerManager.FromFakeToReal(0));
		
		if(theObject != null)
		{
			// Lights, including inactive ones, get the camera's culling mask so they light the
			// same layers that camera3D renders.
			Light[] lights = theObject.GetComponentsInChildren<Light>(true);
			foreach(Light light in lights)
				light.cullingMask = camera3D.cullingMask;
		}
		
		UpdateCameraRender(true);
		UpdateWindow();
	}
	
	public override string name
	{
		get { return "Container"; }
	}
	
	public override void OnInstantiate()
	{
		base.OnInstantiate();
		
		ChangeLayer(LayerManager.FromFakeToReal(0));

        // No old texture is destroyed here, and UpdateWindow is not called, so the tiling and
        // offset are left until Update or Reset sets them.
        UpdateCameraRender(false);
        imageView.Reset();
    }
	
	public override Texture GetMainTexture()
	{
		return imageView.texture;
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
		// The window size is multiplied component by component by the base scale, so scale (2, 1)
		// turns 512x512 into 1024x512.
		return Vector2.Scale(windowSize, scale);
	}
	
	public override void OnRevert()
	{
		imageView.Reset();
	}
	
	public override void OnCluster()
	{
		
	}

	public override GameObject[] GetChildren()
	{
		// The array holds either the one contained object or nothing.
		return theObject != null ? new GameObject[] { theObject } : new GameObject[0];
	}
	
	protected override void HideColliders_Child()
	{
		imageView.GetComponent<Collider>().enabled = visibleInHierarchy;
	}
	
	protected override void HideMeshes()
	{
		imageView.GetComponent<Collider>().enabled = visibleInHierarchy;
		imageView.GetComponent<Renderer>().enabled = visibleInHierarchy;
		
		// The camera stays enabled whatever the visibility, while container3D is activated or
		// deactivated with the hierarchy.
		camera3D.enabled = true;
		container3D.SetActive(visibleInHierarchy);
	}
	
	public override Dictionary<string, Action> actionsList
    {
        get
        {
            // The list is built once and cached until SetObject clears it. It copies the base
            // actions and then adds the actions of the first ContainerObjectManager found,
            // inactive ones included. Names and actions are paired by index, and Dictionary.Add
            // throws if a name duplicates one already present, base entries included.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>(base.actionsList);

                ContainerObjectManager[] objectManagers = gameObject.GetComponentsInChildren<ContainerObjectManager>(true);

                if(objectManagers != null && objectManagers.Length > 0)
                {
                    ContainerObjectManager controller = objectManagers[0];

                    string[] actionNames;
                    ContainerObjectManager.SimpleAction[] actionList;
                    controller.GetActions(out actionNames, out actionList);
                    if (actionNames != null && actionList != null)
                    {
                        for (int i = 0; i < actionNames.Length; i++)
                        {
                            _actionsList.Add(actionNames[i], new Action(actionList[i].Invoke));
                        }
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
            if (_eventsList == null)
            {
                // Event names from the manager are added with null handlers, so callers get the
                // names but no delegates. A duplicate name throws here as it does for actions.
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);

                ContainerObjectManager[] objectManagers = gameObject.GetComponentsInChildren<ContainerObjectManager>(true);

                if (objectManagers != null && objectManagers.Length > 0)
                {
                    ContainerObjectManager controller = objectManagers[0];

                    string[] tempList;
                    controller.GetEvents(out tempList);
                    if (tempList != null)
                    {
                        for (int i = 0; i < tempList.Length; i++)
                        {
                            _eventsList.Add(tempList[i], null);
                        }
                    }
                }
            }

            return _eventsList;
        }
    }
}
