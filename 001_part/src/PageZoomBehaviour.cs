using System;
using System.Collections.Generic;
using TouchScript;
using UnityEngine;

/// <summary>
/// Lazily created singleton; its limits are read from camera and settings on first access, so later
/// changes to them are not picked up.
/// </summary>
public class PageZoomBehaviour // Uma classe para tratar o Zoom em páginas. Chama a Função de Zoom em NavController
{
    static private PageZoomBehaviour _instance;
    private TouchPoint FirstZoomTouch, SecondZoomTouch;
    private float maxDistance;
    private float currentDistance;
    private float originalSize;
    private float initialDistance;
    private float ZoomedSize, NewSize;
    private float maxZoom;
    private Vector3 StartMidPoint, CurrentMidPoint;
    private Vector3 MidPointDiff;
    private Vector3 NewCameraPos;
    private Vector3 StartCameraPos;
    private bool UnderMaxDistance, TrackingZoom;
    public bool IsZoomActive
    {
        get { return TrackingZoom || ZoomedIn; }
    }

    //used for calculating borders
    private bool ZoomedIn;
    private float ViewHSize, ViewVSize;
    private float PageHSize, PageVSize;

    public static PageZoomBehaviour instance
    {
        get
        {
            if ( _instance == null )
            {
                _instance = new PageZoomBehaviour();
                _instance.TrackingZoom = false;
                _instance.ZoomedIn = false;
                // 0.393701 converts centimeters to inches, so with 160 dpi and a 2 cm threshold
                // the pinch must spread about 126 pixels.
                _instance.maxDistance = Screen.dpi * MasterData.ZoomPinchThreshold * NavController.CmToInch; // threshold converted from centimeters to pixels
                _instance.maxZoom = MasterData.MaxZoom;

                // Screen.dpi can be 0 on some devices, which would give a zero threshold; 200
                // pixels is used instead.
                if ( _instance.maxDistance < 10 ) _instance.maxDistance = 200;

                _instance.originalSize = AppController.mainCameraInUse.orthographicSize; // We should save our camera size, to return to it later

            }
            return _instance;
        }
    }

    public void SetUnzoomed()
    {
        TrackingZoom = false;
        ZoomedIn = false;
    }

    /// <summary>
    /// Page size comes from the current page's collider; if any link in that chain is missing the
    /// touch is ignored entirely.
    /// </summary>
    public void registerTouches(IList<TouchPoint> touches)
    {
        try //added to ensure it will be set from page 1 to be executed
        {
            PageHSize = AppController.CurrentPage.PageTransform.GetComponentInChildren<PageMovementBehaviour>().GetComponent<BoxCollider> ().bounds.size.x;
            PageVSize = AppController.CurrentPage.PageTransform.GetComponentInChildren<PageMovementBehaviour>().GetComponent<BoxCollider>().bounds.size.y;

        }
        catch (System.NullReferenceException)
        {
            return;
        }
        

        if ( TouchManager.Instance.TouchesCount > 0 )
        {
            if ( TouchManager.Instance.TouchesCount == 1 || FirstZoomTouch == null )
            {
                FirstZoomTouch = ( TouchPoint )touches[0];
                StartMidPoint = AppController.mainCameraInUse.ScreenToWorldPoint(FirstZoomTouch.Position);
                StartCameraPos = AppController.mainCameraInUse.transform.localPosition;
            }
            else
            {
                // A second finger fixes the pinch baseline: distance, midpoint and camera size at
                // this moment become the reference for scaling.
                if ( TouchManager.Instance.TouchesCount == 2 || SecondZoomTouch == null )
                {
                    SecondZoomTouch = ( TouchPoint )touches[0];
                }
                initialDistance = ( FirstZoomTouch.Position - SecondZoomTouch.Position ).magnitude;
                currentDistance = initialDistance;
                StartMidPoint = AppController.mainCameraInUse.ScreenToWorldPoint(FirstZoomTouch.Position + ( SecondZoomTouch.Position - FirstZoomTouch.Position ) / 2);
                StartCameraPos = AppController.mainCameraInUse.transform.localPosition;

                if ( currentDistance < maxDistance ) UnderMaxDistance = true;
                // When already zoomed in, zoom tracking starts at once without waiting for the
                // spread to pass the threshold.
                if ( ZoomedIn )
                {
                    UnderMaxDistance = false;
                    TrackingZoom = true;
                }


                ZoomedSize = AppController.mainCameraInUse.orthographicSize;
            }
        }
    }

