/*
 * Global static page aspect ratios and orientation flag; they default to zero and false.
 */
using UnityEngine;

public static class PageUtil {

	public static float m_sVPageAspect;
	public static float m_sHPageAspect;
	
	public static bool m_sSelectedVertical;
	
}
