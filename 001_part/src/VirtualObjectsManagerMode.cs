using UnityEngine;

public enum VirtualObjectsManagerMode{
	RELATIVE,
	ABSOLUTE
}
