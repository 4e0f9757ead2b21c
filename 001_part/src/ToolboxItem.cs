/*
 * Data-only component for a toolbox entry: a label, two icon textures and two flags.
 */
using UnityEngine;

public class ToolboxItem : MonoBehaviour {
  public string label;
  public Texture icon;
  public Texture whiteIcon;
  public bool isLabs;
  public bool isDeprecated;
}
