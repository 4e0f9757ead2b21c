// Helpers of the TouchScript replacement: touch centroids and screen units (small working replacement of TouchScript; see README).
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript.Utils
{
    /// <summary>Centre points of groups of touches.</summary>
    internal static class ClusterUtils
    {
        internal static Vector2 Centroid(IList<TouchPoint> touches, bool previous)
        {
            if (touches == null || touches.Count == 0)
                return Vector2.zero;
            float x = 0f, y = 0f;
            for (int i = 0; i < touches.Count; i++)
            {
                Vector2 p = previous ? touches[i].PreviousPosition : touches[i].Position;
                x += p.x;
                y += p.y;
            }
            return new Vector2(x / touches.Count, y / touches.Count);
        }
    }

    /// <summary>Centimetres to pixels through Screen.dpi (96 dpi when the screen reports none).</summary>
    internal static class ScreenUnits
    {
        internal static float Dpi
        {
            get { return Screen.dpi > 0f ? Screen.dpi : 96f; }
        }

        internal static float CmToPixels(float cm)
        {
            return cm * Dpi / 2.54f;
        }
    }
}
