/*
 * Template 3D view object that declares its event and action names to the base manager. It logs
 * each action and collider tap, and raises "Just Started" on Start.
 */
using System;
using UnityEngine;

public class Template3DViewObject : ThreeDViewObjectManager {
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

    // Each method pairs with the name at the same index in actionNames, so both arrays must keep
    // the same length and order.
    actionMethods = new SimpleAction[] {
      MyMethod1,
      MyMethod2,
      MyMethodN
    };
  }

  public void MyMethod1() {
    Debug.Log("Firing action \"" + "My Action 1" + "\"");
  }

  public void MyMethod2() {
    Debug.Log("Firing action \"" + "My Action 2" + "\"");
  }

  public void MyMethodN() {
    Debug.Log("Firing action \"" + "My Action N" + "\"");
  }

  public override void OnTapCollider(string colliderName) {
    Debug.Log(string.Format("Tap on collider \"{0}\"", colliderName));
  }

  void Start() {
    RaiseEvent("Just Started");
  }

  void Update() {
  }
}
