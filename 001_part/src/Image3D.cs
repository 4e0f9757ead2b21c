/*
 * Shows a texture on this object's renderer through a private copy of its material. It keeps the
 * object's scale in step with a pixel size. It switches between an opaque shader, a transparent
 * shader and an added ImageEfxBehaviour component. Awake calls Refresh, which builds the material
 * copy once and reapplies the stored texture, tiling, offset and effect type; the material getter
 * rebuilds the copy on demand. Property setters write both the serialized field and the material,
 * so values are kept and shown at once.
 */
using UnityEngine;

public class Image3D : MonoBehaviour
{
    [SerializeField]
    private Texture _texture;
    [SerializeField]
    private Vector2 _originalSize;
    [SerializeField]
    private float _aspect;
    [SerializeField]
    private Vector2 _tiling = Vector2.one;
    [SerializeField]
    private Vector2 _offset;
    [SerializeField]
    private bool _hasAlpha;
    [SerializeField]
    private bool _hasEffects;

    [SerializeField]
    private EfxType _effectType;

    public Shader transparentShader;
       
    [HideInInspector]
    [SerializeField]
    private ImageEfxBehaviour efxBehaviour;

    private Material _material;

	public enum EfxType
	{
		NO, ALPHA, FADE, MASK
	};

    public Texture texture
    {
        get { return _texture; }
        set
        {
            material.mainTexture = value;
            _texture = value;
        }
    }

    public Vector2 originalSize
    {
        get { return _originalSize; }
        set
        {
            // The pixel size becomes the object's scale with z pinned to 1; e.g. (400, 200) gives
            // scale (400, 200, 1) and aspect 2. A height of 0 makes the aspect infinite or NaN.
            transform.localScale = new Vector3(value.x, value.y, 1);
            _originalSize = value;
            _aspect = value.x / value.y;
        }
    }

    public float aspect
    {
        get { return _aspect; }
    }

    public Vector2 currentSize
    {
        // Reads the live scale, so it differs from originalSize once currentSize or other code
        // rescales the object.
        get { return transform.localScale; }
        set
        {
            transform.localScale = new Vector3(value.x, value.y, 1);
        }
    }

    public Vector2 tiling
    {
        get { return _tiling; }
        set
        {
            material.mainTextureScale = value;
            _tiling = value;
        }
    }

    public Vector2 offset
    {
        get { return _offset; }
        set
        {
            material.mainTextureOffset = value;
            _offset = value;
        }
    }

    public bool hasAlpha
    {
        get { return _hasAlpha; }
        set
        {
            _hasAlpha = value;
            // Only true switches shaders; setting false keeps the current shader, and a later
            // RevertEffects then picks NO.
            if (value)
            {
                SetEffects(EfxType.ALPHA);
            }
        }
    }

    public bool hasEffects
    {
        get { return _hasEffects; }
        set { _hasEffects = value; }
    }

    public EfxType effectType
    {
        get { return _effectType; }
        // Only records the value; SetEffects is what changes the shader or the component.
        set { _effectType = value; }
    }

    public void Init(Texture texture, UserData imageData)
    {
        // Returns before touching size or alpha when the texture is unchanged, so a second call
        // with the same texture but new data has no effect.
        if (texture == this.texture) return;
        this.texture = texture;
        originalSize = new Vector2(imageData.width, imageData.height);       
		hasAlpha = imageData.hasAlpha;
    }
	
    public void Init(Image3D image)
    {
        texture = image.texture;
        originalSize = image.originalSize;
        tiling = image.tiling;
        offset = image.offset;
        // Setting hasAlpha true already calls SetEffects(ALPHA); the effectType copied below
        // overwrites the recorded type without applying it.
        hasAlpha = image.hasAlpha;
        hasEffects = image.hasEffects;
        effectType = image.effectType;
    }

    public void GetDependencies(out Material material, out Texture texture)
    {        
        // Going through the getter creates the material copy if none exists yet.
        material = this.material;
        texture = this.texture;
    }

