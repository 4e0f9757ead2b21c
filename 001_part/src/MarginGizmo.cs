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
		float viewAspect = cameraVerticalSize.x / cameraVerticalSize.y;
		float barWidth = 0f;
		float barHeight = 0f;
		float sideWidth = 0f;
		float sideHeight = 0f;
		// Draws bands outside the marginAspect area. On a 10 x 20 view with marginAspect 0.75, top
		// and bottom bands are each about 3.33 high and centred at about ±8.33. On a 20 x 10 view with
		// marginAspect 1.5, side bands are 2.5 wide. Equal aspects draw zero-size cubes.
		if (marginAspect > viewAspect)
		{
			barWidth = cameraVerticalSize.x;
			barHeight = (cameraVerticalSize.y - cameraVerticalSize.x / marginAspect) / 2f;
		}
		else if (marginAspect < viewAspect)
		{
			sideWidth = (cameraVerticalSize.x - cameraVerticalSize.y * marginAspect) / 2f;
			sideHeight = cameraVerticalSize.y;
		}
		float barCenterY = cameraVerticalSize.y / 2f - barHeight / 2f;
		float sideCenterX = cameraVerticalSize.x / 2f - sideWidth / 2f;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = marginColor;
		if ((bool)AppController.mainCameraInUse)
		{
			Gizmos.DrawCube(new Vector3(0f, barCenterY, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(barWidth, barHeight, 0f));
			Gizmos.DrawCube(new Vector3(0f, 0f - barCenterY, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(barWidth, barHeight, 0f));
			Gizmos.DrawCube(new Vector3(0f - sideCenterX, 0f, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(sideWidth, sideHeight, 0f));
			Gizmos.DrawCube(new Vector3(sideCenterX, 0f, AppController.mainCameraInUse.transform.localPosition.z + 10f), new Vector3(sideWidth, sideHeight, 0f));
		}
	}
}
