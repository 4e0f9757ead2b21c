/*
 * Tracks the device location through Unity's Input.location for a set of string-keyed subscribers,
 * and computes distance and bearing to a target. SubscribeToLocation records an id, creates one
 * persistent GameObject carrying this component on first use, and starts the service when it is
 * stopped or failed. UnsubscribeToLocation stops the service once the set is empty. Update copies
 * the latest reading into the static lastLocation while the service runs, and raises
 * SystemEvents.OnGPSServiceStatusChanged on each status change. All state is static, so every
 * caller shares one location and one subscriber set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// GPS Service Controller: the device location through Input.location,
// started while anything is subscribed
//////////////////////////////////////////////////////////////////////

public class GPSServiceController : MonoBehaviour
{
	private const double earthRadius = 6371000.0;

	private static GPSServiceController instance;
	/// <summary>
	/// This is a set, so subscribing an id twice counts once, and one unsubscribe removes that id.
	/// </summary>
	private static readonly HashSet<string> subscribers = new HashSet<string>();
	/// <summary>
	/// This starts as Stopped, so the first Update that sees another status raises the event.
	/// </summary>
	private static LocationServiceStatus lastStatus = LocationServiceStatus.Stopped;

	public static CustomLocationInfo lastLocation = new CustomLocationInfo();

	public static LocationServiceStatus status
	{
		get { return Input.location.status; }
	}

	public static bool locationEnabledByUser
	{
		get { return Input.location.isEnabledByUser; }
	}

	public static void SubscribeToLocation(string id)
	{
		subscribers.Add(id);
		if (instance == null)
		{
			instance = new GameObject("GPSServiceController").AddComponent<GPSServiceController>();
			DontDestroyOnLoad(instance.gameObject);
		}
		if (Input.location.status == LocationServiceStatus.Stopped || Input.location.status == LocationServiceStatus.Failed)
		{
			Input.location.Start();
		}
	}

	public static void UnsubscribeToLocation(string id)
	{
		subscribers.Remove(id);
		if (subscribers.Count == 0)
		{
			Input.location.Stop();
		}
	}

	void Update()
	{
		LocationServiceStatus current = Input.location.status;
		if (current == LocationServiceStatus.Running)
		{
			lastLocation = new CustomLocationInfo(Input.location.lastData);
		}
		if (current != lastStatus)
		{
			lastStatus = current;
			SystemEvents.OnGPSServiceStatusChanged(this, EventArgs.Empty);
		}
	}

	// From the last known location to the target.
	public static RelativePosition CalculateRelativePosition(DoubleVector3 target)
	{
		RelativePosition position = CalculateRelativePosition(lastLocation.coordinates, target);
		position.distanceError = lastLocation.accuracy.x;
		return position;
	}

	// Great-circle distance in metres and the initial bearing in degrees from north, x latitude and
	// y longitude.
	public static RelativePosition CalculateRelativePosition(DoubleVector3 from, DoubleVector3 to)
	{
		double lat1 = from.x * Math.PI / 180.0;
		double lat2 = to.x * Math.PI / 180.0;
		double dLat = lat2 - lat1;
		double dLon = (to.y - from.y) * Math.PI / 180.0;

		// This is the haversine formula; for example, points one degree of latitude apart on one
		// meridian come out about 111,195 m apart.
		double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
		double distance = 2 * earthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

		double y = Math.Sin(dLon) * Math.Cos(lat2);
		double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
		// Atan2 returns -180 to 180 degrees; adding 360 and taking the remainder maps this to 0 to
		// 360, so due west (-90) becomes 270.
		double bearing = (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;

		return new RelativePosition((float)distance, (float)bearing);
	}
}
