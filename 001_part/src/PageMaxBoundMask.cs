/*
 * MaskWindow that sets isMaxBound before the base Awake runs.
 */
using UnityEngine;

public class PageMaxBoundMask : MaskWindow
{
	protected override void Awake ()
	{
		isMaxBound = true;
		base.Awake ();	
	}
}
