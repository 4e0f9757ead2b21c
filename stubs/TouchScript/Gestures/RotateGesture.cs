// Stand-in for TouchScript's RotateGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using TouchScript.Gestures.Transform;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Twisting with two touches. Began once the line between the first two touches has turned
    /// RotationThreshold degrees, then Changed on every move (LocalDeltaRotation is this frame's
    /// turn in degrees, counter-clockwise on screen positive), Ended when fewer than two touches remain.
    /// </summary>
    public class RotateGesture : Gesture
    {
        private const float RotationThreshold = 3f;

        private float rotationBeforeBegan;

        /// <summary>Rotation of this frame in degrees.</summary>
        public float LocalDeltaRotation { get; private set; }

        protected override void touchesBegan(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible)
                rotationBeforeBegan = 0f;
        }

        protected override void touchesMoved(IList<TouchPoint> touches)
        {
            IList<TouchPoint> active = ActiveTouches;
            if (active.Count < 2)
                return;
            TouchPoint a = active[0];
            TouchPoint b = active[1];
            float delta = TransformMath.RotationDelta(a.PreviousPosition, b.PreviousPosition, a.Position, b.Position);
            if (State == GestureState.Possible)
            {
                rotationBeforeBegan += delta;
                if (System.Math.Abs(rotationBeforeBegan) < RotationThreshold)
                    return;
                LocalDeltaRotation = rotationBeforeBegan;
                setState(GestureState.Began);
            }
            else if (State == GestureState.Began || State == GestureState.Changed)
            {
                LocalDeltaRotation = delta;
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
                LocalDeltaRotation = 0f;
                setState(GestureState.Ended);
            }
            else if (State == GestureState.Possible && count == 0)
            {
                setState(GestureState.Failed);
            }
        }
    }
}
