/*
 * Toggles a two-state zoom button: pointer down shows the pressed sprite for the current state,
 * and pointer up flips the state, swaps the sprite and calls the container's doZoom.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ZoomButtonBehaviour: MonoBehaviour
{
	/// <summary>
	/// True means the plus sprite is showing; each pointer up flips it.
	/// </summary>
	bool state = true;
	public CrosswordContainer CWContainer;
	
	public Sprite plusSprite;
	public Sprite pressedPlusSprite;
	public Sprite minusSprite;
	public Sprite pressedMinusSprite;
	

	
	public void OnPointerDown()
	{
		if(state == true)
		{
			GetComponent<Image>().sprite = pressedPlusSprite;
		}
		else
		{
			GetComponent<Image>().sprite = pressedMinusSprite;
		}
	}
	public void OnPointerUp()
	{
		if(state == true)
		{
			GetComponent<Image>().sprite = minusSprite;
			state = false;
			CWContainer.doZoom();
		}
		else
		{
			GetComponent<Image>().sprite = plusSprite;
			state = true;
			// Going from minus back to plus, the container's scale is set to 1 before doZoom is
			// called.
			CWContainer.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
			CWContainer.doZoom();
		}
	}
}