    public void SetVisible(bool isVisible)
    {
        GetComponent<Renderer>().enabled = isVisible;
    }

    public void Reset()
    {
        // OnDestroy destroys the copy, and Unity's null check then treats the destroyed field as
        // null, so Refresh builds a fresh copy.
        OnDestroy();
        Refresh();
    }

    public void SetTint(Color color)
    {
        // Unity's implicit bool is false for a missing or destroyed component, so these calls do
        // nothing until SetEffects adds one for FADE or MASK.
        if (!efxBehaviour) return;
        efxBehaviour.tint = color;
    }

    public void SetTintAlpha(float alpha)
    {
        if (!efxBehaviour) return;
        Color c = efxBehaviour.tint;
        c.a = alpha;
        efxBehaviour.tint = c;
    }

    public void SetFadeLevel(float alpha)
    {
        if (!efxBehaviour) return;
        efxBehaviour.fade = alpha;
    }

    public void SetMaskWindow(MaskWindow maskWindow)
    {
        if (!efxBehaviour) return;
        efxBehaviour.maskWindow = maskWindow;
    }

    private Shader shaderUnlitTexture
    {
        get { return Shader.Find("Unlit/Texture"); }
    }

    private Shader shaderUnlitTransparent
    {
        // An assigned transparentShader overrides the built-in lookup.
        get { return transparentShader == null ? Shader.Find("Unlit/Transparent") : transparentShader; }
    }

    public Material material
    {
        get
        {
            // Builds the copy on first use, then returns the renderer's shared material, which
            // Refresh points at that copy.
            if (_material == null)
            {
                Refresh();
            }
            return this.GetComponent<Renderer>().sharedMaterial;
        }
    }


    void Awake()
    {
        Refresh();
    }

    void Start()
    {
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);
    }

    void OnDestroy()
    {
        if (_material != null)
        {            
            // Destroys only the per-instance copy, never the material it was copied from.
            DestroyImmediate(_material);
        }
    }

    public void SetEffects(EfxType newType)
    {
        switch (newType)
        {
            case EfxType.NO:
                if (efxBehaviour != null)
                {
                    // DestroyImmediate removes the component at once, so later null checks on
                    // efxBehaviour see it gone.
                    DestroyImmediate(efxBehaviour);
                }
                material.shader = shaderUnlitTexture;
                break;

            case EfxType.ALPHA:
                if (efxBehaviour != null)
                {
                    DestroyImmediate(efxBehaviour);
                }
                material.shader = shaderUnlitTransparent;
                break;

            case EfxType.FADE:
            case EfxType.MASK:
                if (efxBehaviour == null)
                {
                    // FADE and MASK reuse an existing component and leave the material's shader
                    // unchanged in this method.
                    efxBehaviour = gameObject.AddComponent<ImageEfxBehaviour>();
                }
                efxBehaviour.ForceRefresh();

                hasEffects = true;
                break;
        }

        // Recorded in every case so Refresh can reapply it when the material is rebuilt.
        effectType = newType;

    }

    public void RevertEffects()
    {
        if (hasAlpha)
        {
            SetEffects(EfxType.ALPHA);
        }
        else
        {
            SetEffects(EfxType.NO);
        }
    }

    private void Refresh()
    {
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);
        // Z is pinned to 1 even when the material already exists; the rest runs once per material.
        if (_material != null) return;

        if (this.GetComponent<Renderer>().sharedMaterial != null)
        {
            // Copying the renderer's material means later property changes affect only this
            // object.
            _material = new Material(this.GetComponent<Renderer>().sharedMaterial);
        }
        else
        {
            _material = new Material(shaderUnlitTexture);
        }
        _material.name = "ImageMaterial";

        if (texture != null)
        {
            _material.mainTexture = texture;
            _material.mainTextureScale = tiling;
            _material.mainTextureOffset = offset;
        }
        // _material must be set before SetEffects, because SetEffects reads the material getter,
        // which would call Refresh again if _material were still null.
        this.GetComponent<Renderer>().sharedMaterial = _material;

        SetEffects(effectType);
    }
}
