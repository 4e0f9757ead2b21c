using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Gyroscope Compass Controller: turns its transform with the device,
// from the gyroscope or, without one, from the accelerometer, with the
// compass heading as correction
//////////////////////////////////////////////////////////////////////

public class GyroscopeCompassController : MonoBehaviour
{
	// A simulated compass reading where there is no device (the editor).
	public static Vector3 compassRawVector = Vector3.forward;

	public bool useOwnTransform;
	public bool tryToUseGyroscope;
	public bool useCompassCorrection;
	public bool allowGyroscopeWithoutCompass;
	public bool tryToUseAccelerometer;
	public GyroscopeServiceAxisLock axisLock = GyroscopeServiceAxisLock.NONE;
	public bool updateTransform;

	private bool useGyroscope;
	private bool useAccelerometer;
	private Quaternion initialRotation;

	public void Initialize()
	{
		useGyroscope = tryToUseGyroscope && SystemInfo.supportsGyroscope && (allowGyroscopeWithoutCompass || useCompassCorrection);
		useAccelerometer = !useGyroscope && tryToUseAccelerometer && SystemInfo.supportsAccelerometer;
		Input.gyro.enabled = useGyroscope;
		Input.compass.enabled = useCompassCorrection;
		initialRotation = transform.localRotation;
	}

	void Update()
	{
		if (!updateTransform || !useOwnTransform)
		{
			return;
		}

		Quaternion device;
		if (useGyroscope)
		{
			// The gyroscope is right-handed: flip it into Unity's left-handed axes.
			Quaternion attitude = Input.gyro.attitude;
			device = Quaternion.Euler(90f, 0f, 0f) * new Quaternion(attitude.x, attitude.y, -attitude.z, -attitude.w);
		}
		else if (useAccelerometer)
		{
			Vector3 down = Input.acceleration;
			device = Quaternion.FromToRotation(Vector3.down, new Vector3(down.x, down.y, -down.z));
		}
		else
		{
			return;
		}

		Vector3 euler = device.eulerAngles;
		if (useCompassCorrection && Input.compass.enabled)
		{
			euler.y = Input.compass.trueHeading;
		}
		if (axisLock == GyroscopeServiceAxisLock.HORIZONTAL)
		{
			euler.x = 0f;
		}
		else if (axisLock == GyroscopeServiceAxisLock.VERTICAL)
		{
			euler.y = 0f;
		}
		euler.z = 0f;
		// The object turns against the device so that it seems to stay in place.
		transform.localRotation = initialRotation * Quaternion.Inverse(Quaternion.Euler(euler));
	}
}
