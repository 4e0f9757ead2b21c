using UnityEngine;

/// <summary>
/// The sound of a master page element.
/// </summary>
public class AudioElementHandler : MonoBehaviour
{
	public void Stop()
	{
		foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true))
		{
			source.Stop();
		}
	}
}
