/*
 * Shows a texture that the user erases with a drawing tool and detects when enough of it is gone.
 * Start makes sure an input event system exists, sets up the tool as an eraser with the stored
 * brush size, and counts the opaque pixels of the initial texture. CountPixels later reads back
 * the displayed texture, counts what is still opaque, and hides the image once enough has been
 * removed. The totals from Start must exist before CountPixels is called, and the other members
 * handle sizing, collider and visibility as in the base component.
 */
#region Usings

using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

#endregion

public class UIScratchOffComponent : BaseComponent
{
    // Inner workings
    public RectTransform canvasRect;
    public BoxCollider col;
    public Sprite defaultSprite;
    public ScratchOffTool scratchOffTool;
    public RawImage image;
    public Shader transparentShader;
    /// <summary>
    /// Texture to be scratched. When unset, initialTexture falls back to the default sprite's
    /// texture.
    /// </summary>
    [SerializeField] [HideInInspector] private Texture2D _initialTexture;
    /// <summary>
    /// Count of pixels in initialTexture with alpha above alphaThreshold, taken in Start. It is the
    /// basis for the completion ratio.
    /// </summary>
    private int totalPixels;
    /// <summary>
    /// Count of all pixels in initialTexture, taken in Start.
    /// </summary>
    private int totalArea;

    #region Vars
	#region UI

    [HideInInspector] [SerializeField] private Vector2 _size = new Vector2(150, 150);

    #endregion UI
    /// <summary>
    /// Stroke width given to the eraser in Start. The setter only stores the value.
    /// </summary>
    [HideInInspector] [SerializeField] private int _brushSize = 20;
    /// <summary>
    /// Fraction of the originally opaque area that must be erased before completion, for example
    /// 0.8 for 80 percent.
    /// </summary>
    [SerializeField] [HideInInspector] private float _completionPercentage = 0.8f;
    /// <summary>
    /// A pixel counts as opaque only if its alpha is strictly above this value.
    /// </summary>
    public readonly float alphaThreshold = 0.01f;

    #endregion

    #region Properties

