/*
 * Implements the URL scheme call by always returning an empty string.
 */
using UnityEngine;

public class PIURLScheme_Desktop : PIURLScheme
{
	public override string GetURLSchemeParameters()
	{
		return string.Empty;
	}
}