    /// <summary>
    /// If the first finger lifts, the second is promoted to first so a single-finger pan can
    /// continue.
    /// </summary>
    public void clearTouches(IList<TouchPoint> touches)
    {
        // if any of the Zoom touches were removed, get them out of here
        if ( TouchManager.Instance.TouchesCount == 0 )
        {
            FirstZoomTouch = null;
            SecondZoomTouch = null;
        }
        else
        {
            if ( touches.Contains( FirstZoomTouch ) )
            {
                FirstZoomTouch = null;
                if ( SecondZoomTouch != null )
                {
                    FirstZoomTouch = SecondZoomTouch;
                    SecondZoomTouch = null;
                }
            }
            if ( touches.Contains( SecondZoomTouch ) )
            {
                SecondZoomTouch = null;
                if(NavController.instance != null)NavController.instance.PreventDoubleTap();
            }
            if ( FirstZoomTouch != null && SecondZoomTouch == null )
            {
                StartMidPoint = AppController.mainCameraInUse.ScreenToWorldPoint(FirstZoomTouch.Position);
            }
        }

        // If you've zoomed out past the original size, reset back to original size
        if(AppController.mainCameraInUse.orthographicSize > originalSize)
        {
            // Only snaps back to the original size once no fingers remain, or the single remaining
            // touch has Id 0.
            if ( TouchManager.Instance.TouchesCount == 0 || 
                 ( TouchManager.Instance.TouchesCount == 1 && TouchManager.Instance.Touches[0].Id == 0 ) )
            {
                NavController.instance.ResetZoomTween(originalSize);
            }
        }


        // Reset all measuring variables
        UnderMaxDistance = false;
        TrackingZoom = false;
        // Being below the original orthographic size is what marks the page as zoomed in for later
        // panning.
        if ( AppController.mainCameraInUse.orthographicSize < originalSize ) ZoomedIn = true;

        //used for calculating borders
        ViewVSize = AppController.mainCameraInUse.orthographicSize * 2;
        // This width omits the factor 2 used in touchesMoved, giving half the view width here;
        // touchesMoved recomputes before clamping.
        ViewHSize = AppController.mainCameraInUse.orthographicSize * Screen.width / Screen.height;
    }

