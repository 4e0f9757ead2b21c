/*
 * Holds one global static string; it is null until assigned.
 */
using UnityEngine;

public static class ContentUtil {

	public static string m_sCurrentContentPrefix;
}
