/*
 * Places and sizes a plane and an overlay image once, at Start. A position chosen by platform
 * (editor, web player, or otherwise the Android value) goes to both objects. The plane is then
 * scaled to the secondary camera's orthographic view height, divided by the main transform's x
 * scale, with its width set by the canvas aspect ratio. The overlay image is scaled uniformly to
 * match the plane's height in canvas units.
 */
using UnityEngine;

public class GLPlanePositionCorrector : MonoBehaviour
{
    public Vector3 positionAndroid;
    public Vector3 positionPC;
    public Vector3 positionEditor;

    public Camera secondaryCamera;
    public RectTransform canvasRectTransform;
    public RectTransform mainRectTransform;
    public RectTransform backOverlayImage;
    public DrawingGL drawingGL;

    void Start()
    {
        ApplyCorrection();
    }

    void ApplyCorrection()
    {
        if (Application.isEditor)
        {
            transform.localPosition = positionEditor;
            backOverlayImage.transform.localPosition = positionEditor;
        }
        else if (Application.isWebPlayer)
        {
            transform.localPosition = positionPC;
            backOverlayImage.transform.localPosition = positionPC;
        }
        else
        {
            transform.localPosition = positionAndroid;
            backOverlayImage.transform.localPosition = positionAndroid;
        }

        if (canvasRectTransform != null && mainRectTransform != null && secondaryCamera != null)
        {
            // With orthographicSize 5 and main x scale 0.01, this gives 2 × 5 / 0.01 = 1000; a
            // 1920 × 1080 canvas then gives a width of 1000 × 1920 / 1080 ≈ 1778.
            float originalHeight = 2f * secondaryCamera.orthographicSize / mainRectTransform.localScale.x;
            transform.localScale = new Vector3(originalHeight * (canvasRectTransform.rect.width / canvasRectTransform.rect.height), originalHeight, 1);
        }

        // A plane height of 1000 over a 1080 canvas gives size ≈ 0.926.
        float size = transform.localScale.y / canvasRectTransform.rect.height;
        backOverlayImage.transform.localScale = new Vector3(size, size, size);
    }

    /// <summary>
    /// Moves only this transform, not the overlay image; every platform other than the web player
    /// gets the Android value.
    /// </summary>
    void SetTransformPosition(Vector3 _positionPC, Vector3 _positionAndroid)
    {
        if (Application.isWebPlayer)
        {
            transform.localPosition = _positionPC;
        }
        else
        {
            transform.localPosition = _positionAndroid;
        }
    }
}
