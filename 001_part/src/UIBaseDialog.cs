using UnityEngine;

/// <summary>
/// Shared setup for dialogs: drawn above all other canvases, with a collider matching the panel.
/// </summary>
public abstract class UIBaseDialog : MonoBehaviour {

	protected virtual void Start(){
		/* Sets the canvas draw order to the highest possible. */
		gameObject.GetComponent<Canvas> ().sortingOrder = 32767;

		/* Sets the collider size based on the canvas RectTransform size. */
		if (gameObject.GetComponent<BoxCollider>() != null) {
			Vector3 colSize = GetComponent<RectTransform>().sizeDelta;
			// sizeDelta has no depth, so z is set to 1 to give the collider thickness.
			colSize.z = 1;
			gameObject.GetComponent<BoxCollider>().size = colSize;
		}
	}
}
