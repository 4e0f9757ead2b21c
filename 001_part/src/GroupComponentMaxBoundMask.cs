using UnityEngine;

public class GroupComponentMaxBoundMask : MaskWindow 
{
	// Use this for initialization
	protected override void Awake () 
	{
		// Must be set before base.Awake, which may read it.
		isMaxBound = true;
		base.Awake();
	}
}
