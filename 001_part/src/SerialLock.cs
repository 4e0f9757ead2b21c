/*
 * Shows an invalid-serial notice with a support contact line and quits on Escape, staying disabled
 * until other code enables it.
 */
using UnityEngine;

public class SerialLock : MonoBehaviour {
    public void Start () {
        enabled = false;
    }

    public void Update () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    public void OnGUI () {
        GUILayout.Label (TextManager.GetText("Invalid serial key"));
        GUILayout.Label ("Entre em contato com suporte@support.example");
    }
}
