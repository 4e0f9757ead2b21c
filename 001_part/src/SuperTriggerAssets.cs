/*
 * Holds four textures set in the Inspector; it has no behaviour.
 */
using UnityEngine;

public class SuperTriggerAssets : MonoBehaviour {
	public Texture titleBackground;
	public Texture arrowIcon;
	public Texture leafIcon;
	public Texture starIcon;
}
