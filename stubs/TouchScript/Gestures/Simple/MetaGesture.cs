// Stand-in for TouchScript's MetaGesture (small working replacement of TouchScript; see README).
using System;
using System.Collections.Generic;

namespace TouchScript.Gestures.Simple
{
    /// <summary>
    /// Reports every touch of its object (and children) one by one: TouchPointBegan, Moved, Ended,
    /// Cancelled. State: Began with the first touch, Changed on moves, Ended when the last one lifts.
    /// </summary>
    public class MetaGesture : Gesture
    {
        public event EventHandler<MetaGestureEventArgs> TouchPointBegan;
        public event EventHandler<MetaGestureEventArgs> TouchPointMoved;
        public event EventHandler<MetaGestureEventArgs> TouchPointEnded;
        public event EventHandler<MetaGestureEventArgs> TouchPointCancelled;

        protected override void touchesBegan(IList<TouchPoint> touches)
        {
            if (State == GestureState.Possible)
                setState(GestureState.Began);
            foreach (TouchPoint touch in touches)
                raise(TouchPointBegan, touch);
        }

        protected override void touchesMoved(IList<TouchPoint> touches)
        {
            if (State == GestureState.Began || State == GestureState.Changed)
                setState(GestureState.Changed);
            foreach (TouchPoint touch in touches)
                raise(TouchPointMoved, touch);
        }

        protected override void touchesEnded(IList<TouchPoint> touches)
        {
            foreach (TouchPoint touch in touches)
                raise(TouchPointEnded, touch);
            finishIfEmpty();
        }

        protected override void touchesCancelled(IList<TouchPoint> touches)
        {
            foreach (TouchPoint touch in touches)
                raise(TouchPointCancelled, touch);
            finishIfEmpty();
        }

        private void finishIfEmpty()
        {
            if (ActiveTouches.Count == 0 && (State == GestureState.Began || State == GestureState.Changed))
                setState(GestureState.Ended);
        }

        private void raise(EventHandler<MetaGestureEventArgs> handler, TouchPoint touch)
        {
            if (handler != null)
                handler(this, new MetaGestureEventArgs(touch));
        }
    }

    /// <summary>Arguments of MetaGesture's touch events: the one touch concerned.</summary>
    public class MetaGestureEventArgs : EventArgs
    {
        public MetaGestureEventArgs(TouchPoint touchPoint)
        {
            TouchPoint = touchPoint;
        }

        public TouchPoint TouchPoint { get; private set; }
    }
}
