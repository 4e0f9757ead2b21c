/*
 * Fills a prompt dialog with a title, a message, optional plain and password fields, and one
 * cloned button per option. A click passes the button's label and both field texts to the
 * callback, then destroys the dialog. With a null callback the buttons get no listener and do not
 * close it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPromptDialog : UIBaseDialog {

	public Text titleText;
	public Text messageText;
	public InputField plainInputField;
	public InputField securedInputField;
	public Button buttonBase;
	public RectTransform buttonContainer;

	public void Init(string title, string message, string plainTextPlaceholder, string securedTextPlaceholder, string[] options, bool showPlain, bool showSecured, System.Action<string,string,string> action){

		titleText.text = title;
		messageText.text = message;

		/* Setting up standard text input. */
		plainInputField.gameObject.SetActive (showPlain);
		plainInputField.contentType = InputField.ContentType.Standard;
		// This clears the displayed text component, not the field's own text value.
		plainInputField.textComponent.text = string.Empty;
		((plainInputField.placeholder as Text)).text = plainTextPlaceholder;

		/* Setting up secured input. */
		securedInputField.gameObject.SetActive (showSecured);
		securedInputField.contentType = InputField.ContentType.Password;
		securedInputField.textComponent.text = string.Empty;
		((securedInputField.placeholder as Text)).text = securedTextPlaceholder;
		
		// The template is active only while it is cloned, so the clones start active; it is then
		// hidden so it does not show up as a button itself.
		buttonBase.gameObject.SetActive (true);
		foreach (var option in options) {
			Button newButton = GameObject.Instantiate(buttonBase) as Button;
			newButton.GetComponent<RectTransform>().SetParent(buttonContainer);
			newButton.transform.localScale = Vector3.one;
			newButton.GetComponentInChildren<Text>().text = option;

			if( action != null) {
				newButton.onClick.AddListener(() => {
					action(newButton.GetComponentInChildren<Text>().text,plainInputField.text,securedInputField.text);
					GameObject.Destroy(this.gameObject);
				});
			}
		}
		buttonBase.gameObject.SetActive (false);
	}
}
