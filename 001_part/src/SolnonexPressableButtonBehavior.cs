using UnityEngine;

/// <summary>
/// Auxiliar script to SolnonexButtonBase used to change button's material when being
/// pressed for a time specified by UnpressDelay
/// </summary>
[AddComponentMenu("Scripts/New Touch System/Buttons/Solnonex Pressable Button Behavior")]
public class SolnonexPressableButtonBehavior : SolnonexButtonBase
{
  public Material MaterialNormal;
  public Material MaterialPressed;
  public float UnpressDelay = 0.13f;


  float delay = 0;
  protected override void Update()
  {
    base.Update();
    // After activation the pressed material stays for UnpressDelay seconds; 0.13 s is about 8
    // frames at 60 fps.
    if (this.delay > 0)
    {
      this.delay -= Time.deltaTime;
      if (this.delay < 0)
      {
        this.delay = 0;
        // sharedMaterial swaps the asset reference without creating a per-object copy.
        GetComponent<Renderer>().sharedMaterial = MaterialNormal;
      }
    }
  }

  protected override void OnActivation()
  {
    this.delay = UnpressDelay;
    // Re-activating while pressed only restarts the timer.
    if (GetComponent<Renderer>().sharedMaterial != MaterialPressed)
    {
      GetComponent<Renderer>().sharedMaterial = MaterialPressed;
    }
  }
}
