// Stand-in for TouchScript's TouchPoint and touch layer (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
    /// <summary>
    /// One finger (or the mouse) on the screen, from the frame it lands until it lifts. The same
    /// object lives for the whole touch; TouchManager updates Position and PreviousPosition each frame.
    /// </summary>
    public class TouchPoint
    {
        public TouchPoint(int id, Vector2 position)
        {
            Id = id;
            Position = position;
            PreviousPosition = position;
            StartPosition = position;
            StartTime = Time.time;
            AddHistory(StartTime, position);
        }

        /// <summary>Unique for the session: ids count up from 0 and are never reused.</summary>
        public int Id { get; private set; }

        /// <summary>Screen position in pixels (origin bottom left).</summary>
        public Vector2 Position { get; internal set; }

        /// <summary>Position at the end of the previous frame (equal to Position when the touch did not move).</summary>
        public Vector2 PreviousPosition { get; internal set; }

        /// <summary>The raycast hit found when the touch landed (default when nothing was hit).</summary>
        public RaycastHit Hit { get; internal set; }

        /// <summary>The transform of the collider the touch landed on, or null.</summary>
        public Transform Target { get; internal set; }

        /// <summary>The layer (camera) that found the target; never null.</summary>
        public TouchLayer Layer { get; internal set; }

        internal Vector2 StartPosition;
        internal float StartTime;

        // Recent (time, position) samples, used by the flick gestures.
        internal readonly List<KeyValuePair<float, Vector2>> History = new List<KeyValuePair<float, Vector2>>();

        internal void AddHistory(float time, Vector2 position)
        {
            History.Add(new KeyValuePair<float, Vector2>(time, position));
            // Only the last second is ever looked at.
            while (History.Count > 2 && History[0].Key < time - 1f)
                History.RemoveAt(0);
        }

        public override string ToString()
        {
            return "Touch " + Id + " at " + Position;
        }
    }

    /// <summary>
    /// The camera through which a touch was hit-tested.
    /// </summary>
    public class TouchLayer
    {
        internal TouchLayer(Camera camera)
        {
            Camera = camera;
        }

        public Camera Camera { get; private set; }
    }
}
