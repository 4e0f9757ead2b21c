/*
 * Declares one abstract call that returns URL scheme parameters as a string.
 */
using UnityEngine;

public abstract class PIURLScheme
{
	public abstract string GetURLSchemeParameters();
}
