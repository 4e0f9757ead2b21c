// Stand-in for TouchScript's PanGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures.Transform;
using TouchScript.Utils;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Dragging with one or more touches. Began once the centre of the touches has moved
    /// MovementThreshold centimetres, then Changed on every move (LocalDeltaPosition holds the
    /// movement of that frame), Ended when the last touch lifts (Failed if it never began).
    /// </summary>
    public class PanGesture : Gesture
    {
        private const float MovementThreshold = 0.5f;

        private Vector2 movedBeforeBegan;

        /// <summary>Movement of this frame in the space of the object's parent (see TransformMath.LocalDelta).</summary>
        public Vector3 LocalDeltaPosition { get; private set; }

        protected override void touchesBegan(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible)
                movedBeforeBegan = Vector2.zero;
        }

        protected override void touchesMoved(IList<TouchPoint> touches)
        {
            IList<TouchPoint> active = ActiveTouches;
            if (active.Count == 0)
                return;
            Vector2 previous = ClusterUtils.Centroid(active, true);
            Vector2 current = ClusterUtils.Centroid(active, false);
            if (State == GestureState.Possible)
            {
                movedBeforeBegan += current - previous;
                if (movedBeforeBegan.magnitude < ScreenUnits.CmToPixels(MovementThreshold))
                    return;
                LocalDeltaPosition = TransformMath.LocalDelta(TouchCamera, transform, current - movedBeforeBegan, current);
                setState(GestureState.Began);
            }
            else if (State == GestureState.Began || State == GestureState.Changed)
            {
                LocalDeltaPosition = TransformMath.LocalDelta(TouchCamera, transform, previous, current);
                setState(GestureState.Changed);
            }
        }

        protected override void touchesEnded(IList<TouchPoint> touches)
        {
            finish();
        }

        protected override void touchesCancelled(IList<TouchPoint> touches)
        {
            finish();
        }

        private void finish()
        {
            if (ActiveTouches.Count > 0)
                return;
            LocalDeltaPosition = Vector3.zero;
            if (State == GestureState.Began || State == GestureState.Changed)
                setState(GestureState.Ended);
            else if (State == GestureState.Possible)
                setState(GestureState.Failed);
        }
    }
}
