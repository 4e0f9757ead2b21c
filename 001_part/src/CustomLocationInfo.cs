/*
 * Holds one location reading: double-precision coordinates, horizontal and vertical accuracy, and
 * a timestamp. It is built either from explicit values or from a Unity LocationInfo. Without
 * arguments it starts at fixed default coordinates, zero accuracy and a zero timestamp.
 */
using UnityEngine;

public class CustomLocationInfo {

	private DoubleVector3 _coordinates = new DoubleVector3(-22.0060855, -47.9108316, 0);
	private Vector2 _accuracy = Vector2.zero;
	private double _timestamp;

	public CustomLocationInfo() {
	}

	public CustomLocationInfo(DoubleVector3 coordinadesInput, Vector2 accuracyInput, double timestampInput) {
		_coordinates = coordinadesInput;
		_accuracy = accuracyInput;
		_timestamp = timestampInput;
	}

	public CustomLocationInfo(LocationInfo locationInfo) {
		// Latitude goes in x, longitude in y, altitude in z.
		_coordinates = new DoubleVector3(locationInfo.latitude, locationInfo.longitude, locationInfo.altitude);
		_accuracy = new Vector2(locationInfo.horizontalAccuracy, locationInfo.verticalAccuracy);
		_timestamp = locationInfo.timestamp;
	}

	public DoubleVector3 coordinates {
		get {
			return _coordinates;
		}
		set {
			_coordinates = value;
		}
	}

	public Vector2 accuracy {
		get {
			return _accuracy;
		}
		set {
			_accuracy = value;
		}
	}

	public double timestamp {
		get {
			return _timestamp;
		}
		set {
			_timestamp = value;
		}
	}
}
