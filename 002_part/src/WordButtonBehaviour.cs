using UnityEngine;
using UnityEngine.UI;

public class WordButtonBehaviour : MonoBehaviour
{
	
	// Reference to word associated to this button
	public Word _myWord;
	public Word myWord { 
		get {
			return _myWord;
		}
		// Setting the word also points the word back at this button, so Lock and Deselect can
		// reach it.
		set {
			_myWord = value;
			_myWord.myButton = this;
		}
	}



	public void OnClick()
	{
		// Deactivate Button and send msg to higher up class
		if (_myWord != null ) {
			GetComponent<CanvasGroup> ().interactable = false;
			GetComponent<CanvasGroup> ().blocksRaycasts = false;
			SendMessageUpwards ("TilePressed", _myWord);
		}
	}
	
	// Makes the word button interactable or not
	public void MakeInteractable(bool flag) 
	{
		GetComponent<CanvasGroup>().interactable = flag;
		GetComponent<CanvasGroup>().blocksRaycasts = flag;
	}


}
