// Stand-in for TouchScript's ReleaseGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;

namespace TouchScript.Gestures
{
    /// <summary>Recognized when the last of its touches lifts (Failed when it was cancelled instead).</summary>
    public class ReleaseGesture : Gesture
    {
        protected override void touchesEnded(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible && ActiveTouches.Count == 0)
                setState(GestureState.Recognized);
        }

        protected override void touchesCancelled(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible && ActiveTouches.Count == 0)
                setState(GestureState.Failed);
        }
    }
}