    public void touchesMoved(IList<TouchPoint> touches)
    {

        // If both touches are active, then we're in side Zoom mode
        if ( FirstZoomTouch != null && SecondZoomTouch != null )
        {
            // Update distance between touches
            currentDistance = ( FirstZoomTouch.Position - SecondZoomTouch.Position ).magnitude;
            // Zoom only engages after fingers that began closer than the threshold spread past it,
            // which keeps small two-finger gestures from zooming.
            if ( UnderMaxDistance && currentDistance > maxDistance )
            {
                TrackingZoom = true;
                UnderMaxDistance = false;
                if(NavController.instance != null)NavController.instance.PreventDoubleTap();
            }

            if ( TrackingZoom )
            {
                // We are in Zoom-tracking mode. Determine size we need to be and set it.
                NewSize = ZoomedSize / ( currentDistance / initialDistance );

                // If we're expaning to a non-sensical value, stop zooming and center the camera
                if ( NewSize > originalSize * 1.15f )
                {
                    AppController.mainCameraInUse.orthographicSize = originalSize * 1.15f;
                    AppController.mainCameraInUse.transform.localPosition = new Vector3( 0, 0, AppController.mainCameraInUse.transform.localPosition.z );
                    ZoomedIn = false;

                }
                else
                {
                    // Our Zoom is within limits - let it zoom

                    // Check if it is under the minimal size, if so, limit value
                    if (NewSize < originalSize / maxZoom)
                    {
                        AppController.mainCameraInUse.orthographicSize = originalSize / maxZoom;
                    }
                    else
                    {
                        AppController.mainCameraInUse.orthographicSize = NewSize;

                    }

                    // Move camera to center point between fingers
                    CurrentMidPoint = AppController.mainCameraInUse.ScreenToWorldPoint( FirstZoomTouch.Position + ( SecondZoomTouch.Position - FirstZoomTouch.Position ) / 2 );
                    // Subtracting the world-space shift of the midpoint keeps the content under
                    // the fingers in place.
                    MidPointDiff = CurrentMidPoint - StartMidPoint;
                    MidPointDiff.z = 0;
                    NewCameraPos = AppController.mainCameraInUse.transform.localPosition - MidPointDiff;
                    NewCameraPos.z = StartCameraPos.z;

                    // Calculate borders using view dimensions and page dimensions
                    ViewVSize = AppController.mainCameraInUse.orthographicSize * 2;
                    ViewHSize = AppController.mainCameraInUse.orthographicSize * 2 * Screen.width / Screen.height;


                    // Check if the Width of the view is the same as the page (Assuming 0,0 center)
                    if ( ViewHSize > PageHSize )
                    {
                        NewCameraPos.x = 0;
                    }
                    else
                    {
                        //Only if the Width of the view is smaller than the page
                        // Check Right Size
                        if ( NewCameraPos.x + ViewHSize / 2 > PageHSize / 2 ) NewCameraPos.x -= ( NewCameraPos.x + ViewHSize / 2 - PageHSize / 2 );

                        // Check Left Size
                        if ( NewCameraPos.x - ViewHSize / 2 < -1 * ( PageHSize / 2 ) ) NewCameraPos.x -= ( NewCameraPos.x - ViewHSize / 2 + PageHSize / 2 );
                    }

                    // Check if the Height of the view is the same as the page (Assuming 0,0 center)
                    if ( ViewVSize > PageVSize )
                    {
                        NewCameraPos.y = 0;
                    }
                    else
                    {
                        //Only if the Height of the view is smaller than the page
                        // Check Top Size
                        if ( NewCameraPos.y + ViewVSize / 2 > PageVSize / 2 ) NewCameraPos.y -= ( NewCameraPos.y + ViewVSize / 2 - PageVSize / 2 );

                        // Check Bottom Size
                        if ( NewCameraPos.y - ViewVSize / 2 < -1 * ( PageVSize / 2 ) ) NewCameraPos.y -= ( NewCameraPos.y - ViewVSize / 2 + PageVSize / 2 );
                    }

                    AppController.mainCameraInUse.transform.localPosition = NewCameraPos;
                }
            }

        }


        //If currently it only has the First Touch,
        if ( FirstZoomTouch != null && SecondZoomTouch == null )
        {
            //DRAG IMAGE HERE
            if ( ZoomedIn )
            {


                CurrentMidPoint = AppController.mainCameraInUse.ScreenToWorldPoint( FirstZoomTouch.Position );
                MidPointDiff = CurrentMidPoint - StartMidPoint;
                MidPointDiff.z = 0;
                NewCameraPos = AppController.mainCameraInUse.transform.localPosition - MidPointDiff;
                NewCameraPos.z = StartCameraPos.z;

                // Calculate borders using view dimensions and page dimensions
                ViewVSize = AppController.mainCameraInUse.orthographicSize * 2;
                ViewHSize = AppController.mainCameraInUse.orthographicSize * 2 * Screen.width / Screen.height;


                // Check if the Width of the view is the same as the page (Assuming 0,0 center)
                if ( ViewHSize > PageHSize )
                {
                    NewCameraPos.x = 0;
                }
                else
                {
                    //Only if the Width of the view is smaller than the page
                    // Check Right Size
                    if ( NewCameraPos.x + ViewHSize / 2 > PageHSize / 2 ) NewCameraPos.x -= ( NewCameraPos.x + ViewHSize / 2 - PageHSize / 2 );

                    // Check Left Size
                    if ( NewCameraPos.x - ViewHSize / 2 < -1 * ( PageHSize / 2 ) ) NewCameraPos.x -= ( NewCameraPos.x - ViewHSize / 2 + PageHSize / 2 );
                }

                // Check if the Height of the view is the same as the page (Assuming 0,0 center)
                if ( ViewVSize > PageVSize )
                {
                    NewCameraPos.y = 0;
                }
                else
                {
                    //Only if the Height of the view is smaller than the page
                    // Check Top Size
                    if ( NewCameraPos.y + ViewVSize / 2 > PageVSize / 2 ) NewCameraPos.y -= ( NewCameraPos.y + ViewVSize / 2 - PageVSize / 2 );

                    // Check Bottom Size
                    if ( NewCameraPos.y - ViewVSize / 2 < -1 * ( PageVSize / 2 ) ) NewCameraPos.y -= ( NewCameraPos.y - ViewVSize / 2 + PageVSize / 2 );
                }

                AppController.mainCameraInUse.transform.localPosition = NewCameraPos;
            }
        }

    }

    public void resetZoom ()
    {
        NavController.instance.ResetZoomTween(originalSize);
        NavController.instance.SetCameraPanTween(new Vector3(0, 0, AppController.mainCameraInUse.transform.localPosition.z));
        ZoomedIn = false;
        TrackingZoom = false;
        UnderMaxDistance = false;

    }

    public void applyZoom ( Vector2 touchPosition )
    {
        // Zoom In!
        Vector3 touchPositionWorld = AppController.mainCameraInUse.ScreenToWorldPoint( touchPosition );

        // Double-tap target size is floored to a whole number; size 5 with multiplier 2 gives 2,
        // not 2.5.
        float idealSize = Mathf.FloorToInt(originalSize / MasterData.DoubleTapZoomMultiplier);
        NavController.instance.SetZoomPanningTween(idealSize, touchPositionWorld, touchPosition);
        ZoomedIn = true;
        TrackingZoom = false;
        UnderMaxDistance = false;
    }
}
