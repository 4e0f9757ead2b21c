/*
 * Base component that turns a TouchScript MetaGesture's state changes and per-touch events into
 * overridable hooks. Start finds or adds the MetaGesture and subscribes to it. When useMaskWindow
 * is set, Start also gathers every MaskWindow on this object and its ancestors and adds a
 * SolnonexTouchMaskHitTest that calls back into isTouchInMask. A touch reaches touchesBegan only
 * when its hit point lies inside all those masks, while moves, ends and cancels are forwarded
 * without that check. Each touch is passed as a one-item list that is reused across events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript;
using TouchScript.Events;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

[RequireComponent(typeof(MetaGesture))]
public class SolnonexGesture : MonoBehaviour
{
    public bool useMaskWindow = false;
    List<TouchPoint> touchs = new List<TouchPoint>(1);

    MetaGesture gesture;

    List<MaskWindow> masks;

    SolnonexTouchMaskHitTest hitTest;

    protected MaskWindow mainMask;

    protected virtual void Start()
    {
        // RequireComponent normally guarantees the MetaGesture; adding one covers the case where
        // it is missing.
        gesture = GetComponent<MetaGesture>();
        if (gesture == null)
        {
            gesture = gameObject.AddComponent<MetaGesture>();
        }

        gesture.StateChanged += GestureStateChanged;
        gesture.TouchPointBegan += HandleGestureTouchPointBegan;
        gesture.TouchPointMoved += HandleGestureTouchPointMoved;
        gesture.TouchPointEnded += HandleGestureTouchPointEnded;
        gesture.TouchPointCancelled += HandleGestureTouchPointCancelled;

        // Verifica se objeto esta dentro de uma mascara (exemplo: menu)
        if (useMaskWindow)
        {
            masks = new List<MaskWindow>();

            // Localiza quantas mascaras existem ligadas para verificar se o toque foi na tela
            Transform t = transform;
            // Walks from this transform up to the root, checking this object itself first.
            while (t != null)
            {
                MaskWindow m = t.GetComponent<MaskWindow>();
                if (m != null)
                {
                    masks.Add(m);
                }
                t = t.parent;
            }

            // With no masks found, masking is turned off so every touch counts as inside.
            if (masks.Count == 0)
                useMaskWindow = false;
            else
            {
                hitTest = gameObject.AddComponent<SolnonexTouchMaskHitTest>();
                // SolnonexTouchMaskHitTest gets a reference back to this gesture so it can call
                // isTouchInMask.
                hitTest.gesture = this;
            }
        }
    }

    protected void GestureStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        switch (args.State)
        {
            case Gesture.GestureState.Possible:
                onPossible();
                break;
            case Gesture.GestureState.Began:
                onBegan();
                break;
            case Gesture.GestureState.Changed:
                onChanged();
                break;
            case Gesture.GestureState.Recognized:
                onRecognized();
                break;
            case Gesture.GestureState.Failed:
                onFailed();
                break;
            case Gesture.GestureState.Cancelled:
                onCancelled();
                break;
        }
    }

    bool isTouchInMask(TouchPoint touch)
    {
        return isTouchInMask(touch.Hit);
    }


    /// <summary>
    /// A point must be inside every collected mask; e.g. a point inside an inner menu mask but
    /// outside the outer one returns false. Returns true whenever masking is off.
    /// </summary>
    internal bool isTouchInMask(RaycastHit hit)
    {
        if (useMaskWindow)
        {
            foreach (MaskWindow mask in masks)
            {
                if (!mask.isPointInMask(hit.point))
                {
                    return false;
                }
            }
        }

        return true;
    }

    void HandleGestureTouchPointBegan(object sender, MetaGestureEventArgs args)
    {
        if (isTouchInMask(args.TouchPoint))
        {
            // The shared list is cleared on each event, so hooks must copy any touch they need to
            // keep rather than hold the list.
            touchs.Clear();
            touchs.Add(args.TouchPoint);
            touchesBegan(touchs);
        }
    }
    void HandleGestureTouchPointMoved(object sender, MetaGestureEventArgs args)
    {
        // There is no mask test here, so a touch that began outside the masks still reports its
        // moves, ends and cancels.
        touchs.Clear();
        touchs.Add(args.TouchPoint);
        touchesMoved(touchs);
    }
    void HandleGestureTouchPointEnded(object sender, MetaGestureEventArgs args)
    {
        touchs.Clear();
        touchs.Add(args.TouchPoint);
        touchesEnded(touchs);
    }
    void HandleGestureTouchPointCancelled(object sender, MetaGestureEventArgs args)
    {
        touchs.Clear();
        touchs.Add(args.TouchPoint);
        touchesCancelled(touchs);
    }

    virtual protected void touchesBegan(IList<TouchPoint> touches) { }
    virtual protected void touchesMoved(IList<TouchPoint> touches) { }
    virtual protected void touchesEnded(IList<TouchPoint> touches) { }
    virtual protected void touchesCancelled(IList<TouchPoint> touches) { }

    virtual protected void reset() { }

    virtual protected void onPossible() { }

    virtual protected void onBegan() { }

    virtual protected void onChanged() { }

    virtual protected void onRecognized() { }

    virtual protected void onFailed() { }

    virtual protected void onCancelled() { }
}
