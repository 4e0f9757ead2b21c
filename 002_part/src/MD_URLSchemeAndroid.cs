using UnityEngine;

/// <summary>
/// Android wrapper for URL scheme.
/// </summary>
public class MD_URLSchemeAndroid {
	
	/// <summary>
	/// Parent Android class.
	/// </summary>
	private AndroidJavaClass _class = new AndroidJavaClass ("br.com.muvedigital.schemeplugin.URLSchemePlugin");
	
	public string getURLSchemeParameters()
	{
		// The static Java call returns the scheme string received by the Android plugin.
		string parameters = _class.CallStatic<string> ("getURLScheme");
		return parameters;
	}
}
