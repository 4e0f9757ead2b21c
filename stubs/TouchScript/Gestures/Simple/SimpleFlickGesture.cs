// Stand-in for TouchScript's SimpleFlickGesture (small working replacement of TouchScript; see README).
using UnityEngine;

namespace TouchScript.Gestures.Simple
{
    /// <summary>A flick that can be limited to one axis: the other component of the flick vector is dropped.</summary>
    public class SimpleFlickGesture : FlickGesture
    {
        public enum GestureDirection
        {
            Any,
            Horizontal,
            Vertical
        }

        public GestureDirection Direction = GestureDirection.Any;

        internal override Vector2 constrainFlick(Vector2 movement)
        {
            switch (Direction)
            {
                case GestureDirection.Horizontal:
                    return new Vector2(movement.x, 0f);
                case GestureDirection.Vertical:
                    return new Vector2(0f, movement.y);
                default:
                    return movement;
            }
        }
    }
}
