/*
 * Connects the scene's Cardboard rig to requests raised as static events by the desktop or mobile
 * Cardboard platform class. Init finds the rig, its head and its eyes, then subscribes handlers on
 * whichever class PlatformManagerFactory.GetCardboard() turns out to be, and OnDisable removes
 * them from the class chosen by the same test. A parallax request hands over a callback that
 * Update then feeds with the head pose every frame, while other requests switch VR mode or head
 * tracking.
 */
using UnityEngine;
using System;

public class CardboardEventHandler : CardboardEventHandlerBase
{
    /// <summary>
    /// Found in the scene by Init; while it stays null, Update calls Init again every frame.
    /// </summary>
    private Cardboard cardboard;
    private CardboardHead cbHead;
    private CardboardEye[] eyeList;

    /// <summary>
    /// Set by the latest parallax request, replacing any earlier one; while null, Update sends no
    /// pose.
    /// </summary>
    private Action<Vector3, Quaternion> SetAnglesCallback;

    //rendering
    private void OnEnableVRMode(object sender, System.EventArgs args)
    {
        // Clearing each eye's target texture makes its camera draw to the screen rather than into
        // a render texture before VR mode is switched on.
        foreach (CardboardEye eye in eyeList)
            eye.cam.targetTexture = null;

        cardboard.VRModeEnabled = true;
        Cardboard.device.OnPause(false);
    }

    private void OnDisableVRMode(object sender, System.EventArgs args)
    {
        cardboard.VRModeEnabled = false;
    }
    
    //initializer
    private void OnEnable()
    {
        UnifyDebugger.Log("OnEnable CardboardEventHandler");
        Init(); 
    }
    
    public void Init()
    {
        cardboard = FindObjectOfType(typeof(Cardboard)) as Cardboard;
        
        if (cardboard != null)
        {
            UnifyDebugger.Log("CardboardEventHandler : succesfully load cardboard");

            // startOnVRMode comes from the base class and sets the initial mode.
            cardboard.VRModeEnabled = startOnVRMode;
          
            cbHead = cardboard.GetComponentInChildren<CardboardHead>();
            if (cbHead == null)
            {
                UnifyDebugger.Log("CardboardEventHandler : failed to load cbgead");
            }
            else
            {
                UnifyDebugger.Log("CardboardEventHandler : succesfully load cbgead");
            }

            // Raccogliamo gli occhi dell'oggetto trovato 
            eyeList = cardboard.GetComponentsInChildren<CardboardEye>();

            // Al momento del trigger degli eventi , queste funzioni di callback vengono eseguite 
            if (PlatformManagerFactory.GetCardboard() is PICardboard_Desktop)
            {

                // The same handlers go on the desktop class when the platform object is
                // PICardboard_Desktop and on the mobile class otherwise; OnDisable repeats this
                // test to remove them.
                PICardboard_Desktop.ApplyParametersRequest += GetCardboardHeadAngles;
                PICardboard_Desktop.DisableTrackingRequest += DisableTracking;
                PICardboard_Desktop.EnableTrackingRequest += EnableTracking;
                PICardboard_Desktop.EnableVRModeRequest += OnEnableVRMode;
                PICardboard_Desktop.DisableVRModeRequest += OnDisableVRMode;

            }
            else
            {
                
                PICardboard_Mobile.ApplyParametersRequest += GetCardboardHeadAngles;
                PICardboard_Mobile.DisableTrackingRequest += DisableTracking;
                PICardboard_Mobile.EnableTrackingRequest += EnableTracking;
                PICardboard_Mobile.EnableVRModeRequest += OnEnableVRMode;
                PICardboard_Mobile.DisableVRModeRequest += OnDisableVRMode;
            }
        }
        else 
            UnifyDebugger.Log("CardboardEventHandler : failed to load cardboard");
    }
    
    /// <summary>
    /// Every request handler is unsubscribed, so a destroyed rig is not called again.
    /// </summary>
    private void OnDisable()
    {
        if (PlatformManagerFactory.GetCardboard() is PICardboard_Desktop)
        {
            PICardboard_Desktop.ApplyParametersRequest -= GetCardboardHeadAngles;
            PICardboard_Desktop.DisableTrackingRequest -= DisableTracking;
            PICardboard_Desktop.EnableTrackingRequest -= EnableTracking;
            PICardboard_Desktop.EnableVRModeRequest -= OnEnableVRMode;
            PICardboard_Desktop.DisableVRModeRequest -= OnDisableVRMode;
        }
        else
        {
            PICardboard_Mobile.ApplyParametersRequest -= GetCardboardHeadAngles;
            PICardboard_Mobile.DisableTrackingRequest -= DisableTracking;
            PICardboard_Mobile.EnableTrackingRequest -= EnableTracking;
            PICardboard_Mobile.EnableVRModeRequest -= OnEnableVRMode;
            PICardboard_Mobile.DisableVRModeRequest -= OnDisableVRMode;
        }
    }


    private void GetCardboardHeadAngles(object sender, ParallaxEventArgs args)
    {
        SetAnglesCallback = args.parallaxCallback;
    }

    private void Update()
    {
        // Si chiama SetAnglesCallback
        if (SetAnglesCallback != null)
        {
            // The Euler angles are reordered as yaw, pitch, roll: orientation angles of (10, 30,
            // 0) degrees become the vector (30, 10, 0), passed alongside the unchanged quaternion.
            Vector3 HeadRotation = new Vector3(
                                Cardboard.SDK.HeadPose.Orientation.eulerAngles.y,
                                Cardboard.SDK.HeadPose.Orientation.eulerAngles.x,
                                Cardboard.SDK.HeadPose.Orientation.eulerAngles.z);

            Quaternion HeadOrientation = Cardboard.SDK.HeadPose.Orientation;
            SetAnglesCallback(HeadRotation, HeadOrientation); 
            
        }
        // Checked after the callback, so a rig that was missing at enable time or has since been
        // destroyed is looked up again.
        if (cardboard == null)
        {
            UnifyDebugger.Log("CardboardEventHandler.cardboard null");
            Init();
        }
    }

    public void DisableTracking(object sender, System.EventArgs args)
    {
        // Turns off both rotation and position tracking on the head found by Init; EnableTracking
        // turns both back on.
        cbHead.trackRotation = false;
        cbHead.trackPosition = false;
    }

    public void EnableTracking(object sender, System.EventArgs args)
    {
        cbHead.trackRotation = true;
        cbHead.trackPosition = true;
    }

    


}
