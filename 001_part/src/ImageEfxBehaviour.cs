using UnityEngine;

/// <summary>
/// The tint and fade properties write to customMaterial, which must exist before they are used.
/// </summary>
public class ImageEfxBehaviour : MaskedBehaviour
{
    /// <summary>
    /// true: top resource is spilited into 12 sprite of 512x512,
    ///       spilited sprites is used in 360image module
    /// false: use Hotspot texture only
    /// </summary>
    public bool isThreeSixty;

    /// <summary>
    /// color multiplied to HotSpot Texture.
    /// </summary>
    public Color tint
    {
        get { return this.customMaterial.GetColor("_Color"); }
        set { this.customMaterial.SetColor("_Color", value); }
    }

    /// <summary>
    /// alpha multiplier. work only when shader was changed to iMAX/Unlit/SpriteFade.
    /// </summary>
    public float fade
    {
        // Only has an effect with a shader that exposes _FadeLevel.
        get { return this.customMaterial.GetFloat("_FadeLevel"); }
        set { this.customMaterial.SetFloat("_FadeLevel", value); }
    }

    /// <summary>
    /// call after change this.shader.
    /// </summary>
    public void UpdateShader()
    {
        var textMesh = this.GetComponent<TextMesh>();
        if (textMesh)
        {
            // A TextMesh must render with its font's material so that the glyph texture is used.
            this.GetComponent<Renderer>().sharedMaterial = textMesh.font.material;
        }

        if (isThreeSixty)
        {
            if (textMesh)
            {
                // The 360 mode uses the built-in text shader for text and the same sprite shader
                // as the non-360 mode.
                this.shader = Shader.Find("GUI/Text Shader");
            }
            else
            {
                this.shader = Shader.Find("iMAX/Unlit/SpriteEfx");
            }
        }
        else
        {
            if (textMesh)
            {
                this.shader = Shader.Find("iMAX/Unlit/FontEfx");
            }
            else
            {
                this.shader = Shader.Find("iMAX/Unlit/SpriteEfx");
            }
        }

        if (this.shader == null)
        {
            // This message names SpriteEfx even when a different shader was requested.
            UnifyDebugger.LogError("Shader iMAX/Unlit/SpriteEfx not Found!!!");
        }
    }

    protected void Awake()
    {
        this.UpdateShader();
    }
}
