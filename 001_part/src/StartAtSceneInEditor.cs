/*
 * Only in the editor, the first Awake of any instance loads a scene, by name when SceneName is
 * non-empty, otherwise by index.
 */
using UnityEngine;

public class StartAtSceneInEditor : MonoBehaviour {
	public int SceneIndex;
	public string SceneName = string.Empty;
	/// <summary>
	/// Static, so it stays true across scene loads and later instances do nothing.
	/// </summary>
	static bool running = false;

	void Awake() {
		if (!Application.isEditor)
			return;

		if (running)
			return;
		
		running = true;
		if (SceneName != string.Empty) {
			Application.LoadLevel (SceneName);
		} else {
			Application.LoadLevel (SceneIndex);
		}
	}
}
