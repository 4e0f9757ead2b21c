/*
 * Routes touches on this object to overridable boolean handlers. The touches overrides from
 * SolnonexGesture keep only touches whose target is this transform and pass the touch id,
 * position, frame delta, hit and layer camera. The public EventSolnonex methods pass their
 * arguments straight to matching handlers. Every handler returns false here, so a subclass opts in
 * by overriding one and returning true. In the touches loops that stops the loop; in the
 * EventSolnonex methods it calls SolnonexTouchController.ConsumeTouchEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

public class SolnonexTouchableObject : SolnonexGesture
{
    protected override void touchesBegan(IList<TouchPoint> touches)
    {
        foreach (TouchPoint touch in touches)
        {
            // Target must equal this transform exactly, so touches whose target is a child or
            // another object are ignored.
            if (touch.Target == transform)
            {
                // SolnonexGesture always passes a single-item list, so the break only matters for
                // callers that pass several touches.
                if (OnTouchBegin(touch.Id, touch.Position, touch.Position - touch.PreviousPosition, touch.Hit, touch.Layer.Camera))
                    break;
            }
        }
    }

    protected override void touchesMoved(IList<TouchPoint> touches)
    {
        foreach (TouchPoint touch in touches)
        {
            if (touch.Target == transform)
            {
                // The delta is position minus previous position; e.g. (120, 80) after (100, 75)
                // gives (20, 5).
                if (OnTouchMoved(touch.Id, touch.Position, touch.Position - touch.PreviousPosition, touch.Hit, touch.Layer.Camera))
                    break;
            }
        }
    }

    protected override void touchesEnded(IList<TouchPoint> touches)
    {
        foreach (TouchPoint touch in touches)
        {
            if (touch.Target == transform)
            {
                // The end handler gets no RaycastHit, only screen data and the camera.
                if (OnTouchEnd(touch.Id, touch.Position, touch.Position - touch.PreviousPosition, touch.Layer.Camera))
                    break;
            }
        }
    }

    protected override void touchesCancelled(IList<TouchPoint> touches)
    {
        foreach (TouchPoint touch in touches)
        {
            // Cancel has no return value, so every matching touch is reported.
            if (touch.Target == transform)
                OnTouchCancelled(touch.Id, touch.Position, touch.Position - touch.PreviousPosition, touch.Layer.Camera);
        }
    }

    /// <summary>
    /// The EventSolnonex methods take no TouchPoint and are called from outside this class. A handler
    /// that returns true marks the event as consumed through SolnonexTouchController.
    /// </summary>
    public void EventSolnonexOnTouchEndInside(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
    {
        if (OnTouchEndInside(fingerId, Position, DeltaPosition, Hit, BaseCamera))
        {
            SolnonexTouchController.ConsumeTouchEvent();
        }
    }

    public void EventSolnonexOnTouchEndOutside(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        if (OnTouchEndOutside(fingerId, Position, DeltaPosition, BaseCamera))
        {
            SolnonexTouchController.ConsumeTouchEvent();
        }
    }

    public void EventSolnonexOnTouchEnter(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
    {
        if (OnTouchEnter(fingerId, Position, DeltaPosition, Hit, BaseCamera))
        {
            SolnonexTouchController.ConsumeTouchEvent();
        }
    }

    public void EventSolnonexOnTouchExit(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        if (OnTouchExit(fingerId, Position, DeltaPosition, BaseCamera))
        {
            SolnonexTouchController.ConsumeTouchEvent();
        }
    }

    public void EventSolnonexOnTouchMovedOutside(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        if (OnTouchMovedOutside(fingerId, Position, DeltaPosition, BaseCamera))
        {
            SolnonexTouchController.ConsumeTouchEvent();
        }

    }

    /// <summary>
    /// Hit is nullable, letting callers pass no hit, unlike the Inside and Enter variants that
    /// require one.
    /// </summary>
    public void EventSolnonexOnTouchMovedInsideOrOutside(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit? Hit, Camera BaseCamera)
    {
        if (OnTouchMovedInsideOrOutside(fingerId, Position, DeltaPosition, Hit, BaseCamera))
        {
            SolnonexTouchController.ConsumeTouchEvent();
        }
    }

    /// <summary>
    /// Returning true only stops touchesBegan from passing further touches; it does not consume the
    /// event through the controller.
    /// </summary>
    virtual protected bool OnTouchBegin(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
    {
        return false;
    }

    virtual protected bool OnTouchEndInside(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
    {
        return false;
    }
    virtual protected bool OnTouchEndOutside(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        return false;
    }

    /// <summary>
    /// Fires for every end the gesture reports on this object; OnTouchEndInside and
    /// OnTouchEndOutside fire only when other code calls the EventSolnonex methods.
    /// </summary>
    virtual protected bool OnTouchEnd(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        return false;
    }

    virtual protected bool OnTouchEnter(int fingerId, Vector2 position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
    {
        return false;
    }

    virtual protected bool OnTouchExit(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        return false;
    }

    virtual protected bool OnTouchMoved(int fingerId, Vector2 position, Vector2 DeltaPosition, RaycastHit Hit, Camera BaseCamera)
    {
        return false;
    }

    virtual protected bool OnTouchMovedOutside(int fingerId, Vector2 position, Vector2 DeltaPosition, Camera BaseCamera)
    {
        return false;
    }

    virtual protected bool OnTouchMovedInsideOrOutside(int fingerId, Vector2 Position, Vector2 DeltaPosition, RaycastHit? Hit, Camera BaseCamera)
    {
        return false;
    }

    /// <summary>
    /// Returns nothing, so a cancel can never stop the loop or consume the event.
    /// </summary>
    virtual protected void OnTouchCancelled(int fingerId, Vector2 Position, Vector2 DeltaPosition, Camera BaseCamera) { }
}
