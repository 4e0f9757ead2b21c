/*
 * Which part of an image is transparent: none, background, or content.
 */
using UnityEngine;

public enum ImageTransparencyPattern{
	NONE,
	BACKGROUND,
	CONTENT
}
