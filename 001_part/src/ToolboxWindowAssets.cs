/*
 * Inspector settings: button size (default 50) and a favourite icon with a dark variant.
 */
using UnityEngine;

public class ToolboxWindowAssets : MonoBehaviour {
	public int buttonSize = 50;

	public Texture favIcon;
	public Texture favIcon_dark;
}