    #region TriggerProperties
    private const string widthPropertyName = "Width";
    private const string widthPropertyDesc = "Sets the width of the image";
    private const string heightPropertyName = "Height";
    private const string heightPropertyDesc = "Sets the height of the image";
    private const string initialTexturePropertyName = "Initial Texture";
    private const string initialTexturePropertyDesc = "Sets the image to be scratched off";
    private const string brushSizePropertyName = "Stroke Width";
    private const string brushSizePropertyDesc = "Sets the width of the stroke";
    private const string completionPercentagePropertyName = "Completion Percentage";
    private const string completionPercentagePropertyDesc = "The percentage of the scratch off to be scratched before it is considered completed";
	#region UI
    /// <summary>
    /// Both setters write into _size and then push the whole vector to the rect and collider.
    /// </summary>
    [SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
    public float width
    {
        get
        {
            return canvasRect.sizeDelta.x;
        }

        set
        {
            _size.x = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }

    [SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
    public float height
    {
        get
        {
            return canvasRect.sizeDelta.y;
        }

        set
        {
            _size.y = value;
            canvasRect.sizeDelta = _size;
            UpdateCollider();
        }
    }
	#endregion

    /// <summary>
    /// The getter caches the fallback texture in _initialTexture. The setter hands the texture both
    /// to the drawing tool and to the displayed image.
    /// </summary>
    [SuperTriggerProperty(initialTexturePropertyName, initialTexturePropertyDesc)]
    public Texture2D initialTexture
    {
        get
        {
            if (_initialTexture == null)
            {
                _initialTexture = defaultSprite.texture;
            }
            return _initialTexture;
        }
        set
        {
            _initialTexture = value;
            scratchOffTool.drawingGL.initialTexture = _initialTexture;
            image.texture = _initialTexture;
        }
    }

    [SuperTriggerProperty(completionPercentagePropertyName, completionPercentagePropertyDesc)]
    public float completionPercentage
    {
        get
        {
            return _completionPercentage;
        }

        set
        {
            _completionPercentage = value;
        }
    }

    [SuperTriggerProperty(brushSizePropertyName, brushSizePropertyDesc)]
    public int brushSize
    {
        get
        {
            return _brushSize;
        }
        set
        {
            _brushSize = value;
        }
    }

    #endregion
    #endregion

    #region Count Methods
    /// <summary>
    /// Worked example: if 6000 of 10000 pixels start opaque, totalRatio is 0.6. With
    /// completionPercentage 0.8, completion happens once the remaining ratio is at most 0.6 × 0.2 =
    /// 0.12.
    /// </summary>
    public void CountPixels()
    {
        int remainingPixels = 0;

        // The displayed texture must be a RenderTexture here, or the cast throws. ReadPixels
        // copies from whatever RenderTexture is active.
        RenderTexture.active = (RenderTexture)image.texture;
        Texture2D newTexture = new Texture2D(image.texture.width, image.texture.height, TextureFormat.ARGB32, false);
        newTexture.ReadPixels(new Rect(0, 0, image.texture.width, image.texture.height), 0, 0);

        Color[] textureColors = newTexture.GetPixels();
        // The color array is kept, so the temporary texture can be destroyed before counting.
        Destroy(newTexture);

        foreach (Color pixel in textureColors)
        {
            if (pixel.a > alphaThreshold)
            {
                remainingPixels++;
            }
        }

        // Opaque shares are compared as fractions of each texture's area, since the two textures
        // can differ in size.
        float remainingRatio = textureColors.Length > 0 ? (float)remainingPixels / textureColors.Length : 0f;
        float totalRatio = totalArea > 0 ? (float)totalPixels / totalArea : 0f;
        // Completion only hides the image; nothing resets it here.
        if (remainingRatio <= totalRatio * (1f - completionPercentage))
        {
            Complete();
        }
    }

    private void Complete()
    {
        image.enabled = false;
    }
    #endregion

    /// <summary>
    /// Order matters: the drawing tool is initialized before it is configured, and the opaque
    /// totals are taken from the initial texture, not from the drawn result.
    /// </summary>
    private void Start()
    {
        base.Start();

        // to allow GL Interface
        if (FindObjectOfType<EventSystem>() == null)
        {
            // The new event system gets both standalone and touch input modules.
            GameObject es = new GameObject("EventSystem", new Type[] { typeof(EventSystem) });
            es.AddComponent<StandaloneInputModule>();
            es.AddComponent<TouchInputModule>();
        }

        scratchOffTool.drawingGL.Initialize();
        // Configures the tool as a white eraser using the brush size stored at this moment.
        scratchOffTool.SetTool(GL_TOOLS.ERASER, Color.white, _brushSize,1);

        // GetPixels requires initialTexture to be readable.
        Texture2D myTexture2D = initialTexture; Color[] pixels = myTexture2D.GetPixels();
        // Both totals are taken once. If the initial texture is replaced later, they are not
        // recomputed.
        totalArea = pixels.Length;
        for (int i = 0; i < pixels.Length; i++)
        {
            if (pixels[i].a > alphaThreshold)
            {
                totalPixels++;
            }
        }
    }

    #region UI

    /// <summary>
    /// The display name is looked up through TextManager.GetText.
    /// </summary>
    public override string name
    {
        get
        {
			return TextManager.GetText ("UI Scratch Off");
        }
    }

    /// <summary>
    /// The collider follows _size scaled by colliderScale, component by component.
    /// </summary>
    public override void UpdateCollider()
    {
        col.size = Vector2.Scale(colliderScale, _size);
    }

    public override BoxCollider GetMainCollider()
    {
        return col;
    }

    public override Vector2 GetMainSize()
    {
        return _size;
    }

    public override void OnRevert() { }

    public override void OnCluster()
    {

    }

    /// <summary>
    /// Keeps collider hits and UI raycasts in step with the hierarchy's touchable state.
    /// </summary>
    protected override void HideColliders_Child()
    {
        col.enabled = touchableInHierarchy;
        image.raycastTarget = touchableInHierarchy;
    }

    /// <summary>
    /// In edit mode, alpha is forced to full so the image stays visible while editing.
    /// </summary>
    protected override void HideMeshes()
    {
        image.enabled = visibleInHierarchy;

        if (Application.isEditor && !Application.isPlaying)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
        }
    }

    /// <summary>
    /// After the base reset, the image keeps its RGB but gets full alpha.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
    }

    #endregion UI
}
