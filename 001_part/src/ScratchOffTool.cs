using UnityEngine;

/// <summary>
/// This tool simply erase the content of the drawingGL
/// using the initialTexture
/// </summary>
public class ScratchOffTool : DrawingBase{

    /// <summary>
    /// Any tool request becomes the eraser, which reveals initialTexture. The newTool argument is
    /// not used.
    /// </summary>
    public override void SetTool(GL_TOOLS newTool, Color color, int size, float maxAlpha)
    {
        drawingGL.maxAlpha = maxAlpha;
        drawingGL.SetColor(color);
        drawingGL.SetToolSizePixels(size);
        drawingGL.SetToolToEraser();
    }

    public void SetTexture(Texture2D texture)
    {
        drawingGL.initialTexture = texture;
    }
}
