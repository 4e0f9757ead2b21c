// Stand-in for TouchScript's TapGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Utils;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Recognized (Possible -> Recognized) when every touch has lifted within TimeLimit seconds of
    /// the first one landing and none moved further than DistanceLimit centimetres; Failed otherwise.
    /// </summary>
    public class TapGesture : Gesture
    {
        private const float TimeLimit = 1f;
        private const float DistanceLimit = 1f;

        private float startTime;

        protected override void touchesBegan(IList<TouchPoint> touches)
        {
            if (State != GestureState.Possible)
                return;
            if (ActiveTouches.Count == touches.Count)
                startTime = Time.time;
        }

        protected override void touchesMoved(IList<TouchPoint> touches)
        {
            if (State != GestureState.Possible)
                return;
            float limit = ScreenUnits.CmToPixels(DistanceLimit);
            foreach (TouchPoint touch in touches)
            {
                if ((touch.Position - touch.StartPosition).magnitude > limit)
                {
                    setState(GestureState.Failed);
                    return;
                }
            }
        }

        protected override void touchesEnded(IList<TouchPoint> touches)
        {
            if (State != GestureState.Possible || ActiveTouches.Count > 0)
                return;
            if (Time.time - startTime <= TimeLimit)
                setState(GestureState.Recognized);
            else
                setState(GestureState.Failed);
        }

        protected override void touchesCancelled(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible && ActiveTouches.Count == 0)
                setState(GestureState.Failed);
        }
    }
}
