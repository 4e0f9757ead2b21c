using UnityEngine;

/// <summary>
/// Wrapper for games not running on settled mobile platforms.
/// Returns an empty string.
/// </summary>
public class MD_URLSchemeOther
{
		public MD_URLSchemeOther ()
		{
		}

		public string getURLSchemeParameters ()
		{
				// With no platform plugin there is no link input, so parsing is skipped.
				return string.Empty;
		}
}
