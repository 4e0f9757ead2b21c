using UnityEngine;
using System;

/// <summary>
/// This Interface defines actions which need to be done to manipulate the parallax effect of the (VR) scene.
/// Specifically the translation and rotation of the Cardboard.
/// </summary>
public class PICardboard_Mobile : PICardboard
{

	//EventHandlers
	public static event EventHandler<ParallaxEventArgs> ApplyParametersRequest
	{
		// These events are static, so every instance raises them to the same subscribers, and a
		// handler that is never removed stays referenced for as long as the class is loaded.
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

	//EventInvoker
	static EventHandler<ParallaxEventArgs> ApplyParametersInvoker;
	static EventHandler<EventArgs> DisableTrackingInvoker;
	static EventHandler<EventArgs> EnableTrackingInvoker;
	static EventHandler<EventArgs> DisableVRModeInvoker;
	static EventHandler<EventArgs> EnableVRModeInvoker;

	/// <summary>
	/// Sets the parameters used in the GvrViewer. The action variable can be used to pass the required method
	/// which is used to set the parameters. The Callback is located in the GvrViever.cs class.
	/// </summary>
	/// <param name="action">
	/// An action is used to call any function within a gameobject. Here it is used to call the method which sets the parameters within the GvrViewer component.
	/// The specific action is: (headTransform, headRotation) => GvrViewer.Instance.UpdateState(headTransform, headRotation);
	/// </param>
	public override void SetParameters(Action<Vector3, Quaternion> action)
	{
		// With no subscriber the request is dropped silently and the action is never called.
		if (ApplyParametersInvoker != null)
			ApplyParametersInvoker(this, new ParallaxEventArgs(action));
	}

	/// <summary>
	/// Disables the tracking. Needs to be disabled if the sign is a only a flat 2D sign located somewhere in the plane.
	/// </summary>
	public override void DisableTracking()
	{
		// As with all requests here, nothing happens unless a handler has subscribed.
		if (DisableTrackingInvoker != null)
			DisableTrackingInvoker(this, new EventArgs());
	}

	/// <summary>
	/// Enables the tracking. If the tracking is enabled no additional translation/rotation action needs to be called. (SetParameters(Action))
	/// </summary>
	public override void EnableTracking()
	{
		if (EnableTrackingInvoker != null)
			EnableTrackingInvoker(this, new EventArgs());
	}

	/// <summary>
	/// Disables the view mode to be switch to the Cardboard viewer.
	/// </summary>
	public override void DisableVRMode()
	{
		if (DisableVRModeInvoker != null)
			DisableVRModeInvoker(this, new EventArgs());
	}

	/// <summary>
	/// Enables the view mode to be switched to the Cardboard viewer.
	/// </summary>
	public override void EnableVRMode()
	{
		if (EnableVRModeInvoker != null)
			EnableVRModeInvoker(this, new EventArgs());
	}
}
