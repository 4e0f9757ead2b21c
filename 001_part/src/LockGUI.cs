/*
 * Draws a full-screen device-locked notice: a black backdrop, the lock icon, a translated title
 * and the configured lock message in a padded box, and quits the app on Escape.
 */
using UnityEngine;

public class LockGUI : MonoBehaviour {
	public Texture lockIcon;
	public Texture2D black;
	
	private string lockMessage;
	
    private void Start () {
        if (!Application.isWebPlayer) {
            lockMessage = LockController.LoadSettingsDictionary(true)["LockMessage"];
        }
        
        // A one-pixel black texture, stretched over the whole screen in OnGUI, hides whatever the
        // scene renders behind the notice.
        black = new Texture2D(1, 1);
        black.SetPixel(0, 0, Color.black);
        black.Apply();

        // Starting disabled keeps Update and OnGUI from running until other code enables this
        // component.
        enabled = false;
    }

    private void Update () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    private void OnGUI () {
		GUIStyle shortMessage = new GUIStyle(GUI.skin.label);
		shortMessage.fontSize = 24;
		shortMessage.wordWrap = true;
		shortMessage.alignment = TextAnchor.MiddleCenter;

		GUIStyle titleMessage = new GUIStyle(shortMessage);
		titleMessage.fontSize = 48;
		titleMessage.fontStyle = FontStyle.Bold;
		titleMessage.alignment = TextAnchor.MiddleCenter;
		
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), black);
		GUILayout.BeginVertical();
		GUILayout.Space(Screen.height*0.05f);
        GUILayout.Label(lockIcon, titleMessage, GUILayout.Width(Screen.width - 8));
        GUILayout.Label (TextManager.GetText("Device Locked"), titleMessage);
        GUILayout.Space(Screen.height*0.02f);
		GUILayout.BeginHorizontal();
		// On a 1000-pixel-wide screen the message box is inset 40 pixels on each side.
		GUILayout.Space(Screen.width*0.04f);
    	GUILayout.BeginVertical(GUI.skin.textArea);
    	GUILayout.Space(10);
    	GUILayout.BeginHorizontal();
    	GUILayout.Space(10);
        GUILayout.Label(lockMessage, shortMessage);
        GUILayout.Space(10);
        GUILayout.EndHorizontal();
		GUILayout.Space(Screen.height*0.01f);
    	GUILayout.EndVertical();
		GUILayout.Space(Screen.width*0.04f);
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
    }
}
