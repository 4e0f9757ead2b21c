/*
 * Template container object that exposes events, actions and a property in two ways: through the
 * GetEvents and GetActions name lists, and through SuperTrigger attributes. Touch callbacks log
 * the normalized window point. Start raises "Just Started" twice, once by name and once through
 * the attributed event's delegate.
 */
using System;
using UnityEngine;

public class TemplateContainerObject : ContainerObjectManager {
  /// <summary>
  /// Subscriptions are stored in the private justStartedInvoker field, which Start hands to
  /// RaiseEvent.
  /// </summary>
  [SuperTriggerEvent("Just Started", "Description for <b>Just Started</b> event.")]
  public event EventHandler<EventArgs> justStartedEvent {
    add { justStartedInvoker += value; }
    remove { justStartedInvoker -= value; }
  } private EventHandler<EventArgs> justStartedInvoker;

  public override void GetEvents(out string[] eventNames) {
    eventNames = new string[] {
      "My Event 1",
      "My Event 2",
      "My Event N",
      "Just Started"
    };
  }

  public override void GetActions(out string[] actionNames, out SimpleAction[] actionMethods) {
    actionNames = new string[] {
      "My Action 1",
      "My Action 2",
      "My Action N"
    };

    // Paired by index with actionNames, so "My Action 2" maps to MyMethod2.
    actionMethods = new SimpleAction[] {
      MyMethod1,
      MyMethod2,
      MyMethodN
    };
  }

  [SuperTriggerAction("My Action 1", "Description for <b>My Action 1</b> action.")]
  public void MyMethod1() {
    Debug.Log( string.Format("Firing action \"{0}\"", "My Action 1" ));
  }

  [SuperTriggerAction("My Action 2", "Description for <b>My Action 2</b> action.")]
  public void MyMethod2() {
    Debug.Log( string.Format("Firing action \"{0}\"", "My Action 2" ));
  }

  [SuperTriggerAction("My Action N", "Description for <b>My Action N</b> action.")]
  public void MyMethodN() {
    Debug.Log( string.Format("Firing action \"{0}\"", "My Action N" ));
  }

  /// <summary>
  /// Placeholder property that always reads 0.
  /// </summary>
  [SuperTriggerProperty("Sample Value", "Description for <b>Sample Value</b> property.")]
  public float sampleValue {
    get { return 0f; }
  }

  public override void OnTouchBegan(Vector2 normalizedWindowPoint) {
    // "F4" prints each component to four decimals, so (0.5, 0.25) is logged as (0.5000, 0.2500).
    Debug.Log( string.Format("Touch began on point (x, y) = {0}", normalizedWindowPoint.ToString("F4") ));
  }

  public override void OnTouchMoved(Vector2 normalizedWindowPoint) {
    Debug.Log( string.Format("Touch moved to point (x, y) = {0}", normalizedWindowPoint.ToString("F4") ));
  }

  public override void OnTouchEnded(Vector2 normalizedWindowPoint) {
    Debug.Log( string.Format("Touch ended on point (x, y) = {0}", normalizedWindowPoint.ToString("F4") ));
  }

  void Start() {
    RaiseEvent("Just Started");
    // Passing the backing delegate reaches handlers added through justStartedEvent, separately
    // from the name-based raise above.
    RaiseEvent(justStartedInvoker);
  }

  void Update() {
  }
}
