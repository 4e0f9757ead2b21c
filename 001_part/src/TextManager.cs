/*
 * Keeps translations in static state. LoadLanguage parses a .po-style TextAsset from Resources
 * into msgid-to-msgstr pairs and loads an optional font of the same name, and GetText,
 * GetDefaultFont and GetDefaultFontMat read that state. The instance is created lazily on a
 * GameObject that survives scene loads.
 */
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;

public class TextManager : MonoBehaviour {
	private static TextManager instance;
	private static System.Collections.Hashtable textTable;
	private static bool debugLang = false;
	private static Font defaultFont = null;
	
	private TextManager() {}
	
	public static void setDebug(bool flag){
		debugLang = flag;
	}
	
	private static TextManager Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("Default TextManager");
		    DontDestroyOnLoad(go);
				instance = (TextManager) go.AddComponent(typeof(TextManager));
			}
			return instance;
		}
	}

	
	public static TextManager GetInstance() {
		return Instance;
	}
	
	public static bool LoadLanguage(string filename) {


		// If filename is null, clear translation (using default language)
		if (filename == null) {
			UnifyDebugger.Log("[TextManager] loading default language.");
			textTable = null;
			return false;
		}
		
		// For example, "French" loads Languages/French.po from Resources.
		string filepath = "Languages/"+filename+".po";
		TextAsset asset = (TextAsset) Resources.Load(filepath, typeof(TextAsset));
		if (asset == null) {
			UnifyDebugger.LogError("[TextManager] " + filepath + " file not found.");
			return false;
		}
		
		if (textTable == null) {
			textTable = new System.Collections.Hashtable();
		}
		// Cleared only after the asset is found, so a failed load keeps the previous table, while
		// a successful load replaces it entirely.
		textTable.Clear();
		
		StringReader reader = new StringReader(asset.text);
		
		string id = null;
		string str = null;
		string line;
		
		int lineNumber = 0;
		
		// Each line may set id or str. Once both are set, the pair is stored and both are reset.
		// Only single-line quoted values are read, and a second msgid before its msgstr is logged
		// and then overwrites the first.
		while ((line = reader.ReadLine()) != null) {
			lineNumber++;
			
			Regex rgm = new Regex("^msgid\\s*\"(.*)\"", RegexOptions.IgnoreCase);
			Match match = rgm.Match(line);
			if (match.Success) {
				if (id != null) {
					UnifyDebugger.LogError("msgid Error reading [" + filepath + "] on line " + lineNumber + ":" + id);
				}
				id = match.Groups[1].Value;
			} else {
				rgm = new Regex("^msgstr\\s*\"(.*)\"", RegexOptions.IgnoreCase);
				match = rgm.Match(line);
				if (match.Success) {
					if (str != null) {
						UnifyDebugger.LogError("msgstr Error reading [" + filepath + "] on line " + lineNumber);
					}
					str = match.Groups[1].Value;
				}
			}
			
			if (id != null && str != null) {
				try {
				  // Hashtable.Add throws on a duplicate id, which is swallowed, so the first
				  // translation of an id wins.
				  textTable.Add(id, str);
				} catch (System.ArgumentException) {
				}
				str = null;
				id = null;
			} else if (id == null && str != null) {
				UnifyDebugger.LogError("Order Error reading [" + filepath + "] on line " + lineNumber);
				str = null;
			}
		}
		reader.Close();

		// The font is looked up at Languages/<name>/<name>. If none exists, defaultFont becomes
		// null and the getters hand back the caller's own font and material.
		filepath = "Languages/"+filename+"/"+filename;
		TextManager.defaultFont = (Font) Resources.Load(filepath, typeof(Font));
		return true;
	}


	public static Font GetDefaultFont(Font current){
		if(defaultFont != null){
          return defaultFont;
		}
		return current;
	}

	public static Material GetDefaultFontMat(Material current){
		if(defaultFont != null){
	      // Copies the caller's "Text Color" onto the font's material so the existing colour
	      // carries over.
	      if(defaultFont.material.HasProperty("Text Color"))defaultFont.material.SetColor("Text Color", current.GetColor("Text Color"));
          return defaultFont.material;
		}
		return current;
	}



	public static string GetText(string key) {
		if (debugLang) {
			// Debug mode returns one "M" per four key characters, rounded up. For example, a
			// 10-character key gives "MMM".
			return new string('M',Mathf.CeilToInt(key.Length/4.0f));
		}
		
		if (key != null && textTable != null && textTable.ContainsKey(key)) {
			string value = (string) textTable[key];
			// An empty translation falls back to the key itself.
			if(value.Length > 0) {
				key = value;
			}
		}
		// Literal backslash-n sequences become real newlines in both translated and untranslated
		// text.
		key = key.Replace("\\n", "\n");
		return key;
	}
}
