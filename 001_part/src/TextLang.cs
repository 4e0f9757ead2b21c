/*
 * On Start, translates an attached TextMesh or GUIText, using its current text as the key, and
 * swaps in the loaded language's font and material if one exists. setLanguage only stores the
 * name.
 */
using UnityEngine;

public class TextLang : MonoBehaviour {
	
	public static string language;
	public static void setLanguage(string lang){
		language = lang;
	}
	
	void Start () {
		TextMesh tm = GetComponent<TextMesh>();
		
		if(tm != null) {
			tm.text = TextManager.GetText(tm.text);
			tm.font = TextManager.GetDefaultFont(tm.font);
			tm.GetComponent<Renderer>().material = TextManager.GetDefaultFontMat(tm.GetComponent<Renderer>().material);
		}
		
		GUIText gtm = GetComponent<GUIText>();
		if(gtm != null) {
			gtm.text = TextManager.GetText(gtm.text);
			gtm.font = TextManager.GetDefaultFont(gtm.font);
			gtm.material = TextManager.GetDefaultFontMat(gtm.material);
		}
	}
	
}
