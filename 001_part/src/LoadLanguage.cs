/*
 * Loads defaultLang's translation table on Awake, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LoadLanguage : MonoBehaviour {

	public SystemLanguage defaultLang;
	
	void Awake () {
		TextManager.LoadLanguage(defaultLang.ToString());
	}
}
