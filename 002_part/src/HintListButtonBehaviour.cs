/*
 * Shows or hides the hint list on alternate clicks, showing it on the first.
 */
using UnityEngine;

public class HintListButtonBehaviour : MonoBehaviour {

	public GameObject hintList;

	private bool pressed;

	public void OnClick()
	{
		pressed = !pressed;
		hintList.SetActive(pressed);
	}
}
