using UnityEngine;

/// <summary>
/// Runs in edit mode too, so clipping shows in the Scene view while editing.
/// </summary>
[ExecuteInEditMode]
public class MaskedBehaviour : MonoBehaviour {

  /// <summary>
  /// Custom shader
  /// </summary>
  public Shader shader;

  /// <summary>
  /// Set to false to force disable
  /// </summary>
  [SerializeField]
  bool maskEnabled;

  /// <summary>
  /// True only when this component built the material itself. OnDestroy destroys the material only
  /// then, so a material taken from Image3D is left alone.
  /// </summary>
  bool usingNewMaterial = false;
  // Tells whether the change has occurred
  private bool dirty;
  private Vector4 mClipBound = Vector4.zero;
  private Vector4 mClipRange = Vector4.zero;
  private Vector2 mClipSoft = Vector4.zero;
  // Material used by the renderer
  private Material mInst;
  // Parent mask (e.g. ScrollView)
  public MaskWindow maskWindow;
  /// <summary>
  /// Parent mask, assigned when the object is added to the window
  /// </summary>
  private MaskWindow m_MaskWindow;

  // IN CHILD MASK only
  // Bounds mask (i.e. limitister)
  public MaskWindow maxBound;

  /// <summary>
  /// Bounds clipping of this object
  /// </summary>
  public Vector4 clipBound
  {
    get { return mClipBound; }
    set
    {
      // Setting any clip value only marks the object dirty. The shader gets the new value on the
      // next OnWillRenderObject.
      mClipBound = value;
      dirty = true;
    }
  }

  /// <summary>
  /// Rectangular clipping of this object
  /// </summary>
  public Vector4 clipRange {
    get { return mClipRange; }
    set {
      mClipRange = value;
      dirty = true;
    }
  }

  /// <summary>
  /// Softens rectangular edges
  /// </summary>
  public Vector2 clipSoftness {
    get { return mClipSoft; }
    set {
      mClipSoft = value;
      dirty = true;
    }
  }

  /// <summary>
  /// Instantiates Image3D's material variable and main texture
  /// </summary>
  /// <value>The sprite set by the user</value>
  public Material customMaterial {
    // Builds the material on first read. Image3D's material is reused when present. Otherwise the
    // renderer's shared material is copied, or a new material is built from shader when there is
    // none.
    protected get {
      if (mInst == null) { // if material is not in use

        Image3D img3d = GetComponent<Image3D>();

        // Use Image3D's material in instance
        if (img3d) {
          mInst = img3d.material;
        } else {
          // Create custom material from renderer's shared material
          if (GetComponent<Renderer>().sharedMaterial == null) {
            mInst = new Material(shader);
          } else {
            mInst = new Material(GetComponent<Renderer>().sharedMaterial);
          }
          usingNewMaterial = true;
        }

        // Update shader
        if (shader) {
          mInst.shader = shader;
        }

        GetComponent<Renderer>().sharedMaterial = mInst;
      }
      // Outside play mode the renderer is pointed at mInst on every read, not only when the
      // material is first built.
      if (!Application.isPlaying) {
        GetComponent<Renderer>().sharedMaterial = mInst;
      }

      return mInst;
    }

    set {
      mInst = value;
      GetComponent<Renderer>().sharedMaterial = mInst;
      dirty = true;
    }
  }

  void Start() {
    // Use hierarchy if parenting mask is not defined
    Transform t = this.transform;

    // An assigned maskWindow wins. Otherwise the search starts at this object itself and walks up
    // to the nearest MaskWindow.
    if (maskWindow) {
      m_MaskWindow = maskWindow;
    } else {
      // Search hierarchy for MaskWindow component
      while (t != null) {
        MaskWindow mw = t.GetComponent<MaskWindow>();

        // If it does, use as parent
        if (mw != null) {
          m_MaskWindow = mw;
          break;
        }

        // Else, go to parent
        t = t.parent;
      }
    }

    // If exists, add to masked dependency
    if (m_MaskWindow) {
      m_MaskWindow.AddMasked(this);
    }

    // Forces the first render to push the clip values.
    dirty = true;
  }

