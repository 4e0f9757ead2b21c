// Stand-in for TouchScript's ScaleGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using TouchScript.Gestures.Transform;
using TouchScript.Utils;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Pinching with two touches. Began once the distance between the first two touches has
    /// changed by ScalingThreshold centimetres, then Changed on every move (LocalDeltaScale is the
    /// ratio of this frame's distance to the previous one), Ended when fewer than two touches remain.
    /// </summary>
    public class ScaleGesture : Gesture
    {
        private const float ScalingThreshold = 0.5f;

        private float distanceChange;

        /// <summary>Scale factor of this frame (1 = unchanged).</summary>
        public float LocalDeltaScale { get; private set; } = 1f;

        protected override void touchesBegan(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible)
                distanceChange = 0f;
        }

        protected override void touchesMoved(IList<TouchPoint> touches)
        {
            IList<TouchPoint> active = ActiveTouches;
            if (active.Count < 2)
                return;
            TouchPoint a = active[0];
            TouchPoint b = active[1];
            float before = (a.PreviousPosition - b.PreviousPosition).magnitude;
            float after = (a.Position - b.Position).magnitude;
            if (State == GestureState.Possible)
            {
                distanceChange += after - before;
                if (System.Math.Abs(distanceChange) < ScreenUnits.CmToPixels(ScalingThreshold))
                    return;
                float start = after - distanceChange;
                LocalDeltaScale = start > 0f ? after / start : 1f;
                setState(GestureState.Began);
            }
            else if (State == GestureState.Began || State == GestureState.Changed)
            {
                LocalDeltaScale = TransformMath.ScaleRatio(a.PreviousPosition, b.PreviousPosition, a.Position, b.Position);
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
            int count = ActiveTouches.Count;
            if ((State == GestureState.Began || State == GestureState.Changed) && count < 2)
            {
                LocalDeltaScale = 1f;
                setState(GestureState.Ended);
            }
            else if (State == GestureState.Possible && count == 0)
            {
                setState(GestureState.Failed);
            }
        }
    }
}
