/*
 * At Start, replaces the renderer's main texture with a Resources texture at "Languages/" plus the
 * static language plus the current texture's name, if a language is set and that resource exists.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class TextureLang : MonoBehaviour {

	public static string language;

	/// <summary>
	/// The language is static, so it affects only components whose Start runs after this call.
	/// </summary>
	public static void setLanguage(string lang) {
		language = lang;
	}

	void Start () {
		if (language != null) {
			Texture2D currentTexture = GetComponent<Renderer>().material.mainTexture as Texture2D;
			if (currentTexture != null) {
				string langPath = "Languages/" + language + "/" + currentTexture.name;
				Texture newTexture = Resources.Load(langPath, typeof(Texture)) as Texture;
				if (newTexture != null) {
					GetComponent<Renderer>().material.mainTexture = newTexture;
				}
			}
		}
	}
}
