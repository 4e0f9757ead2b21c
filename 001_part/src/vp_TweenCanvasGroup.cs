using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the CanvasGroup of a master page element in when it is enabled; disabling it stops the
/// fade and leaves the element shown.
/// </summary>
public class vp_TweenCanvasGroup : MonoBehaviour
{
	public float duration = 0.5f;

	void OnEnable()
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		if (group != null)
		{
			StartCoroutine(FadeIn(group));
		}
	}

	public void OnDisable()
	{
		StopAllCoroutines();
		CanvasGroup group = GetComponent<CanvasGroup>();
		if (group != null)
		{
			group.alpha = 1f;
		}
	}

	IEnumerator FadeIn(CanvasGroup group)
	{
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			group.alpha = t / duration;
			yield return null;
		}
		group.alpha = 1f;
	}
}
