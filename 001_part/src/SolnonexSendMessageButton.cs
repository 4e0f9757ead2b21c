/*
 * Forwards each button activation as a Unity message named by message, with parameter as its
 * argument, to target or, when target is null, up this object's hierarchy. It is sent at once, or
 * after delay seconds counted down in Update.
 */
using UnityEngine;

/// <summary>
/// Auxiliar component of SolnonexButtonBase used to send messages to other components
/// </summary>
[AddComponentMenu("Scripts/New Touch System/Buttons/Solnonex Send Message Button")]
public class SolnonexSendMessageButton : SolnonexButtonBase
{
  public SendMessageOptions Options;
  public GameObject target;
  public string message;
  public float delay;
  public string parameter;


  float elapsed;

  protected override void OnActivation()
  {
    if (this.delay <= 0)
      Action();
    else
      if (this.elapsed <= 0)
        this.elapsed = this.delay;
  }

  void Update()
  {
    if (elapsed > 0)
    {
      elapsed -= Time.deltaTime;
      if (elapsed < 0)
        Action();
    }
  }

  void Action()
  {
    // A message that is empty or only whitespace sends nothing.
    if (this.message.Trim() != string.Empty)
    {
      if (this.target != null)
        this.target.SendMessage(message, parameter, Options);
      else
        this.SendMessageUpwards(message, parameter, Options);
    }
  }
}
