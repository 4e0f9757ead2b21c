/*
 * In Start, registers with the TrackableBehaviour on the same object, and unregisters in
 * OnDestroy. In between, it turns Vuforia status changes into static events, which listeners
 * anywhere can subscribe to.
 */
using System;
using UnityEngine;
using Vuforia;

/// <summary>
/// Sits on each trackable and tells DataSetLoader and the VuforiaComponent when its target is
/// found or lost.
/// </summary>
public class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
{
	public static event Action<string> onFindTarget;
	public static event Action<string> onLoseTarget;
	public static event Action<TrackableBehaviour> onDetectTrackable;
	public static event Action<TrackableBehaviour> onLoseTrackable;

	private TrackableBehaviour trackableBehaviour;

	void Start()
	{
		trackableBehaviour = GetComponent<TrackableBehaviour>();
		if (trackableBehaviour != null)
		{
			trackableBehaviour.RegisterTrackableEventHandler(this);
		}
	}

	void OnDestroy()
	{
		if (trackableBehaviour != null)
		{
			trackableBehaviour.UnregisterTrackableEventHandler(this);
		}
	}

	public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
	{
		// DETECTED, TRACKED and EXTENDED_TRACKED all count as found, so only a crossing between
		// found and not found fires anything. For example, TRACKED to EXTENDED_TRACKED raises
		// nothing, while TRACKED to any other status raises both lose events.
		bool found = newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED
			|| newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
		bool wasFound = previousStatus == TrackableBehaviour.Status.DETECTED || previousStatus == TrackableBehaviour.Status.TRACKED
			|| previousStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
		if (found && !wasFound)
		{
			if (onDetectTrackable != null) onDetectTrackable(trackableBehaviour);
			// Both target events pass the trackable name with VuforiaComponent.FindTrackEventName
			// appended; the lose event uses the same suffix.
			if (onFindTarget != null) onFindTarget(trackableBehaviour.TrackableName + VuforiaComponent.FindTrackEventName);
		}
		else if (!found && wasFound)
		{
			if (onLoseTrackable != null) onLoseTrackable(trackableBehaviour);
			if (onLoseTarget != null) onLoseTarget(trackableBehaviour.TrackableName + VuforiaComponent.FindTrackEventName);
		}
	}
}
