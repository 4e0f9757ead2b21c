/*
 * Holds Inspector-assigned textures and a header height for a properties window.
 */
using UnityEngine;

public class PropertiesWindowAssets : MonoBehaviour {
  public Texture favIcon;
  public Texture favIcon_dark;
  public Texture titleBackground;
  public Texture titleBackgroundWhite;

  public int headerTitleHeight = 40;
}
