using UnityEngine;

/// <summary>
/// Virtual of the interface to get the parameters and URL scheme.
/// </summary>
public class MD_URLScheme {

	/// <summary>
	/// This wrapper always uses the non-mobile implementation, whatever the platform.
	/// </summary>
	MD_URLSchemeOther wrapper = new MD_URLSchemeOther();

	/// <summary>
	/// Gets the URL scheme parameters.
	/// </summary>
	/// <returns>The URL scheme parameters.</returns>
	public string getURLSchemeParameters() {
		// Returns whatever the wrapper returns; with the wrapper above, that is always empty.
		string parameters = wrapper.getURLSchemeParameters();
		return parameters;
	}
}
