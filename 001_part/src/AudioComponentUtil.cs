/*
 * Unity component holding a flag and two audio component references.
 */
using UnityEngine;

public class AudioComponentUtil : MonoBehaviour {
	public bool isUI;
	public AudioComponent audioComponent;
	public UIAudioComponent uiAudioComponent;
}
