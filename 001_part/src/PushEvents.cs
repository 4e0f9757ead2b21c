using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class forces the instantiation of events sent by Push Manager
/// to MessageReceiver.
/// It must be handled this way, because PushWoosh Plugin is not an
/// MonoBehavior anymore.
/// It is NOT a singleton.
/// </summary>
public class PushEvents : MonoBehaviour
{
    /// <summary>
    /// Payload as string pairs, read by MessageReceiver through keys such as contenttype and
    /// content.
    /// </summary>
    public delegate void PushReceivedEvent(Dictionary<string, string> userInfo);

    public delegate void PushRegisterEvent(string key, string deviceId);
    /// <summary>
    /// Static events: subscribers must remove their handlers or they keep being called.
    /// </summary>
    public static event PushReceivedEvent onPushReceivedWithApplicationClosedEvent;
    public static event PushReceivedEvent onPushReceivedWithApplicationOpenedEvent;

    public static event PushRegisterEvent onPushRegisterEvent;

    public static void OnPushRegisterEventTrigger(string key, string deviceId)
    {
        // With no subscribers the notification is simply dropped; the null check keeps the call
        // from throwing.
        if(onPushRegisterEvent != null)
            onPushRegisterEvent(key, deviceId);
    }

    public static void OnPushReceivedWithApplicationClosedEventTrigger(Dictionary<string, string> userInfo)
    {
        if (onPushReceivedWithApplicationClosedEvent != null)
            onPushReceivedWithApplicationClosedEvent(userInfo);
    }

    public static void OnPushReceivedWithApplicationOpenedEventTrigger(Dictionary<string, string> userInfo)
    {
        if (onPushReceivedWithApplicationOpenedEvent != null)
            onPushReceivedWithApplicationOpenedEvent(userInfo);
    }
}
