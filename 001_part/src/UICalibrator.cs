using UnityEngine.EventSystems;
using UnityEngine;

public class UICalibrator : MonoBehaviour {

	public EventSystem sceneEventSystem;

	#region Event system adjustment back to normal

	/// <summary>
	/// Distance a pointer must move before a drag begins, in centimetres.
	/// </summary>
	public float dragAreaCentimeter = .25f;

	void Start(){
		SetDragThreshold ();
	}

	/// <summary>
	/// Sets the drag threshold based on the dragAreaCentimeter variable.
	/// </summary>
	public void SetDragThreshold(){
		SetDragThreshold (dragAreaCentimeter);
	}

	/// <summary>
	/// Sets the drag threshold.
	/// </summary>
	/// <param name="_dragAreaCentimeter">Drag area centimeter.</param>
	public void SetDragThreshold(float _dragAreaCentimeter){
		// Screen.dpi is 0 when the platform cannot report it; then the threshold stays unchanged.
		float dpi = Screen.dpi;
		
		if (dpi > 0) {
			// Centimetres to inches, then to pixels. Example: 320 dpi and 0.25 cm give
			// (int)(320*0.0984), about 31 px.
			sceneEventSystem.pixelDragThreshold = (int)(dpi * (_dragAreaCentimeter / NavController.InchToCm));
		} else {
			UnifyDebugger.LogWarning("Could not calibrate the EventSystem drag threshold.");
		}
	}
    
	#endregion
}
