/*
 * Holds a single Inspector-assigned selection texture for a setup window.
 */
using UnityEngine;

public class SetupWindowAssets : MonoBehaviour {
  public Texture selection;
}
