/*
 * Shows app and framework version labels pinned to a chosen screen corner. Start clears the labels
 * and waits frame by frame until the configuration is parsed. It then colours the text to match
 * the splash foreground, fills the labels and positions them. Setting any version property
 * refreshes the text at once, and Inspector edits re-run the corner layout. In non-debug builds,
 * when there is no postfix, the labels are hidden after showPeriow seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIPersistent : MonoBehaviour {

	public enum Position {
		TOP_LEFT,
		TOP_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_RIGHT
	};

	public Position position;
	public Vector2 positionOffset;

	// Slow fade related.
	public float showPeriow = 5f;
	public CanvasGroup canvasGroup;

	public VerticalLayoutGroup verticalLayoutGroup;
	public Text appVersionText;
	public Text unifyVersionText;

	string _appVersion = string.Empty;
	string _appVersionPostfix = string.Empty;
	string _appBuildNumber = string.Empty;
	string _unifyVersion = string.Empty;

	public string appVersion {
		get {return _appVersion;}
		set {_appVersion = value;UpdateVersionText();}
	}

	public string appVersionPostfix {
		get {return _appVersionPostfix;}
		set {_appVersionPostfix = value;UpdateVersionText();}
	}

	public string appBuildNumber {
		get {return _appBuildNumber;}
		set {_appBuildNumber = value;UpdateVersionText();}
	}

	public string unifyVersion {
		get {return _unifyVersion;}
		set {_unifyVersion = value;UpdateVersionText();}
	}

	void OnValidate(){
		UpdateVersionPosition ();
	}

	IEnumerator Start(){

		appVersionText.text = string.Empty;
		unifyVersionText.text = string.Empty;

		// Wait for configuration
		while (!MasterData.isXMLParsed) {
			yield return new WaitForEndOfFrame();
		}
		
		// Black stays when the foreground value matches neither case.
		Color textColor = Color.black;
		switch (MasterData.SplashscreenForeground) {
		case UISplashScreen.ForegroundColor.Dark:
			textColor = UISplashScreen.DarkColor;
			break;
		case UISplashScreen.ForegroundColor.Light:
			textColor = UISplashScreen.LightColor;
			break;
		}
		appVersionText.color = textColor;
		unifyVersionText.color = textColor;

		UpdateVersionText ();
		/* Versions position adjustment. */
		UpdateVersionPosition ();	
	}

	void UpdateVersionPosition(){
		Vector2 anchorMin = Vector2.zero;
		Vector2 anchorMax = Vector2.zero;
		Vector2 pivot = Vector2.zero;
		// Sign multipliers for positionOffset that always push inward from the chosen corner; for
		// example, offset (10,20) at TOP_RIGHT becomes anchoredPosition (-10,-20).
		Vector2 offset = Vector2.one;
		TextAnchor childAlignment = TextAnchor.MiddleCenter;

		switch (position) {
		case Position.TOP_LEFT:
			pivot = new Vector2 (0f, 1f);
			anchorMin = anchorMax = pivot;
			offset = new Vector2 (1f, -1f);
			childAlignment = TextAnchor.UpperLeft;
			break;
		case Position.TOP_RIGHT:
			pivot = new Vector2 (1f, 1f);
			anchorMin = anchorMax = pivot;
			offset = new Vector2 (-1f, -1f);
			childAlignment = TextAnchor.UpperRight;
			break;
		case Position.BOTTOM_LEFT:
			pivot = new Vector2 (0f, 0f);
			anchorMin = anchorMax = pivot;
			offset = new Vector2 (1f, 1f);
			childAlignment = TextAnchor.LowerLeft;
			break;
		case Position.BOTTOM_RIGHT:
			pivot = new Vector2 (1f, 0f);
			anchorMin = anchorMax = pivot;
			offset = new Vector2 (-1f, 1f);
			childAlignment = TextAnchor.LowerRight;
			break;
		}
		
		verticalLayoutGroup.childAlignment = childAlignment;
		RectTransform rt = verticalLayoutGroup.GetComponent<RectTransform> ();
		rt.anchorMin = anchorMin;
		rt.anchorMax = anchorMax;
		rt.pivot = pivot;
		rt.anchoredPosition = Vector2.Scale (positionOffset, offset);

	}

	void UpdateVersionText(){

		if (!string.IsNullOrEmpty (appVersion)) {
			appVersionText.text = "v" + appVersion;
			// Version "1.2", postfix "b" and build "42" give "v1.2b [42]"; the build number
			// appears only together with a postfix.
			if(!string.IsNullOrEmpty(appVersionPostfix)) appVersionText.text += string.Format("{0} [{1}]",appVersionPostfix,appBuildNumber);
		}

		unifyVersionText.text = "U" + AppController.UnifyVersion;

		UnifyDebugger.Log ("UIPErsistent : UpdateVersionText versionText.text=" + appVersionText.text);
		// Each call that passes this check starts its own hide timer, and every property set calls
		// this method.
		if (!string.IsNullOrEmpty (appVersionText.text) && !Debug.isDebugBuild && string.IsNullOrEmpty (appVersionPostfix)) {
			StartCoroutine (TimerRoutine ());
		}

		// Passing true includes inactive children, so hidden nested canvases are sorted as well.
		foreach(Canvas textCanvas in appVersionText.GetComponentsInChildren<Canvas>(true)) {
			textCanvas.sortingOrder = 2;
		}

	}

	IEnumerator TimerRoutine(){
		UnifyDebugger.Log ("UIPErsistent TimerRoutine : begin");
		// Wait a certain amount of time until hiding the version.
		UnifyDebugger.Log ("UIPErsistent : canvasGroup set to 1");
		// Alpha is set back to 1 first, so the labels show for the full period even if they were
		// hidden earlier.
		canvasGroup.alpha = 1;
		yield return new WaitForSeconds (showPeriow);
		
		// Hide version.
		UnifyDebugger.Log ("UIPErsistent : canvasGroup set to zero");
		UnifyDebugger.Log ("UIPErsistent : versionBakcground set to disable");
		canvasGroup.alpha = 0;
	}

}
