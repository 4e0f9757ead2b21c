/*
 * Drags a chosen transform, the dragger, with one tracked touch and on release eases it back to
 * snapPosition. touchesBegan claims a finger and resets the per-touch state; touchesMoved waits
 * until the scaled offset from the start passes threshold, then translates the dragger by each
 * scaled touch delta; touchesEnded releases the finger and starts the snap, which Update runs with
 * SmoothDamp. UserEvent listeners get Touched, Moved, EndTouched, Restoring, Completed and
 * Canceled at those points. The pixel-to-world factor is static, shared by every instance and
 * rewritten by each instance's Start.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using TouchScript;
using TouchScript.Events;
using TouchScript.Gestures;


public class SolnonexDragNDrop : SolnonexGesture {
    public enum Dragger {
        self,
        parent,
        topmost,
        custom
    }

    /// <summary>
    /// Read in Awake only when no dragger is set yet; custom leaves dragger null until SetDragger
    /// is called.
    /// </summary>
    public Dragger whoToDrag;
    public bool useTwoFingers;

    /// <summary>
    /// Compared with the offset after scaling, so it is in scaled units, not pixels.
    /// </summary>
    public float threshold = 5;
    public Vector2 scale = Vector2.one;
    protected System.EventHandler<UserEventArgs> userEventInvoker;
    public bool snapToSource = true;
    protected Vector2 touchIniPos;
    protected float touchIniTime;
    /// <summary>
    /// Passed to SmoothDamp as its smooth time in seconds: larger values give a slower return.
    /// </summary>
    public float velToSource = 0.03f;
    /// <summary>
    /// When true, touches that begin during a snap are ignored; when false they interrupt it.
    /// </summary>
    public bool waitToFinish = true;
    public Vector3 snapPosition;
    public bool dragEnabled = true;
    protected bool isMoving;
    protected Transform dragger;

    protected Vector2 touchDeltaPosition;
    protected Vector2 touchTotalDeltaPosition;
    protected Vector2 touchAcceleration;
    protected static Vector2 scaleScreenCorrection = Vector2.zero;
    protected Vector2 currentTouchScale;
    protected bool snapToTouchInitialPosition;

    /// <summary>
    /// -1 means no finger is tracked.
    /// </summary>
    protected int fingerId = -1;
    protected Vector3 snapVelocity = Vector3.zero;
    protected Vector2 beginMovedOffset = Vector3.zero;
    protected Vector3 beginPosition = Vector3.zero;

    public virtual event EventHandler<UserEventArgs> UserEvent {
        add { userEventInvoker += value; }
        remove { userEventInvoker -= value; }
    }

    public bool isSnapping {
        get;
        protected set;
    }

    public bool isDragging {
        get { return isMoving; }
    }

    public bool lastSnapInterrupted {
        get;
        protected set;
    }

    /// <summary>
    /// Canceled is raised only if a snap was running, but lastSnapInterrupted is set either way.
    /// </summary>
    public void InterruptSnap()
    {
        if (isSnapping && null != userEventInvoker)
            userEventInvoker(this, new UserEventArgs(UserEventType.Canceled));

        isSnapping = false;
        lastSnapInterrupted = true;
    }

    protected virtual void SetSnapPosition(Vector3 pos, bool goNow)
    {
        snapPosition = pos;
        if( goNow )
            GoToSnapPosition();
    }

    protected virtual void SetSnapPosition(Vector3 pos)
    {
        SetSnapPosition(pos, false);
    }

    public virtual void SetSnapPosition(Vector2 pos2D)
    {
        // Keeps the dragger's current z so a 2D target does not change depth; needs a non-null
        // dragger.
        var pos = (Vector3)pos2D;
        pos.z = dragger.localPosition.z;
        SetSnapPosition(pos, false);
    }

    /// <summary>
    /// Restoring is raised only on the change into snapping; the velocity reset makes each snap
    /// start from rest.
    /// </summary>
    public void GoToSnapPosition()
    {
        if (!isSnapping && null != userEventInvoker)
            userEventInvoker(this, new UserEventArgs(UserEventType.Restoring));

        isSnapping = true;
        snapVelocity = Vector3.zero;
    }

    /// <summary>
    /// Also moves the snap target to the new dragger's current position, without starting a snap.
    /// </summary>
    public void SetDragger(Transform newDragger)
    {
        dragger = newDragger;
        whoToDrag = Dragger.custom;
        SetSnapPosition(dragger.localPosition);
    }

    protected virtual void Awake()
    {
        lastSnapInterrupted = false;
        isSnapping = false;
        snapToTouchInitialPosition = true;
        snapPosition = beginPosition = transform.localPosition;
        if (null == dragger)
        {
            switch (whoToDrag) {
            case SolnonexDragNDrop.Dragger.self:
                dragger = transform;
                break;
            case SolnonexDragNDrop.Dragger.parent:
                dragger = transform.parent;
                break;
            case SolnonexDragNDrop.Dragger.topmost:
                dragger = transform.root;
                break;
            default:
                break;

            }
            // snapPosition first takes this object's position and is replaced by the dragger's
            // position when one was found.
            if (dragger)
                snapPosition = dragger.localPosition;
        }        
    }

    protected override void Start()
    {
        base.Start();
        var mainpov = AppController.mainCameraInUse;
        // World units per screen pixel for an orthographic camera: the view is
        // orthographicSize*2*aspect wide, divided by the viewport's pixel width; e.g. size 5,
        // aspect 1.6, full rect and 1280 px give 16/1280 = 0.0125.
        SetScaleScreenCorrection(mainpov.orthographicSize * 2 * mainpov.aspect / (mainpov.rect.width * Screen.width),
                                 mainpov.orthographicSize * 2 / (mainpov.rect.height * Screen.height));
    }

    public static void SetScaleScreenCorrection(float x, float y)
    {
        SetScaleScreenCorrection(new Vector2(x, y));
    }

    public static void SetScaleScreenCorrection(Vector2 ssc)
    {
        scaleScreenCorrection = ssc;
    }

    void Update()
    {
        if (isSnapping)
        {
            dragger.localPosition = Vector3.SmoothDamp(dragger.localPosition, snapPosition, ref snapVelocity, velToSource);
            // The distance is scaled by lossyScale before the 0.3 test; once under it the dragger
            // is placed exactly on the target.
            if (Vector3.Distance(dragger.localPosition, snapPosition) * dragger.lossyScale.magnitude < 0.3f)
            {
                isSnapping = false;
                lastSnapInterrupted = false;
                dragger.localPosition = snapPosition;
                if (null != userEventInvoker)
                    userEventInvoker(this, new UserEventArgs(UserEventType.Completed));
            }
        }
        // Acceleration decays by 10% each frame.
        touchAcceleration = Vector2.Scale(touchAcceleration, new Vector2(0.9f, 0.9f));
    }


    protected override void touchesBegan (IList<TouchPoint> touches)
    {
        // With useTwoFingers a drag starts only while exactly two touches are down.
        if (useTwoFingers && TouchManager.Instance.TouchesCount != 2)
        {
            return;
        }

        // If a finger is already tracked or the touch targets another object, a new touch is
        // ignored while several are down; with one touch the old finger is treated as lost and
        // dropped.
        if (fingerId >= 0 || touches[0].Target != transform)
        {
            if (TouchManager.Instance.TouchesCount > 1)
            {
                return;
            }
            UnifyDebugger.LogWarning("SolnonexCrollable: DEAD Touch ["+fingerId+"] in " + gameObject.name);
            fingerId = -1;
        }

        if (isSnapping && waitToFinish)
        {
            return;
        }

        fingerId = touches[0].Id;
        touchIniPos = touches[0].Position;
        touchAcceleration = Vector2.zero;
        touchDeltaPosition = Vector2.zero;
        touchTotalDeltaPosition = Vector2.zero;
        snapVelocity = Vector3.zero;
        touchIniTime = Time.time;
        // The correction is captured at touch start, so changing it mid-drag does not affect this
        // drag.
        currentTouchScale = scaleScreenCorrection;
        isMoving = false;

        // Reached only with waitToFinish off: the new touch stops the snap where it is.
        if (isSnapping)
        {
            InterruptSnap();
        }


        if (null != userEventInvoker)
        {
            userEventInvoker(this, new UserEventArgs(UserEventType.Touched));
        }
    }

    protected override void touchesMoved(IList<TouchPoint> touches)
    {
        if (fingerId != touches[0].Id)
        {
            return;
        }

        // Per-axis product of scale and the pixel factor, e.g. scale (1, 0) with 0.0125 turns a 40
        // px move into 0.5 horizontally and none vertically.
        var cumulativeScale = Vector2.Scale(scale, currentTouchScale);
        if (isMoving)
        {
            var oldDelta = touchDeltaPosition;
            touchDeltaPosition = Vector2.Scale(  
                                    (touches[0].Position - touches[0].PreviousPosition),
                                    cumulativeScale); 

            var newAcceleration = (touchDeltaPosition - oldDelta) / Time.smoothDeltaTime * Time.smoothDeltaTime;
            touchAcceleration += Vector2.ClampMagnitude(newAcceleration, 10f);

            // Translate defaults to the dragger's own axes.
            dragger.Translate(touchDeltaPosition);

            touchTotalDeltaPosition += touchDeltaPosition;
            if (null != userEventInvoker)
            {
                userEventInvoker(this, new UserEventArgs(UserEventType.Moved));
            }

        }
        else
        {
            // Measured from the touch start rather than the last frame, so slow drags still pass
            // threshold.
            beginMovedOffset = Vector2.Scale(touches[0].Position - touchIniPos, cumulativeScale);

            if (beginMovedOffset.magnitude > threshold && dragEnabled)
            {
                if (Mathf.Abs(beginMovedOffset.x) == Mathf.Abs(beginMovedOffset.y))
                {
                    beginMovedOffset.y += 0.0001f;
                }


                // Applies the whole pre-threshold offset at once so the dragger catches up with
                // the finger.
                if(snapToTouchInitialPosition) {
                    dragger.Translate(beginMovedOffset);
                    touchTotalDeltaPosition += beginMovedOffset;
                }

                isMoving = true;

                
            }
    
        }
    }

    protected override void touchesEnded(IList<TouchPoint> touches)
    {
        if (fingerId != touches[0].Id)
        {
            return;
        }
        // Without snapToSource the dragger stays where it was dropped.
        fingerId = -1;
        isMoving = false;
        if (null != userEventInvoker)
        {
            userEventInvoker(this, new UserEventArgs(UserEventType.EndTouched));
        }
        if (snapToSource)
        {
            GoToSnapPosition();
        }
    }
}
