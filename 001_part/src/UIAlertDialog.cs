using UnityEngine;
using UnityEngine.UI;

public class UIAlertDialog : UIBaseDialog {
	public Text titleText;
	public Text messageText;
	public Button buttonBase;
	public RectTransform buttonContainer;

	/// <summary>
	/// Adds one button per option by cloning the template. The template is shown only while it is
	/// being copied.
	/// </summary>
	public void Init(string title, string message, string[] options, System.Action<string> action){
		titleText.text = title;
		messageText.text = message;
		buttonBase.gameObject.SetActive (true);
		foreach (var option in options) {
			Button newButton = GameObject.Instantiate (buttonBase) as Button;
			newButton.GetComponent<RectTransform>().SetParent(buttonContainer);
			newButton.transform.localScale = Vector3.one;
			newButton.GetComponentInChildren<Text> ().text = option;

			newButton.onClick.AddListener (() => {
			    // The label text is read on click, so the callback (if any) gets the option string.
			    // Any click closes the whole dialog.
			    if (action != null) action(newButton.GetComponentInChildren<Text>().text);
				GameObject.Destroy(this.gameObject);
			});
		}
		buttonBase.gameObject.SetActive (false);
	}
}
