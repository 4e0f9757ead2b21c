/*
 * Turns per-finger callbacks from the SolnonexTouchableObject base into button events. Begin, move
 * and end callbacks keep a finger count, a pressed flag and a slide distance, and the Activation
 * mode decides which callback raises Activate. TouchBegin and TouchEnd are raised on every begin
 * and end. Subclasses react to an activation by overriding OnActivation.
 */
using UnityEngine;
using System;


/// <summary>
/// Objects using this component can process touch events. At
/// SolnonexTouchController, touched objects are sended by layer and camera marker
/// </summary>
[AddComponentMenu("Scripts/New Touch System/Buttons/Solnonex Button Base")]
public class SolnonexButtonBase : SolnonexTouchableObject
{
  /// <summary>
  /// Returned by the begin, moved and end callbacks as their result; the end-outside callback
  /// returns false instead.
  /// </summary>
  public bool ConsumeTouches = true;
  public enum ButtonActivation { OnTouchBegin, OnTouchEnd, OnTouchBeginAndThenEnd, OnTouchBeginAndThenEndWithoutSlide };
  public ButtonActivation Activation;
  /// <summary>
  /// Upper limit on the summed x and y movement between begin and end in
  /// OnTouchBeginAndThenEndWithoutSlide mode.
  /// </summary>
  public float SlideTolerance;
  /// <summary>
  /// Sum of absolute x and y deltas since the last begin; deltas (3,-4) then (1,0) give 8, which
  /// passes a SlideTolerance of 10 but fails one of 5.
  /// </summary>
  private float slide_accumulated = 0.0f;

  //for Activation OnTouchBeginAndThenEnd and ...WithoutSlide
  bool pressed = false;

  private EventHandler<EventArgs> activateInvoker;
  private EventHandler<EventArgs> touchBeginInvoker;
  private EventHandler<EventArgs> touchEndInvoker;

  /// <summary>
  /// Fingers currently down on this button, so OnTouchBegin and OnTouchEnd modes activate once per
  /// multi-finger press.
  /// </summary>
  int fingers = 0;

  public bool IsFingerTouching()
  {
    return this.fingers > 0;
  }

  public event EventHandler<System.EventArgs> Activate
  {
    add { this.activateInvoker += value; }
    remove { this.activateInvoker -= value; }
  }

  public event EventHandler<System.EventArgs> TouchBegin
  {
    add { this.touchBeginInvoker += value; }
    remove { this.touchBeginInvoker -= value; }
  }

  public event EventHandler<System.EventArgs> TouchEnd
  {
    add { this.touchEndInvoker += value; }
    remove { this.touchEndInvoker -= value; }
  }

  protected virtual void Update()
  {
  }


  /// <summary>
  /// Invokes the Activate event handler
  /// </summary>
  public void ActivationInvoker()
  {
    // OnActivation still runs below when no handler is subscribed, so subclasses react either way.
    if (this.activateInvoker != null)
      this.activateInvoker(this, new System.EventArgs());

    OnActivation();
  }

  protected virtual void OnActivation(){}

  protected override bool OnTouchBegin(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
  {
    switch (Activation)
    {
      case ButtonActivation.OnTouchBegin:
        // Read before the increment below, so only the first finger of a press activates.
        if(this.fingers == 0)
          ActivationInvoker();
        break;

      case ButtonActivation.OnTouchBeginAndThenEnd:
        this.pressed = true;
        break;

      case ButtonActivation.OnTouchBeginAndThenEndWithoutSlide:
        this.pressed = true;
        this.slide_accumulated = 0.0f;
        break;
    }

    this.fingers++;
    TouchBeginInvoker();
    return ConsumeTouches;
  }

  public void TouchBeginInvoker()
  {
    if (this.touchBeginInvoker != null)
      this.touchBeginInvoker(this, new System.EventArgs());
  }

  public void TouchEndInvoker()
  {
    if (this.touchEndInvoker != null)
      this.touchEndInvoker(this, new System.EventArgs());
  }

  protected override bool OnTouchMoved(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
  {
    switch(Activation)
    {
      case ButtonActivation.OnTouchBeginAndThenEndWithoutSlide:
        this.slide_accumulated += Mathf.Abs(DeltaPosition.x) + Mathf.Abs(DeltaPosition.y);
        break;
    }

    return ConsumeTouches;
  }

  protected override bool OnTouchEnd(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
  {
    // Decremented first, so OnTouchEnd mode activates when the count reaches zero as the last
    // finger lifts.
    this.fingers--;
    switch (Activation)
    {
      case ButtonActivation.OnTouchEnd:
        if (this.fingers == 0)
          ActivationInvoker();
        break;

      case ButtonActivation.OnTouchBeginAndThenEnd:
        if (this.pressed)
        {
          ActivationInvoker();
          // In this mode pressed is cleared only when activation fires.
          this.pressed = false;
        }
        break;

      case ButtonActivation.OnTouchBeginAndThenEndWithoutSlide:
        if (this.pressed && this.slide_accumulated <= this.SlideTolerance)
        {
          ActivationInvoker();
        }
        // Cleared whether or not it fired, so a press that slid too far needs a new begin.
        this.pressed = false;
        break;
    }

    TouchEndInvoker();
    return ConsumeTouches;
  }

  protected override bool OnTouchEndOutside(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
  {
    // Drops a pending begin-then-end activation when the finger is released off the button.
    this.pressed = false;
    return false;
  }

  protected override void OnTouchCancelled(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
  {
    this.pressed = false;
  }
}
