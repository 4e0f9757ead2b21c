/*
 * Template external module that declares named events and actions and exposes a placeholder
 * property. It reports its size through rectSize, which reads and writes the public moduleSize
 * field. The instantiate, visibility and touch hooks are empty overrides. Start raises "Just
 * Started" both by name and through the attributed event's delegate.
 */
using System;
using UnityEngine;

public class TemplateExternalModule : BaseExternalModule {
  [SuperTriggerEvent("Just Started", "Description for <b>Just Started</b> event.")]
  public event EventHandler<EventArgs> justStartedEvent {
    add { justStartedInvoker += value; }
    remove { justStartedInvoker -= value; }
  } private EventHandler<EventArgs> justStartedInvoker;

  public int sampleInteger;
  public float sampleSingle;
  public string sampleString;
  /// <summary>
  /// Defaults to 512 by 512, which rectSize returns until something assigns it.
  /// </summary>
  public Vector2 moduleSize = new Vector2(512, 512);

  public override void GetEvents(out string[] eventNames) {
    eventNames = new string[] {
      "My Event 1",
      "My Event 2",
      "My Event N",
      "Just Started"
    };
  }

  public override void GetActions(out string[] actionNames, out Action[] actionMethods) {
    actionNames = new string[] {
      "My Action 1",
      "My Action 2",
      "My Action N"
    };

    // Uses System.Action rather than SimpleAction, and each entry pairs by index with actionNames
    // above.
    actionMethods = new Action[] {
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

  [SuperTriggerProperty("Sample Value", "Description for <b>Sample Value</b> property.")]
  public float sampleValue {
    get { return 0f; }
  }

  /// <summary>
  /// The getter and setter share moduleSize, so setting rectSize also changes that public field.
  /// </summary>
  public override Vector2 rectSize {
    get { return moduleSize; }
    set { moduleSize = value; }
  }

  public override void OnInstantiate() {
  }

  public override void SetVisible(bool isVisible) {
  }

  public override void SetTouchable(bool isTouchable) {
  }

  void Start() {
    RaiseEvent("Just Started");
    RaiseEvent(justStartedInvoker);
  }

  void Update() {
  }
}
