// Stand-in for TouchScript's Gesture base class (small working replacement of TouchScript; see README).
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Events;
using TouchScript.Utils;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Base of all gestures. TouchManager hands a gesture every touch that lands on its GameObject
    /// or on one of its children, and calls touchesBegan/Moved/Ended/Cancelled; the subclass moves
    /// State, which raises StateChanged. Once no touch is left, a finished gesture (Ended/Recognized,
    /// Cancelled, Failed) goes back to Possible. Gestures do not exclude one another: every gesture
    /// on the touched object and its parents receives the touch.
    /// </summary>
    public abstract class Gesture : MonoBehaviour
    {
        public enum GestureState
        {
            Possible,
            Began,
            Changed,
            Ended,
            Cancelled,
            Failed,
            Recognized = Ended
        }

        public event EventHandler<GestureStateChangeEventArgs> StateChanged;

        /// <summary>
        /// Gestures that may be recognized together with this one. Kept for the callers: since no
        /// gesture blocks another here, they always are.
        /// </summary>
        public Gesture[] WillRecognizeWith;

        private GestureState state = GestureState.Possible;

        public GestureState State
        {
            get { return state; }
        }

        /// <summary>The touches this gesture currently holds (began on it and not yet ended).</summary>
        protected IList<TouchPoint> ActiveTouches
        {
            get { return TouchManager.Instance.GetGestureTouches(this); }
        }

        /// <summary>Centre of the active touches, in screen pixels.</summary>
        protected Vector2 ScreenPosition
        {
            get { return ClusterUtils.Centroid(ActiveTouches, false); }
        }

        /// <summary>Centre of the active touches one frame earlier.</summary>
        protected Vector2 PreviousScreenPosition
        {
            get { return ClusterUtils.Centroid(ActiveTouches, true); }
        }

        /// <summary>Camera of the first active touch (Camera.main when there is none).</summary>
        protected Camera TouchCamera
        {
            get
            {
                IList<TouchPoint> touches = ActiveTouches;
                if (touches.Count > 0 && touches[0].Layer != null && touches[0].Layer.Camera != null)
                    return touches[0].Layer.Camera;
                return Camera.main;
            }
        }

        protected virtual void OnEnable()
        {
            // A gesture needs a TouchManager to receive touches; Instance creates one if the scene has none.
            TouchManager manager = TouchManager.Instance;
        }

        /// <summary>
        /// Raycasts from the gesture's screen position through the touch's camera and returns the
        /// nearest hit on this GameObject or one of its children.
        /// </summary>
        public bool GetTargetHitResult(out RaycastHit hit)
        {
            hit = default(RaycastHit);
            IList<TouchPoint> touches = ActiveTouches;
            Camera camera = TouchCamera;
            if (camera == null)
                return false;
            Vector2 position = touches.Count > 0 ? ScreenPosition : (Vector2)Input.mousePosition;
            RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(position), float.PositiveInfinity, camera.cullingMask);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit h in hits)
            {
                UnityEngine.Transform t = h.transform;
                if (t != null && (t == transform || t.IsChildOf(transform)))
                {
                    hit = h;
                    return true;
                }
            }
            return false;
        }

        protected void setState(GestureState value)
        {
            GestureState previous = state;
            if (previous == value && value != GestureState.Changed)
                return;
            state = value;
            EventHandler<GestureStateChangeEventArgs> handler = StateChanged;
            if (handler != null)
                handler(this, new GestureStateChangeEventArgs(value, previous));
        }

        protected virtual void touchesBegan(IList<TouchPoint> touches)
        {
        }

        protected virtual void touchesMoved(IList<TouchPoint> touches)
        {
        }

        protected virtual void touchesEnded(IList<TouchPoint> touches)
        {
        }

        protected virtual void touchesCancelled(IList<TouchPoint> touches)
        {
        }

        // Called by TouchManager. A gesture that has failed or was cancelled ignores its touches
        // until they are all gone.
        internal void HandleTouchesBegan(IList<TouchPoint> touches)
        {
            if (state == GestureState.Failed || state == GestureState.Cancelled)
                return;
            touchesBegan(touches);
        }

        internal void HandleTouchesMoved(IList<TouchPoint> touches)
        {
            if (state == GestureState.Failed || state == GestureState.Cancelled)
                return;
            touchesMoved(touches);
        }

        internal void HandleTouchesEnded(IList<TouchPoint> touches)
        {
            if (state == GestureState.Failed || state == GestureState.Cancelled)
                return;
            touchesEnded(touches);
        }

        internal void HandleTouchesCancelled(IList<TouchPoint> touches)
        {
            if (state == GestureState.Failed || state == GestureState.Cancelled)
                return;
            touchesCancelled(touches);
        }

        /// <summary>Called by TouchManager once the gesture holds no touch any more.</summary>
        internal void HandleAllTouchesGone()
        {
            if (state == GestureState.Ended || state == GestureState.Cancelled || state == GestureState.Failed)
                setState(GestureState.Possible);
        }
    }
}
