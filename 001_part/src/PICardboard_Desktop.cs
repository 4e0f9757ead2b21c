/*
 * Turns each Cardboard call into a static event for other code to handle on desktop. Each event's
 * add and remove go straight to a private static delegate. Each override raises its delegate with
 * this instance as sender, and does nothing when no handler is subscribed. Because the delegates
 * are static, handlers receive requests from every instance alike.
 */
using System;
using UnityEngine;

public class PICardboard_Desktop : PICardboard
{
	private static EventHandler<ParallaxEventArgs> ApplyParametersInvoker = null;
	private static EventHandler<EventArgs> DisableTrackingInvoker = null;
	private static EventHandler<EventArgs> EnableTrackingInvoker = null;
	private static EventHandler<EventArgs> DisableVRModeInvoker = null;
	private static EventHandler<EventArgs> EnableVRModeInvoker = null;

	public static event EventHandler<ParallaxEventArgs> ApplyParametersRequest
	{
		add { ApplyParametersInvoker += value; }
		remove { ApplyParametersInvoker -= value; }
	}

	public static event EventHandler<EventArgs> DisableTrackingRequest
	{
		add { DisableTrackingInvoker += value; }
		remove { DisableTrackingInvoker -= value; }
	}

	public static event EventHandler<EventArgs> EnableTrackingRequest
	{
		add { EnableTrackingInvoker += value; }
		remove { EnableTrackingInvoker -= value; }
	}

	public static event EventHandler<EventArgs> DisableVRModeRequest
	{
		add { DisableVRModeInvoker += value; }
		remove { DisableVRModeInvoker -= value; }
	}

	public static event EventHandler<EventArgs> EnableVRModeRequest
	{
		add { EnableVRModeInvoker += value; }
		remove { EnableVRModeInvoker -= value; }
	}

	/// <summary>
	/// The action reaches handlers wrapped in a ParallaxEventArgs, and this method never calls it
	/// itself.
	/// </summary>
	public override void SetParameters(Action<Vector3, Quaternion> action)
	{
		// The null test is needed because invoking a delegate that has no subscribers would throw.
		if (ApplyParametersInvoker != null)
			ApplyParametersInvoker(this, new ParallaxEventArgs(action));
	}

	public override void DisableTracking()
	{
		if (DisableTrackingInvoker != null)
			DisableTrackingInvoker(this, new EventArgs());
	}

	public override void EnableTracking()
	{
		if (EnableTrackingInvoker != null)
			EnableTrackingInvoker(this, new EventArgs());
	}

	public override void DisableVRMode()
	{
		if (DisableVRModeInvoker != null)
			DisableVRModeInvoker(this, new EventArgs());
	}

	public override void EnableVRMode()
	{
		if (EnableVRModeInvoker != null)
			EnableVRModeInvoker(this, new EventArgs());
	}
}
