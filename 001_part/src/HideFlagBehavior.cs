/*
 * In the editor, on Awake (also in edit mode), adds `flags1` to its GameObject and hides itself
 * from the Inspector, unless the static `isDebug` (true by default) is set, in which case it
 * clears both objects' hide flags.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HideFlagBehavior : MonoBehaviour
{
	public static bool isDebug = true;

	public HideFlags flags1;

	private void Awake()
	{
		Apply();
	}

	public void Apply()
	{
		if (Application.isEditor)
		{
			if (!isDebug)
			{
				base.gameObject.hideFlags |= flags1;
				base.hideFlags |= HideFlags.HideInInspector;
			}
			else
			{
				base.gameObject.hideFlags = HideFlags.None;
				base.hideFlags = HideFlags.None;
			}
		}
	}
}
