/*
 * Static hub for app-wide triggers. It holds string names for page and progress events and two
 * static events, one for login success and one for GPS status changes. A lazily built list
 * collects the string names. Each On method forwards to subscribers only when the sender's exact
 * runtime type is the expected controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SystemEvents : MonoBehaviour {
  public static readonly string evPageOpened = "Page Opened";
  public static readonly string evPageClosed = "Page Closed";
  public static readonly string evProgressGroupsCompleted = "Progress Groups Completed";
  public static readonly string evProgressChanged = "Progress Updated";

  /// <summary>
  /// The explicit accessors store handlers in the protected static field that OnLoginSucceeded
  /// invokes.
  /// </summary>
  [SuperTriggerEvent("Login Succeeded Event", "Triggers when the login has suceeded.")]
  public static event EventHandler<EventArgs> loginSucceededEvent {
    add { loginSucceededInvoker += value; }
    remove { loginSucceededInvoker -= value; }
  } protected static EventHandler<EventArgs> loginSucceededInvoker;

  [SuperTriggerEvent("GPS Service Status Changed", "Triggers when the GPS service status changes.")]
  public static event EventHandler<EventArgs> gpsServiceStatusChangedEvent {
    add { gpsServiceStatusChangedInvoker += value; }
    remove { gpsServiceStatusChangedInvoker -= value; }
  } protected static EventHandler<EventArgs> gpsServiceStatusChangedInvoker;

  [SerializeField] private static List<string> _eventsList;
  public static List<string> eventsList {
    get {
      // The list is built on first access and the same instance is returned afterwards, so any
      // caller that edits it changes it for all callers.
      if (_eventsList == null) {
        _eventsList = new List<string> {
          evPageOpened,
          evPageClosed,
          evProgressGroupsCompleted,
          evProgressChanged
        };
      }

      return _eventsList;
    }
  }

  public static void OnLoginSucceeded(object sender, EventArgs args) {
    if (loginSucceededInvoker != null) {
      // An exact type match rejects subclasses as well. Sender must not be null. With no
      // subscribers, both the check and the warning are skipped.
      if(sender.GetType() == typeof(LoginController)) {
        loginSucceededInvoker(sender, args);
      } else {
        UnifyDebugger.LogWarning("Unauthorized trigger call");
      }
    } 
  }

  public static void OnGPSServiceStatusChanged(object sender, EventArgs args) {
    if (gpsServiceStatusChangedInvoker != null) {
      if(sender.GetType() == typeof(GPSServiceController)) {
        gpsServiceStatusChangedInvoker(sender, args);
      } else {
        UnifyDebugger.LogWarning("Unauthorized trigger call");
      }
    } 
  }
}
