/*
 * QR code image sizes with values 1, 2 and 4, so sizes can be OR-combined.
 */
using UnityEngine;

[System.Serializable]
public enum QRCodeImageSizes
{
	SIZE_256    =1,
	SIZE_512    =2,
	SIZE_1024   =4
}
