/*
 * Draws, in the editor, two red 50-unit bars across the top and bottom of the VerticalHeight area;
 * with height 1000 their centres sit at y ±475.
 */
using UnityEngine;

public class HUDCameraGizmo : MonoBehaviour
{
    void OnDrawGizmos()
    {
        float barHeight = 50f;
        float upperLowerCoor = (AppController.VerticalHeight / 2f) - (barHeight / 2f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.red;
        Gizmos.DrawCube(new Vector3(0f, upperLowerCoor, -2990f), new Vector3(AppController.VerticalWidth, barHeight, 0f));
        Gizmos.DrawCube(new Vector3(0f, -upperLowerCoor, -2990f), new Vector3(AppController.VerticalWidth, barHeight, 0f));
    }
}
