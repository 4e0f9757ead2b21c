/*
 * Extends DrawingBase with two layer textures. Brush strokes go to multiplyShaderTexture, shown by
 * multiplyShaderImage, and every other tool uses standardShaderTexture, shown by
 * standardShaderImage. drawingGL draws into mostRecentRenderTexture. SetTool copies that working
 * texture out to the old tool's layer and copies the new tool's layer in, so each layer keeps its
 * own content. SetBothTextures has to create both layers before SetTool or ClearPoints use them.
 * ClearPoints can ask for confirmation through a PIDialogBox and does the clearing in its
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarkerTool : DrawingBase
{
    public RawImage standardShaderImage;
    public RawImage multiplyShaderImage;

    public RenderTexture multiplyShaderTexture;
    public RenderTexture standardShaderTexture;

    /// <summary>
    /// Saving must come before loading. The working texture is copied to the current tool's layer
    /// first; otherwise loading the other layer would overwrite strokes not yet saved. Nothing is
    /// saved while the current tool is NONE.
    /// </summary>
    public override void SetTool(GL_TOOLS newTool, Color color, int size, float maxAlpha)
    {
        drawingGL.maxAlpha = maxAlpha;

        if (drawingGL.actualGlTool != GL_TOOLS.NONE)
        {
            if(drawingGL.actualGlTool == GL_TOOLS.BRUSH)
            {
                Graphics.Blit(drawingGL.mostRecentRenderTexture, multiplyShaderTexture);
                multiplyShaderImage.texture = multiplyShaderTexture;
            } else
            {
                Graphics.Blit(drawingGL.mostRecentRenderTexture, standardShaderTexture);
                standardShaderImage.texture = standardShaderTexture;
            }
        }
        
        // Every tool other than BRUSH uses the standard layer and pencil mode.
        if (newTool == GL_TOOLS.BRUSH)
        {
            Graphics.Blit(multiplyShaderTexture, drawingGL.mostRecentRenderTexture);
            drawingGL.paintToolPanel = multiplyShaderImage;
            drawingGL.SetToolToBrush();
        } else
        {
            Graphics.Blit(standardShaderTexture, drawingGL.mostRecentRenderTexture);
            drawingGL.paintToolPanel = standardShaderImage;
            drawingGL.SetToolToPencil();
        }

        drawingGL.SetToolSizePixels(size);
        drawingGL.color = color;

        // Makes the next saved point carry a settings header.
        didTheToolChange = true;
    }

    /// <summary>
    /// Result of the latest confirmation callback, returned by ClearPoints.
    /// </summary>
    bool r = false;

    /// <summary>
    /// In the editor, or when showPopup is false, the callback runs at once with the localized Yes
    /// text. On a device the dialog is created on first use and then reused, and the callback runs
    /// with the chosen button's text.
    /// </summary>
    public override bool ClearPoints(bool showPopup = false)
    {
        if (showPopup)
        { 
            if (!Application.isEditor)
            {
                if (dialogBox == null)
                {
                    dialogBox = PlatformManagerFactory.GetDialogBox();
                }
                string[] buttons = { TextManager.GetText("Yes"), TextManager.GetText("No") };
                dialogBox.ShowAlertDialogWithMultipleButtons(TextManager.GetText("Warning"),
                                                                TextManager.GetText("Are you sure you want to erase EVERYTHING?"), buttons, GetPIDialogBoxCallBack);
            }
            else
            {
                GetPIDialogBoxCallBack(TextManager.GetText("Yes"));
            }
        }
        else
        {
            GetPIDialogBoxCallBack(TextManager.GetText("Yes"));
        }

        return r;
    }

    private void GetPIDialogBoxCallBack(string result)
    {
        // Compared with the localized Yes text, so the answer must match the label given to the
        // first button.
        if (result == TextManager.GetText("Yes"))
        {
            base.ClearPoints(false);
            // After the base clear, both layers are overwritten from the working texture, so
            // neither keeps old strokes.
            Graphics.Blit(drawingGL.mostRecentRenderTexture, multiplyShaderTexture);
            Graphics.Blit(drawingGL.mostRecentRenderTexture, standardShaderTexture);
            r = true;
        }
        else
        {
            r = false;
        }
    }

    /// <summary>
    /// Resets and clears drawingGL, then creates two ARGB32 textures at drawingGL's render texture
    /// size with point filtering and clamping. Both are then seeded from the working texture.
    /// </summary>
    public void SetBothTextures()
    {

        drawingGL.ResetRenderTextures();
        drawingGL.Clear(false);

        standardShaderTexture = new RenderTexture(drawingGL.renderTextureWidth, drawingGL.renderTextureHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        standardShaderTexture.name = "standardShaderTexture";
        standardShaderTexture.filterMode = FilterMode.Point;
        standardShaderTexture.anisoLevel = 0;
        standardShaderTexture.antiAliasing = 1;
        standardShaderTexture.isPowerOfTwo = false;
        standardShaderTexture.wrapMode = TextureWrapMode.Clamp;
        standardShaderTexture.isPowerOfTwo = false;

        multiplyShaderTexture = new RenderTexture(drawingGL.renderTextureWidth, drawingGL.renderTextureHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        multiplyShaderTexture.name = "multiplyShaderTexture";
        multiplyShaderTexture.filterMode = FilterMode.Point;
        multiplyShaderTexture.anisoLevel = 0;
        multiplyShaderTexture.antiAliasing = 1;
        multiplyShaderTexture.isPowerOfTwo = false;
        multiplyShaderTexture.wrapMode = TextureWrapMode.Clamp;
        multiplyShaderTexture.isPowerOfTwo = false;

        Graphics.Blit(drawingGL.mostRecentRenderTexture, multiplyShaderTexture);
        Graphics.Blit(drawingGL.mostRecentRenderTexture, standardShaderTexture);
    }
}
