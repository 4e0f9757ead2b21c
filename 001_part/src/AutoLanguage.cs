/*
 * Picks the UI language once on Awake and passes its name to TextManager, TextureLang and
 * TextLang. The system language is used only when useSystemLang is on and it appears in
 * AdicionalLanguages, otherwise defaultLang is used.
 */
using UnityEngine;

public class AutoLanguage : MonoBehaviour {

	public SystemLanguage defaultLang;
	public SystemLanguage [] AdicionalLanguages;
	public bool useSystemLang;
	public bool debugLang;
	public SystemLanguage forceLanguage = SystemLanguage.Unknown;

	void Awake () {
		TextManager.setDebug(debugLang);
		SystemLanguage systemLang;
		if(useSystemLang) systemLang = Application.systemLanguage;
		else systemLang = defaultLang;
		if(useSystemLang && systemLang != defaultLang){
			bool flag = false;
		  foreach ( SystemLanguage sl in AdicionalLanguages){
		    if (systemLang == sl) flag = true;
		  }
			if(!flag){
		  	UnifyDebugger.Log("System Language ("+systemLang+") not Available, using default ("+defaultLang+")");
				systemLang = defaultLang;
			}
		}
		// A forceLanguage other than Unknown wins over everything, but nothing is loaded when the
		// chosen language equals defaultLang. For example, forceLanguage equal to defaultLang
		// fails both branches.
		if ( forceLanguage != defaultLang && forceLanguage != SystemLanguage.Unknown) {
			TextManager.LoadLanguage(forceLanguage.ToString());
			TextureLang.setLanguage(forceLanguage.ToString());
			TextLang.setLanguage(forceLanguage.ToString());
		} else if(forceLanguage == SystemLanguage.Unknown && systemLang != defaultLang) {
			TextManager.LoadLanguage(systemLang.ToString());
			TextureLang.setLanguage(systemLang.ToString());
			TextLang.setLanguage(systemLang.ToString());
		}
	}
}
