/*
 * On Start, gives the first child TextMesh the loaded language's font and material, sets its
 * colour to text_color, and translates its text when ReloadText is on.
 */
using UnityEngine;

public class i18nChangeTextMesh : MonoBehaviour {

	public Color text_color;
	public bool ReloadText = true;
	
	void Start () {
		
		TextMesh Text = GetComponentInChildren<TextMesh>();
		
		Text.font = TextManager.GetDefaultFont(Text.font);
		Text.GetComponent<Renderer>().material = TextManager.GetDefaultFontMat(Text.GetComponent<Renderer>().material);
		Text.GetComponent<Renderer>().material.color = text_color;
		
		if(ReloadText) {
		  Text.text = TextManager.GetText(Text.text);
		}
	}
	
	void Update () {
	}
}
