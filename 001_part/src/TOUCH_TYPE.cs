using UnityEngine;

public enum TOUCH_TYPE{
	/// <summary>
	/// NONE is explicitly 0, which is the default when no touch is in progress.
	/// </summary>
	NONE = 0,
	BEGAN,
	MOVE,
	END
	}
