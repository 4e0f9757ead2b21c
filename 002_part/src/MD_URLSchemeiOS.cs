using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// iOS wrapper for URL scheme.
/// </summary>
public class MD_URLSchemeiOS
{

	/// <summary>
	/// iOS Plugin function.
	/// </summary>
	[DllImport("__Internal")]
	private static extern string _getURLScheme();

		public string getURLSchemeParameters ()
		{
			// Calls into the native iOS plugin, which is linked statically, hence the "__Internal"
			// import.
			string parameters = _getURLScheme();
			return parameters;
		}
}