  public void EnableMask() {
    dirty = true;
    maskEnabled = true;
    OnWillRenderObject();
  }

  public void DisableMask() {
    dirty = true;
    maskEnabled = false;
    OnWillRenderObject();
  }

  /// <summary>
  /// Values reach the shader only while dirty. dirty is cleared even when there is no shader or no
  /// parent window, so those cases push nothing until the next change.
  /// </summary>
  void OnWillRenderObject() {
    if (dirty) {
      dirty = false;

      if (shader) {

        // If there is a parent mask (usually a ScrollView)
        if (m_MaskWindow != null) {

          // if bound mask is enabled
          if (maskEnabled) {
            Material mat = customMaterial;
            mat.SetInt("_isEnabled", 1);
            // 1. Convert to local coordinates
            Vector4 newRange = (Vector2)mClipRange;
            // The centre is treated as a world point, made local, then scaled by lossyScale.
            // Example: centre (10,0), object at (4,0) with scale 2 and no rotation gives local 3,
            // then 6. z and w are copied unchanged.
            newRange = transform.InverseTransformPoint(newRange);

            // 2. Convert to world coordinates
            newRange = Vector3.Scale(newRange, transform.lossyScale);

            // Copy overload information from previous implementation style
            newRange.z = mClipRange.z;
            newRange.w = mClipRange.w;

            // 3. Put values to shader
            mat.SetVector("_ClipRange", newRange);
            mat.SetVector("_scale", this.transform.lossyScale);

            // bounds are processed the same way, slight differences though
            Vector4 newBound = Vector4.one * -1;

            // 1. Convert to local coordinates
            if (mClipBound != Vector4.zero) {
              // A zero bound means no max bound. _ClipBound is not set then, so the material keeps
              // whatever value it held.
              newBound = (Vector2)mClipBound;
              newBound = transform.InverseTransformPoint(newBound);
              newBound = Vector3.Scale(newBound, transform.lossyScale);

              newBound.z = mClipBound.z;
              newBound.w = mClipBound.w;

              mat.SetVector("_ClipBound", newBound);
            }

            // The current clipping method generates graphics edges
            // clipSoft Provides softness parameter to be adjusted
            // left-down, right-up

            Vector2 soft = new Vector2(1000.0f, 1000.0f);
            // 1000 stays when softness is zero or less. Otherwise sharpness is half extent divided
            // by softness: half width 200 with softness 20 gives 10.
            if (mClipSoft.x > 0)
              soft.x = newRange.z / mClipSoft.x;

            if (mClipSoft.y > 0)
              soft.y = newRange.w / mClipSoft.y;

            mat.SetVector("_ClipSharpness", soft);
          }
          // if bound mask is not enabled, then hide (in the future, it might show)
          else {
            Material mat = customMaterial;
            mat.SetInt("_isEnabled", 0);
          }
        }
      }
    }
  }
  /// <summary>
  /// Unregisters from both the parent window and the max bound so neither keeps updating this
  /// object.
  /// </summary>
  void OnDestroy() {
    if (usingNewMaterial) {
      if (mInst != null) {
        DestroyImmediate(mInst);
      }
    }
    mInst = null;

    // Remove this from list of masked objects
    if (m_MaskWindow) {
      m_MaskWindow.RemoveMasked(this);
      m_MaskWindow = maskWindow = null;
    }

    if (maxBound) {
      maxBound.RemoveMasked(this);
      maxBound = null;
    }
  }

  /// <summary>
  /// A moved transform needs its clip centre converted again, so it is marked dirty here.
  /// </summary>
  void Update() {
    if (transform.hasChanged) {
      dirty = true;
      transform.hasChanged = false;
    }
  }

  /// <summary>
  /// Starts at the parent, unlike Start, and refreshes only the nearest MaskWindow found.
  /// </summary>
  public void ForceRefresh() {

    Transform parentTransform = transform.parent;

    while (parentTransform != null) {
      if (parentTransform.GetComponent<MaskWindow>() != null) {
        parentTransform.GetComponent<MaskWindow>().ForceRefresh();
        break;
      }
      parentTransform = parentTransform.transform.parent;
    }
  }
}
