using UnityEngine;

/// <summary>
/// The scene camera that shows the AR camera image: its viewport follows the size and aspect mode
/// of the current VuforiaComponent.
/// </summary>
public class SceneCameraImageHandler : MonoBehaviour
{
	public Camera vuforiaSceneCamera;
	public VuforiaComponent vuforiaComponent;

	public void AjustCameraProperties()
	{
		if (vuforiaSceneCamera == null || vuforiaComponent == null)
		{
			return;
		}

		Vector2 size = vuforiaComponent.size;
		float width = size.x > 0 ? Mathf.Clamp01(size.x / Screen.width) : 1f;
		float height = size.y > 0 ? Mathf.Clamp01(size.y / Screen.height) : 1f;
		if (vuforiaComponent.aspectMode == VuforiaComponent.AspectMode.FIT)
		{
			// Keeps the screen's ratio inside the component's area.
			float scale = Mathf.Min(width, height);
			width = scale;
			height = scale;
		}
		else if (vuforiaComponent.aspectMode == VuforiaComponent.AspectMode.EVENLOPE)
		{
			float scale = Mathf.Max(width, height);
			width = scale;
			height = scale;
		}
		vuforiaSceneCamera.rect = new Rect((1f - width) / 2f, (1f - height) / 2f, width, height);
	}

	public void OnTrackablesUpdated()
	{
		AjustCameraProperties();
	}

	public void OnVuforiaComponentDestroyed(VuforiaComponent component)
	{
		if (vuforiaComponent == component)
		{
			vuforiaComponent = null;
			if (vuforiaSceneCamera != null)
			{
				vuforiaSceneCamera.rect = new Rect(0f, 0f, 1f, 1f);
			}
		}
	}
}
