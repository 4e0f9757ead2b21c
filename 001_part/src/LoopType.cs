/*
 * Repeat modes: none, restart at the end, or back and forth.
 */
using UnityEngine;

public enum LoopType
{
	None,
	Loop,
	PingPong
}
