// Stand-in for TouchScript's TouchEventArgs (small working replacement of TouchScript; see README).
using System;
using System.Collections.Generic;

namespace TouchScript.Events
{
    /// <summary>Arguments of TouchManager's TouchesBegan/Moved/Ended/Cancelled: the touches of this frame.</summary>
    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(IList<TouchPoint> touchPoints)
        {
            TouchPoints = touchPoints;
        }

        public IList<TouchPoint> TouchPoints { get; private set; }
    }
}
