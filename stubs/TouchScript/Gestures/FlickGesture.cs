// Stand-in for TouchScript's FlickGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Utils;

namespace TouchScript.Gestures
{
    /// <summary>
    /// A fast release: when the last touch lifts, its movement during the last FlickTime seconds is
    /// measured; Recognized (with ScreenFlickVector and ScreenFlickTime) if it is at least
    /// MinDistance centimetres long, Failed otherwise.
    /// </summary>
    public class FlickGesture : Gesture
    {
        private const float FlickTime = 0.1f;
        private const float MinDistance = 1f;

        /// <summary>Movement of the flick in screen pixels.</summary>
        public Vector2 ScreenFlickVector { get; private set; }

        /// <summary>Duration of the measured movement in seconds.</summary>
        public float ScreenFlickTime { get; private set; }

        /// <summary>Restricts the measured movement (SimpleFlickGesture keeps one axis).</summary>
        internal virtual Vector2 constrainFlick(Vector2 movement)
        {
            return movement;
        }

        protected override void touchesEnded(IList<TouchPoint> touches)
        {
            if (State != GestureState.Possible || ActiveTouches.Count > 0 || touches.Count == 0)
                return;
            TouchPoint touch = touches[touches.Count - 1];
            float now = Time.time;
            float windowStart = now - FlickTime;

            // Position the finger had when the window opened: the last sample at or before it.
            Vector2 from = touch.StartPosition;
            float fromTime = touch.StartTime;
            foreach (KeyValuePair<float, Vector2> sample in touch.History)
            {
                if (sample.Key > windowStart)
                    break;
                from = sample.Value;
                fromTime = sample.Key;
            }

            Vector2 movement = constrainFlick(touch.Position - from);
            if (movement.magnitude >= ScreenUnits.CmToPixels(MinDistance))
            {
                ScreenFlickVector = movement;
                ScreenFlickTime = now - System.Math.Max(fromTime, windowStart);
                setState(GestureState.Recognized);
            }
            else
            {
                setState(GestureState.Failed);
            }
        }

        protected override void touchesCancelled(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible && ActiveTouches.Count == 0)
                setState(GestureState.Failed);
        }
    }
}
