/*
 * Captures a renderer's shared materials on Awake. On Start or Refresh it restores them, then
 * switches every material instance to an unlit shader chosen by the linked view's lighting type.
 */
using UnityEngine;

public class ThreeDViewMaterialVault : MonoBehaviour {
  public ThreeDViewComponent view3D;
  public Material[] sharedMaterials;

  Shader shaderUnlitTexture { get { return Shader.Find("zalveDor/Unlit/TextureTint"); } }
  Shader shaderUnlitTransparent { get { return Shader.Find("zalveDor/Unlit/TransparentTint"); } }

  void Awake() {
    sharedMaterials = GetComponent<Renderer>().sharedMaterials;
  }

  void Start() {
    if (view3D == null) {
      return;
    }

    // Restoring first means a repeated Refresh begins from the captured materials, not from an
    // earlier shader swap.
    GetComponent<Renderer>().sharedMaterials = sharedMaterials;

    Shader lightingShader;
    switch (view3D.lightingType) {
    case ThreeDViewComponent.LightingType.UNLIT_TEXTURE:
      lightingShader = shaderUnlitTexture;
      break;

    case ThreeDViewComponent.LightingType.UNLIT_TRANSPARENT:
      lightingShader = shaderUnlitTransparent;
      break;

    default:
      lightingShader = null;
      break;
    }

    if (lightingShader != null) {
      // Renderer.materials yields per-renderer copies, so the shader swap touches those instances.
      foreach (var material in GetComponent<Renderer>().materials) {
        material.shader = lightingShader;

        if (view3D.lightingType == ThreeDViewComponent.LightingType.UNLIT_TEXTURE) {
          // Only alpha changes: a tint of (1, 0, 0, 0.4) becomes (1, 0, 0, 1).
          material.color = new Color(material.color.r, material.color.g, material.color.b, 1.0f);
        }
      }
    }
  }

  void Reset() {
    Awake();
  }

  public void Refresh() {
    Start();
  }
}
