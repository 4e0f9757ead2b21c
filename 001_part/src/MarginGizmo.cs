using UnityEngine;

public class MarginGizmo : MonoBehaviour
{
	public bool isHorizontal;

	public static bool marginVisible;

	public static Color marginColor;

	public static float marginAspect;

	private void OnDrawGizmos()
	{
		// Only draws when the margin is visible and isHorizontal is false.
		if (!marginVisible || isHorizontal)
		{
			return;
		}
		Vector2 cameraVerticalSize = AppController.CameraVerticalSize;
		float num = cameraVerticalSize.x / cameraVerticalSize.y;
		float x = 0f;
		float num2 = 0f;
		float num3 = 0f;
		float num4 = 0f;
		// Draws bands outside the marginAspect area. On a 10 x 20 view with marginAspect 0.75, top
		// and bottom bands are each about 3.33 high and centred at about ±8.33. On a 20 x 10 view with
		// marginAspect 1.5, side bands are 2.5 wide. Equal aspects draw zero-size cubes.
		if (marginAspect > num)
		{
			x = cameraVerticalSize.x;
			num2 = (cameraVerticalSize.y - cameraVerticalSize.x / marginAspect) / 2f;
		}
		else if (marginAspect < num)
		{
			num3 = (cameraVerticalSize.x - cameraVerticalSize.y * marginAspect) / 2f;
			num4 = cameraVerticalSize.y;
		}
		float num5 = cameraVerticalSize.y / 2f - num2 / 2f;
		float num6 = cameraVerticalSize.x / 2f - num3 / 2f;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = marginColor;
		if ((bool)AppController.mainCameraInUse)
		{
			Gizmos.DrawCube(new Vector3(0f, num5, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(x, num2, 0f));
			Gizmos.DrawCube(new Vector3(0f, 0f - num5, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(x, num2, 0f));
			Gizmos.DrawCube(new Vector3(0f - num6, 0f, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(num3, num4, 0f));
			Gizmos.DrawCube(new Vector3(num6, 0f, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(num3, num4, 0f));
		}
	}
}
