/*
 * Whether a QR code string refers to a page or a URL.
 */
using UnityEngine;

[System.Serializable]
public enum QRCodeStringTarget
{
	PAGE,
	URL
}
