using UnityEngine;

public enum SwitchMode
{
	Mode1,
	Mode2,
	Mode3
}
