/*
 * Event data carrying a callback that takes a Vector3 and a Quaternion.
 */
using System;
using UnityEngine;

public class ParallaxEventArgs : EventArgs {

	public Action<Vector3, Quaternion> parallaxCallback;

	public ParallaxEventArgs(Action<Vector3, Quaternion> callback){
		parallaxCallback = callback;
	}
}
