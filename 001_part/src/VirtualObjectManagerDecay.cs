using UnityEngine;

public enum VirtualObjectManagerDecay
{
	NONE,
	LINER,
	QUADRATIC
}
