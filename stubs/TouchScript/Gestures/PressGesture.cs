// Stand-in for TouchScript's PressGesture (small working replacement of TouchScript; see README).
using System.Collections.Generic;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Recognized as soon as the first touch lands: the state goes Began, then Recognized, in the
    /// same frame. It stays so until every touch has lifted.
    /// </summary>
    public class PressGesture : Gesture
    {
        protected override void touchesBegan(IList<TouchPoint> touches)
        {
            if (State != GestureState.Possible)
                return;
            setState(GestureState.Began);
            if (State == GestureState.Began)
                setState(GestureState.Recognized);
        }
    }
}
