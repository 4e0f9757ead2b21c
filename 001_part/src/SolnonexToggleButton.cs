using UnityEngine;

/// <summary>
/// Auxiliar component of SolnonexButtonBase used to switch between determined states
/// for a button. Unlike a checkbutton is not limited to two states but many as
/// specified in Modes list. Changing materials when button is pressed is
/// also implemented within
/// </summary>
[AddComponentMenu("Scripts/New Touch System/Buttons/Solnonex Toggle Button")]
[RequireComponent(typeof(Renderer))]
public class SolnonexToggleButton : SolnonexButtonBase
{

  [System.Serializable]
  public class SolnonexToggleButtonInformation
  {
    public int ReturnCode;
    public Material MaterialButtonUp;
    public Material MaterialButtonDown;
  }

  [SerializeField]
  protected SolnonexToggleButtonInformation[] Modes;

  public int CurrentCode
  {
    // Needs at least one mode; with an empty Modes array this index is out of range.
    get { return this.Modes[current_mode].ReturnCode; }
  }

  int current_mode = 0;
  float delay = 0;
  public float UnpressDelay = 0.13f;

  protected override void Start()
  {
    base.Start();

    for (int i = 0; i < Modes.Length; i++)
    {
      if (this.Modes[i].MaterialButtonUp == null || this.Modes[i].MaterialButtonDown == null)
        UnifyDebugger.LogError("Error [SolnonexTouchController]: one or more " +
          "buttons materials have not been set.", this.gameObject);
      // Only mode 0's up material is applied at start. Using .material gives this renderer its own
      // copy of the material.
      if (i == 0)
        GetComponent<Renderer>().material = this.Modes[i].MaterialButtonUp;
    }
  }

  protected override void Update()
  {
    base.Update();
    if (this.delay > 0)
    {
      this.delay -= Time.deltaTime;
      if (this.delay < 0)
      {
        this.delay = 0;
        // The mode advances only when the unpress delay expires and wraps to 0 after the last one;
        // e.g. with 3 modes it goes 0, 1, 2, 0.
        this.current_mode++;
        if (this.current_mode >= this.Modes.Length)
          this.current_mode = 0;
        if (this.Modes.Length > 0)
          GetComponent<Renderer>().material = this.Modes[this.current_mode].MaterialButtonUp;
      }
    }
  }

  protected override void OnActivation()
  {
    // Shows the down material of the current mode. The mode itself changes only after the delay
    // runs out.
    this.delay = UnpressDelay;
    if (this.Modes.Length > 0)
      GetComponent<Renderer>().material = this.Modes[this.current_mode].MaterialButtonDown;
  }
}
