using UnityEngine;

/// <summary>
/// Auxiliar component of SolnonexButtonBase to play sounds when button is activated
/// </summary>
[AddComponentMenu("Scripts/New Touch System/Buttons/Solnonex Sound Button")]
public class SolnonexSoundButton : SolnonexButtonBase {
  public AudioClip sound;

  AudioSource audioSource;

  protected override void OnActivation()
  {
    if (enabled)
    {
      // The AudioSource is created once, on the first activation. The clip is set only then, so
      // later changes to sound are not picked up.
      if (audioSource == null)
      {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.clip = sound;
      }
      audioSource.Play();
    }
  }
}
