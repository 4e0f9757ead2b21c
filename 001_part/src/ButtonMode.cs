/*
 * Lists whether a button shows an image, text, or both.
 */
using UnityEngine;

[System.Serializable]
public enum ButtonMode
{
	Image,
	Text,
	ImageText
}
