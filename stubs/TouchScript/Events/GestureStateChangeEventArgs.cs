// Stand-in for TouchScript's GestureStateChangeEventArgs (small working replacement of TouchScript; see README).
using System;
using TouchScript.Gestures;

namespace TouchScript.Events
{
    /// <summary>Arguments of Gesture.StateChanged.</summary>
    public class GestureStateChangeEventArgs : EventArgs
    {
        public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState)
        {
            State = state;
            PreviousState = previousState;
        }

        public Gesture.GestureState State { get; private set; }

        public Gesture.GestureState PreviousState { get; private set; }
    }
}
