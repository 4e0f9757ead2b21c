/*
 * Drives one hint button for a Word. Clicking sends ForwardHintButtonMessage up the hierarchy with
 * that word. Once the word is edited, each frame shows the wrong sprite while the word is
 * incorrect, or the direction sprite once it is correct, which is horizontal unless MakeVertical
 * was called.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintButtonBehaviour : MonoBehaviour {

	public Word myWord;

	public Sprite wrongWordSprite;
	public Sprite horizontalWordSprite;
	public Sprite verticalWordSprite;
	
	public Text hintText;

	private bool vertical;

	public void OnClick()
	{
		SendMessageUpwards("ForwardHintButtonMessage", myWord);
	}

	public void MakeVertical()
	{
		vertical = true;
		GetComponent<Image>().sprite = verticalWordSprite;
	}

	void Update()
	{
		if (myWord.isEdited() && !myWord.isCorrect())
		{
			GetComponent<Image>().sprite = wrongWordSprite;
		}
		if (myWord.isEdited() && myWord.isCorrect())
		{
			if (vertical)
			{
				GetComponent<Image>().sprite = verticalWordSprite;
			}
			else
			{
				GetComponent<Image>().sprite = horizontalWordSprite;
			}
		}
	}

}
