/*
 * Paints touch strokes into a pair of alternating render textures that back a UI RawImage.
 * SetTouch turns touch phases into Stroke objects; each stroke is a chain of Segment quads that
 * keeps the tool material, texture, colour and radius in force when it began. PrintTexture renders
 * the pending strokes with the shared default material into a scratch render texture through this
 * object's Camera, whose OnPostRender draws the strokes queued on a stack. It then blits that mask
 * through each tool material onto the previous image. After each blit, SwitchActualRenderTexture
 * swaps which buffer is written next and which is shown. Initialize relies on Awake having created
 * the render textures, and fills both buffers with the start image.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Must sit on a GameObject with a Camera: Awake fetches it from there, and Unity calls
/// OnPostRender here after that camera renders.
/// </summary>
public class DrawingGL : MonoBehaviour
{
    /// <summary>
    /// Used as the default distance in SimplifyData, not as an angle: a point whose perpendicular
    /// offset from the line is at or below this, in the 0 to 1 ortho units strokes use, counts as
    /// lying on the line.
    /// </summary>
    private const float angleThreshold = 0.002f;

    private Camera camera;
    [HideInInspector]
    public GL_TOOLS actualGlTool;
    public Material brushMaterial;
    public Material eraserMaterial;
    public Material magicBrushMaterial;

    public Shader defaultStrokeShader;

    /// <summary>
    /// SortAndGetSprayTexture picks one of these at random for each spray stroke, so the array
    /// needs at least one texture when the spray tool is used.
    /// </summary>
    public Texture2D[] sprayTexture;
    public Texture2D brushTexture;
    public Texture2D pencilTexture;
    public Texture magicTexture;

    /// <summary>
    /// One alpha per tool, indexed by log2 of its GL_TOOLS flag: BRUSH (1) reads 0, ERASER (8)
    /// reads 3 and BUCKET (32) reads 5, so SetColor needs six entries.
    /// </summary>
    public float[] toolAlpha;

    /// <summary>
    /// renderTexture0 and renderTextureAux are the alternating pair that holds the painting.
    /// renderTexture1 is the camera's scratch target for stroke masks. inOrderToChangeRenderTexture
    /// is whichever member of the pair the next blit writes.
    /// </summary>
    private RenderTexture renderTexture0, renderTexture1, renderTextureAux, inOrderToChangeRenderTexture;
    /// <summary>
    /// The member of the pair written last; it is shown on paintToolPanel and passed to materials
    /// as _BackgroundTex.
    /// </summary>
    public RenderTexture mostRecentRenderTexture;

    public Color color;
    /// <summary>
    /// Stays -1 until SetToolSize runs; strokes take their size from the separate radius field.
    /// </summary>
    public float currentToolSize = -1;
    public float maxAlpha = 1f;

    public Color eraserColor = Color.white;
    /// <summary>
    /// PrintTexture moves strokes here once they have ended and been composited.
    /// </summary>
    public List<Stroke> strokesRecord = new List<Stroke>();
    /// <summary>
    /// Strokes started by SetTouch that PrintTexture has not yet retired; unfinished ones stay here
    /// and are drawn again on every PrintTexture call.
    /// </summary>
    List<Stroke> strokes = new List<Stroke>();
    /// <summary>
    /// Filled by PrintTexture just before camera.Render and drained by OnPostRender, so each render
    /// draws only the current group.
    /// </summary>
    Stack<Stroke> strokesToSraw = new Stack<Stroke>();
    /// <summary>
    /// Half the side of each stroke quad in GL.LoadOrtho units, where 0 to 1 spans the target: 0.01
    /// is 2.56 pixels on the default 256-pixel texture.
    /// </summary>
    private float radius = 0.01f;

    /// <summary>
    /// Read only by ResetRenderTextures, which Awake calls, so changes made later take effect only
    /// after another ResetRenderTextures.
    /// </summary>
    public int renderTextureWidth = 256;
    public int renderTextureHeight = 256;

    private TOUCH_TYPE actualTouchType;
    PIDialogBox dialogBox;

    /// <summary>
    /// Gates OnPostRender: while false it draws nothing, and queued strokes remain on the stack.
    /// </summary>
    private bool _allowPaint = false;
    public bool allowPaint
    {
        get { return _allowPaint; }
        set
        {
            _allowPaint = value;
        }
    }
    /// <summary>
    /// Blitted into both buffers on every clear; Initialize creates a white 2x2 one when none is
    /// assigned.
    /// </summary>
    public Texture initialTexture;
    public Texture overlayImage;
    public RawImage overlayImagePanel;
    public RawImage paintToolPanel;
    public bool enableTransparency;
    private Material currentMaterial;

    /// <summary>
    /// Called after each blit into inOrderToChangeRenderTexture: the buffer just written becomes
    /// mostRecentRenderTexture and the other becomes the next target. Starting with target Aux, one
    /// blit and switch leave target 0 and most recent Aux.
    /// </summary>
    void SwitchActualRenderTexture()
    {
        if(inOrderToChangeRenderTexture == renderTexture0)
        {
            inOrderToChangeRenderTexture = renderTextureAux;
            mostRecentRenderTexture = renderTexture0;
        }
        else
        {
            inOrderToChangeRenderTexture = renderTexture0;
            mostRecentRenderTexture = renderTextureAux;
        }
    }

    void Awake()
    {
        // A null targetTexture here lets PrintTexture assign renderTexture1 on its first call.
        camera = gameObject.GetComponent<Camera>();
        camera.targetTexture = null;
        // Shared by every Stroke for the GL pass, so it must exist before any DrawStroke, which
        // refuses to draw without it.
        Stroke.defaultMaterial = new Material(defaultStrokeShader);
        // Each render first clears to opaque black, so the stroke mask in renderTexture1 starts
        // empty for every group.
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = new Color(0, 0, 0, 1);
        ResetRenderTextures();
    }

    public void Initialize()
    {
        // Only this fallback canvas depends on enableTransparency: alpha 0 gives a transparent
        // white canvas, alpha 1 an opaque white one.
        if(initialTexture == null)
        {
            // Two by two is enough because Blit stretches the source over the whole target.
            Texture2D initialMaskTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            float alpha = enableTransparency ? 0 : 1;
            initialMaskTexture.SetPixel(0, 0, new Color(1, 1, 1, alpha));
            initialMaskTexture.SetPixel(1, 0, new Color(1, 1, 1, alpha));
            initialMaskTexture.SetPixel(0, 1, new Color(1, 1, 1, alpha));
            initialMaskTexture.SetPixel(1, 1, new Color(1, 1, 1, alpha));

            initialMaskTexture.Apply();

            initialTexture = initialMaskTexture;
        }

        // Painting stays enabled with no tool selected until a SetToolTo call; Clear then resets
        // both buffers without a prompt.
        allowPaint = true;
        actualGlTool = GL_TOOLS.NONE;
        if(overlayImage != null)
        {
            overlayImagePanel.texture = overlayImage;
        }
        Clear();
    }

    /// <summary>
    /// Creates all three textures with a 24-bit depth buffer, point filtering and clamping, and
    /// resets the roles so Aux is written next while 0 is shown. The new textures are not filled
    /// here; Clear fills the pair.
    /// </summary>
    public void ResetRenderTextures()
    {
        renderTexture0 = new RenderTexture(renderTextureWidth, renderTextureHeight, 24, RenderTextureFormat.ARGB32);
        renderTexture0.name = "PaintTexture0";
        renderTexture0.filterMode = FilterMode.Point;
        renderTexture0.anisoLevel = 0;
        renderTexture0.antiAliasing = 1;
        renderTexture0.isPowerOfTwo = false;
        renderTexture0.wrapMode = TextureWrapMode.Clamp;
        renderTexture0.isPowerOfTwo = false;

        renderTexture1 = new RenderTexture(renderTextureWidth, renderTextureHeight, 24, RenderTextureFormat.ARGB32);
        renderTexture1.name = "PaintTexture1";
        renderTexture1.filterMode = FilterMode.Point;
        renderTexture1.anisoLevel = 0;
        renderTexture1.antiAliasing = 1;
        renderTexture1.isPowerOfTwo = false;
        renderTexture1.wrapMode = TextureWrapMode.Clamp;
        renderTexture1.isPowerOfTwo = false;

        renderTextureAux = new RenderTexture(renderTextureWidth, renderTextureHeight, 24, RenderTextureFormat.ARGB32);
        renderTextureAux.name = "PaintTexture1";
        renderTextureAux.filterMode = FilterMode.Point;
        renderTextureAux.anisoLevel = 0;
        renderTextureAux.antiAliasing = 1;
        renderTextureAux.isPowerOfTwo = false;
        renderTextureAux.wrapMode = TextureWrapMode.Clamp;
        renderTextureAux.isPowerOfTwo = false;

        inOrderToChangeRenderTexture = renderTextureAux;
        mostRecentRenderTexture = renderTexture0; //şu anda ekranda görüntülediğimiz aslında.
    }

    //clears the canvas, sets the current render texture clear.
    public void Clear(bool showPopup = false)
    {
        // With showPopup outside the editor, clearing waits for GetPIDialogBoxCallBack after the
        // user answers; in the editor, or without a popup, it happens at once.
        if(showPopup)
        {
            if(Application.isEditor)
            {
                TrueClear();
            }
            else
            {
                // Fetched once and reused for later prompts.
                if (dialogBox == null)
                {
                    dialogBox = PlatformManagerFactory.GetDialogBox();
                }
                string[] buttonLabels = { TextManager.GetText("Yes"), TextManager.GetText("No") };
                dialogBox.ShowAlertDialogWithMultipleButtons(TextManager.GetText("Warning"), TextManager.GetText(("Are you sure you want to erase your art?")), buttonLabels, GetPIDialogBoxCallBack);
            }
        }
        else
        {
            TrueClear();
        }
        
    }
    /// <summary>
    /// Both buffers get the start image, so the next composite starts from a clean background
    /// whichever role each buffer holds; the panel is pointed at renderTexture0, which now holds
    /// that image.
    /// </summary>
    private void TrueClear()
    {
        Graphics.Blit(initialTexture, renderTexture0);
        Graphics.Blit(initialTexture, renderTextureAux);
        paintToolPanel.texture = renderTexture0;
    }

    /// <summary>
    /// Compares against the localized label, so the art is erased only when the answer equals
    /// TextManager's text for the Yes button.
    /// </summary>
    private void GetPIDialogBoxCallBack(string result)
    {
        if (result == TextManager.GetText("Yes"))
        {
            TrueClear();
        }
    }

    /// <summary>
    /// Picks uniformly from the whole array; the int overload of Random.Range excludes its upper
    /// bound.
    /// </summary>
    Texture SortAndGetSprayTexture()
    {
        return sprayTexture[UnityEngine.Random.Range(0, sprayTexture.Length)];
    }

    public void SetToolToBrush()
    {
        actualGlTool = GL_TOOLS.BRUSH;
    }

    public void SetToolToPencil()
    {
        actualGlTool = GL_TOOLS.PENCIL;
    }

    public void SetToolToSpray()
    {
        actualGlTool = GL_TOOLS.SPRAY;
    }

    public void SetToolToEraser()
    {
        actualGlTool = GL_TOOLS.ERASER;
    }

    public void SetToolToMagicBrush()
    {
        actualGlTool = GL_TOOLS.MAGIC_BRUSH;
    }

    public void SetToolToBucket()
    {
        actualGlTool = GL_TOOLS.BUCKET;
    }

    /// <summary>
    /// Divides by the orthographic size of AppController.mainCameraInUse rather than this
    /// component's camera: 10 pixels with a size of 5 give a radius of 2.
    /// </summary>
    public void SetToolSizePixels(int pixels)
    {
        Camera camera = AppController.mainCameraInUse;
        if (camera != null)
        {
            SetToolSize(pixels / camera.orthographicSize);
        }
        else
        {
            UnifyDebugger.LogError("Camera main is null");
        }
    }

    /// <summary>
    /// Affects only strokes begun afterwards; strokes already started keep their own radius.
    /// </summary>
    public void SetToolSize(float newSize)
    {
        currentToolSize = newSize;
        radius = newSize;
    }

    /// <summary>
    /// With NONE (-1) the colour is left unchanged. Otherwise the input alpha is replaced by
    /// toolAlpha at log2 of the tool's flag; for example SPRAY (4) reads index 2. Changing the tool
    /// later does not recompute this alpha, so call this after selecting the tool.
    /// </summary>
    public void SetColor(Color colorInput)
    {
        if((int)actualGlTool >= 0)
        {
            int toolIndex = (int)Mathf.Log((int)actualGlTool, 2);
            
            if(toolIndex >= 0 && toolIndex < 6)
            {
                color = new Color(colorInput.r, colorInput.g, colorInput.b, toolAlpha[toolIndex]);
            }
            else
            {
                color = colorInput;
            }
        }
    }

    /// <summary>
    /// Only BEGAN reads the current tool, colour and radius, and they are frozen into the new
    /// stroke. A BEGAN while a stroke is still unfinished starts a second one, and later MOVE
    /// events go to the newer stroke.
    /// </summary>
    public void SetTouch(Vector2 position, TOUCH_TYPE type)
    {
        // MOVE and END extend the newest unfinished stroke in the list and are ignored when there
        // is none.
        Stroke lastStroke = strokes.LastOrDefault();

        switch (type)
        {
            case TOUCH_TYPE.BEGAN:
                Stroke newStroke = new Stroke();
                Material materialToUse = null;
                Texture mainTextureToUse = null;
                Texture colorMapToUse = null;
                // A value of -1 makes ApplySettingsToMaterial leave that property as it is; the
                // eraser keeps -1 for _MaxAlpha.
                float maxAlphaToUse = -1f;
                float alphaMultiplierToUse = -1f;
                Color colorToUse = color;

                switch (actualGlTool)
                {
                    case GL_TOOLS.BRUSH:
                        materialToUse = brushMaterial;
                        mainTextureToUse = brushTexture;
                        maxAlphaToUse = maxAlpha;
                        break;
                    case GL_TOOLS.BUCKET:
                        // Returns before any stroke is created.
                        UnifyDebugger.Message("Drawing gl has no implementation over the bucket tool.");
                        return;
                    case GL_TOOLS.ERASER:
                        mainTextureToUse = brushTexture;
                        materialToUse = eraserMaterial;
                        // The eraser's own slot: log2 of its flag, as SetColor indexes toolAlpha.
                        alphaMultiplierToUse = toolAlpha[(int)Mathf.Log((int)GL_TOOLS.ERASER, 2)];
                        // The eraser paints eraserColor; with transparency enabled its alpha
                        // becomes 0, the same alpha as the fallback canvas Initialize builds.
                        colorToUse = eraserColor;
                        if (enableTransparency)
                        {
                            colorToUse.a = 0f;
                        }
                        break;
                    case GL_TOOLS.MAGIC_BRUSH:
                        materialToUse = magicBrushMaterial;
                        mainTextureToUse = brushTexture;
                        maxAlphaToUse = maxAlpha;
                        colorMapToUse = magicTexture;
                        alphaMultiplierToUse = toolAlpha[(int)Mathf.Log((int)GL_TOOLS.MAGIC_BRUSH, 2)];
                        // White regardless of SetColor; magicTexture reaches the material as
                        // _ColorMap.
                        colorToUse = Color.white;
                        break;
                    case GL_TOOLS.PENCIL:
                        materialToUse = brushMaterial;
                        mainTextureToUse = brushTexture;
                        maxAlphaToUse = maxAlpha;
                        break;
                    case GL_TOOLS.SPRAY:
                        materialToUse = brushMaterial;
                        mainTextureToUse = SortAndGetSprayTexture();
                        maxAlphaToUse = maxAlpha;
                        break;
                }

                // With NONE no case matches, so no material is set and no stroke is started.
                if (materialToUse == null)
                {
                    return;
                }
                // The stroke stores its start point but no segment yet; nothing is drawn until a
                // MOVE or END adds one.
                newStroke.StartStroke(materialToUse, colorToUse, radius, mainTextureToUse, actualGlTool, position, maxAlphaToUse, alphaMultiplierToUse, colorMapToUse);
                strokes.Add(newStroke);
                break;
            case TOUCH_TYPE.MOVE:
                if (lastStroke == null || lastStroke.ended)
                {
                    break;
                }
                lastStroke.AddStrokeProgress(position);
                break;
            case TOUCH_TYPE.END:
                if (lastStroke == null || lastStroke.ended)
                {
                    break;
                }
                // Adds a final segment and marks the stroke ended, after which PrintTexture
                // retires it to strokesRecord.
                lastStroke.AddStrokeEnd(position);
                break;
            case TOUCH_TYPE.NONE:
                UnifyDebugger.LogError("Could not identify the touch type..");
                break;
        }
    }

    //used by the stroke itself.
    public class Segment
    {
        //stuff for this stroke objects.
        public Dictionary<string, Vector3> positions = new Dictionary<string, Vector3>();
        public StrokeSettings strokeSettings;
        
        /// <summary>
        /// In the 0 to 1 coordinates that GL.LoadOrtho sets up in DrawStroke.
        /// </summary>
        public Vector2 initialPosition = Vector2.zero, finalPosition = Vector2.zero;
        public float radiusToUse;
        bool segmentSet = false;
        /// <summary>
        /// When false, the end-cap corners are built but neither rotated nor drawn.
        /// </summary>
        public bool useRotationOnEndTouch = true;
        /// <summary>
        /// For any tool but spray, lays out three quads along +x from initialPosition, each
        /// 2×radius tall: a begin cap of width radius behind the start, a middle as long as the
        /// segment, and an end cap of width radius past it. They are then rotated about
        /// initialPosition onto the segment direction. Spray instead builds one 2×radius square
        /// centred on finalPosition with a random rotation. A repeat call rebuilds the corners from
        /// scratch.
        /// </summary>
        public void SetSegment(StrokeSettings _strokeSettings, Vector2 _initialPosition, Vector2 _finalPosition, float _radiusToUse)
        {
            strokeSettings = _strokeSettings;

            initialPosition = _initialPosition;
            finalPosition = _finalPosition;
            radiusToUse = _radiusToUse;

            if (segmentSet)
            {
                UnifyDebugger.Log("Overwriting segment.");
            }

            segmentSet = true;

            positions.Clear();

            Matrix4x4 trs = Matrix4x4.identity;
            Vector3 translation = new Vector3(0, 0, 0.0f);
            Vector3 scale = new Vector3(1, 1, 1);
            Matrix4x4 matrixInitialPosition = new Matrix4x4();
            Matrix4x4 matrixInitialPositionInverted = new Matrix4x4();
            Quaternion rotation = Quaternion.identity;
            float angle = 0;
            if (strokeSettings.toolUsed != GL_TOOLS.SPRAY)
            {
                // From (0,0) to (0,1) this gives −90°, and the inverse rotation below turns +x by
                // +90° onto +y; from (0,0) to (1,0) it gives 0 and the quads stay horizontal.
                angle = FindAngle(initialPosition, finalPosition);
                float quadAuxMagnitude = ResultVectorMagnetude(finalPosition, initialPosition);

                // In each key the first digit picks the left (0) or right (1) edge and the second
                // the bottom (0) or top (1), matching the texture coordinates DrawGlSegment gives
                // them.
                positions.Add("began00", new Vector3(initialPosition.x - radiusToUse, initialPosition.y - radiusToUse, 0));
                positions.Add("began01", new Vector3(initialPosition.x - radiusToUse, initialPosition.y + radiusToUse, 0));
                positions.Add("began11", new Vector3(initialPosition.x, initialPosition.y + radiusToUse, 0));
                positions.Add("began10", new Vector3(initialPosition.x, initialPosition.y - radiusToUse, 0));

                positions.Add("mid00", new Vector3(initialPosition.x, initialPosition.y - radiusToUse, 0));
                positions.Add("mid01", new Vector3(initialPosition.x, initialPosition.y + radiusToUse, 0));
                positions.Add("mid11", new Vector3(initialPosition.x + quadAuxMagnitude, initialPosition.y + radiusToUse, 0));
                positions.Add("mid10", new Vector3(initialPosition.x + quadAuxMagnitude, initialPosition.y - radiusToUse, 0));

                positions.Add("end00", new Vector3(initialPosition.x + quadAuxMagnitude, initialPosition.y - radiusToUse, 0));
                positions.Add("end01", new Vector3(initialPosition.x + quadAuxMagnitude, initialPosition.y + radiusToUse, 0));
                positions.Add("end11", new Vector3(initialPosition.x + quadAuxMagnitude + radiusToUse, initialPosition.y + radiusToUse, 0));
                positions.Add("end10", new Vector3(initialPosition.x + quadAuxMagnitude + radiusToUse, initialPosition.y - radiusToUse, 0));

                rotation = Quaternion.Euler(new Vector3(0, 0, angle));

                matrixInitialPosition.SetTRS(new Vector3(initialPosition.x, initialPosition.y, 0), Quaternion.identity, Vector3.one);
                matrixInitialPositionInverted.SetTRS(new Vector3(-initialPosition.x, -initialPosition.y, 0), Quaternion.identity, Vector3.one);
            }
            else
            {
                // Whole degrees from 0 to 358; a spray dab ignores the segment direction and its
                // start point.
                angle = UnityEngine.Random.Range(0, 359);
                positions.Add("mid00", new Vector3(finalPosition.x - radiusToUse, finalPosition.y - radiusToUse, 0));
                positions.Add("mid01", new Vector3(finalPosition.x - radiusToUse, finalPosition.y + radiusToUse, 0));
                positions.Add("mid11", new Vector3(finalPosition.x + radiusToUse, finalPosition.y + radiusToUse, 0));
                positions.Add("mid10", new Vector3(finalPosition.x + radiusToUse, finalPosition.y - radiusToUse, 0));

                rotation = Quaternion.Euler(new Vector3(0, 0, angle));

                matrixInitialPosition.SetTRS(new Vector3(finalPosition.x, finalPosition.y, 0), Quaternion.identity, Vector3.one);
                matrixInitialPositionInverted.SetTRS(new Vector3(-finalPosition.x, -finalPosition.y, 0), Quaternion.identity, Vector3.one);
            }

            trs.SetTRS(translation, rotation, scale);
            // T(p)·R·T(−p) maps x to p + R(x − p), a rotation about the anchor point; only its
            // inverse is applied below, which rotates by −angle about that point.
            Matrix4x4 matrix = matrixInitialPosition * trs * matrixInitialPositionInverted;
            trs = matrix;

            if (positions.ContainsKey("began00"))
            {
                positions["began00"] = trs.inverse.MultiplyPoint3x4(positions["began00"]);
                positions["began01"] = trs.inverse.MultiplyPoint3x4(positions["began01"]);
                positions["began11"] = trs.inverse.MultiplyPoint3x4(positions["began11"]);
                positions["began10"] = trs.inverse.MultiplyPoint3x4(positions["began10"]);
            }
            if (positions.ContainsKey("mid00"))
            {
                positions["mid00"] = trs.inverse.MultiplyPoint3x4(positions["mid00"]);
                positions["mid01"] = trs.inverse.MultiplyPoint3x4(positions["mid01"]);
                positions["mid11"] = trs.inverse.MultiplyPoint3x4(positions["mid11"]);
                positions["mid10"] = trs.inverse.MultiplyPoint3x4(positions["mid10"]);
            }
            if (positions.ContainsKey("end00") && useRotationOnEndTouch)
            {
                positions["end00"] = trs.inverse.MultiplyPoint3x4(positions["end00"]);
                positions["end01"] = trs.inverse.MultiplyPoint3x4(positions["end01"]);
                positions["end11"] = trs.inverse.MultiplyPoint3x4(positions["end11"]);
                positions["end10"] = trs.inverse.MultiplyPoint3x4(positions["end10"]);
            }
        }

        /// <summary>
        /// Returns minus the segment's counter-clockwise angle from +x, in degrees for
        /// Quaternion.Euler: Atan2 gets x before y, so it yields 90° − θ, and subtracting 90°
        /// leaves −θ.
        /// </summary>
        float FindAngle(Vector3 vector0, Vector3 vector1)
        {
            Vector3 resultVector = vector1 - vector0;
            float result = Mathf.Atan2(resultVector.x, resultVector.y) - Mathf.PI / 2;
            return result * 180 / Mathf.PI;
        }

        float ResultVectorMagnetude(Vector3 finalVector, Vector3 initialVector)
        {
            return (finalVector - initialVector).magnitude;
        }

        /// <summary>
        /// Emits vertices only, so it must run between GL.Begin(GL.QUADS) and GL.End, as in
        /// DrawStroke; each run of four calls forms one quad. The caps take the left and right
        /// halves of the texture and the middle stretches its centre column (u = 0.5), so a round
        /// brush texture gives a segment with rounded ends.
        /// </summary>
        public void DrawGlSegment()
        {
            if (strokeSettings.toolUsed != GL_TOOLS.SPRAY)
            {
                if (positions.ContainsKey("began00"))
                {
                    GL.TexCoord(new Vector3(0, 0, 0));
                    GL.Vertex3(positions["began00"].x, positions["began00"].y, 0);
                    GL.TexCoord(new Vector3(0, 1, 0));
                    GL.Vertex3(positions["began01"].x, positions["began01"].y, 0);
                    GL.TexCoord(new Vector3(0.5f, 1, 0));
                    GL.Vertex3(positions["began11"].x, positions["began11"].y, 0);
                    GL.TexCoord(new Vector3(0.5f, 0, 0));
                    GL.Vertex3(positions["began10"].x, positions["began10"].y, 0);

                }
                else
                {
                    UnifyDebugger.LogError("Could not get segment beginning.");
                }

                if (positions.ContainsKey("mid00"))
                {
                    GL.TexCoord(new Vector3(0.5f, 0, 0));
                    GL.Vertex3(positions["mid00"].x, positions["mid00"].y, 0);
                    GL.TexCoord(new Vector3(0.5f, 1, 0));
                    GL.Vertex3(positions["mid01"].x, positions["mid01"].y, 0);
                    GL.TexCoord(new Vector3(0.5f, 1, 0));
                    GL.Vertex3(positions["mid11"].x, positions["mid11"].y, 0);
                    GL.TexCoord(new Vector3(0.5f, 0, 0));
                    GL.Vertex3(positions["mid10"].x, positions["mid10"].y, 0);

                }
                else
                {
                    UnifyDebugger.LogError("Could not get segment middle.");
                }
                if (positions.ContainsKey("end00") && useRotationOnEndTouch)
                {
                    GL.TexCoord(new Vector3(0.5f, 0, 0));
                    GL.Vertex3(positions["end00"].x, positions["end00"].y, 0);
                    GL.TexCoord(new Vector3(0.5f, 1, 0));
                    GL.Vertex3(positions["end01"].x, positions["end01"].y, 0);
                    GL.TexCoord(new Vector3(1, 1, 0));
                    GL.Vertex3(positions["end11"].x, positions["end11"].y, 0);
                    GL.TexCoord(new Vector3(1, 0, 0));
                    GL.Vertex3(positions["end10"].x, positions["end10"].y, 0);
                }
                else
                {
                    UnifyDebugger.LogError("Could not get segment end.");
                }

            }
            else
            {
                // A spray dab maps the whole texture onto its square.
                if (positions.ContainsKey("mid00"))
                {
                    GL.TexCoord(new Vector3(0, 0, 0));
                    GL.Vertex3(positions["mid00"].x, positions["mid00"].y, 0);
                    GL.TexCoord(new Vector3(0, 1, 0));
                    GL.Vertex3(positions["mid01"].x, positions["mid01"].y, 0);
                    GL.TexCoord(new Vector3(1, 1, 0));
                    GL.Vertex3(positions["mid11"].x, positions["mid11"].y, 0);
                    GL.TexCoord(new Vector3(1, 0, 0));
                    GL.Vertex3(positions["mid10"].x, positions["mid10"].y, 0);
                }
                else
                {
                    UnifyDebugger.LogError("Could not get segment spray middle.");
                }
            }
        }
    }

    /// <summary>
    /// Per-stroke values that ApplySettingsToMaterial copies into a tool material; -1 for either
    /// alpha and a null colour map mean the material's own value is kept.
    /// </summary>
    public class StrokeSettings
    {
        public GL_TOOLS toolUsed;
        public Color colorToUse = Color.black;
        public Material materialToUse;
        public Texture mainTextureToUse;
        public Texture colorMapToUse;
        public float maxAlphaToUse = 1f;
        public float alphaMultiplierToUse = -1;
        public StrokeSettings()
        {

        }
        public StrokeSettings(Material _materialToUse, Color _colorToUse, Texture _mainTextureToUse, GL_TOOLS _toolUsed, float _maxAlphaToUse = 1f, float _alphaMultiplierToUse = -1, Texture _colorMapToUse = null)
        {
            toolUsed = _toolUsed;
            materialToUse = _materialToUse;
            colorToUse = _colorToUse;
            mainTextureToUse = _mainTextureToUse;

            maxAlphaToUse = _maxAlphaToUse;
            alphaMultiplierToUse = _alphaMultiplierToUse;
            colorMapToUse = _colorMapToUse;
        }

        /// <summary>
        /// Sets only properties the material declares. Skipped values keep whatever an earlier call
        /// left on the material, which PrintTexture shares among all strokes using it.
        /// </summary>
        public void ApplySettingsToMaterial(Material targetMaterial)
        {
            if(targetMaterial == null)
            {
                UnifyDebugger.LogError("Targe material is null");
                return;
            }

            if (targetMaterial.HasProperty("_ColorMap") && colorMapToUse != null)
            {
                targetMaterial.SetTexture("_ColorMap", colorMapToUse);
            }

            if (targetMaterial.HasProperty("_MaxAlpha") && maxAlphaToUse >= 0)
            {
                targetMaterial.SetFloat("_MaxAlpha", maxAlphaToUse);
            }

            if (targetMaterial.HasProperty("_AlphaMultiplier") && alphaMultiplierToUse >= 0)
            {
                targetMaterial.SetFloat("_AlphaMultiplier", alphaMultiplierToUse);
            }

            if (targetMaterial.HasProperty("_Color"))
            {
                targetMaterial.SetColor("_Color", colorToUse);
            }
        }
    }

    /// <summary>
    /// Each AddStrokeProgress adds a segment from the previous finalPosition to the new point, so
    /// the segments join end to start.
    /// </summary>
    public class Stroke
    {
        /// <summary>
        /// Set in Awake. DrawStroke draws every stroke with it and only swaps its main texture; the
        /// tool material comes in later, when PrintTexture blits the rendered mask.
        /// </summary>
        public static Material defaultMaterial;

        private bool strokeStarted = false;
        public List<Segment> segments = new List<Segment>();
        public bool ended = false;
        public float defaultRadiusToUse;

        public StrokeSettings strokeSettings = new StrokeSettings();

        /// <summary>
        /// Runs once per Stroke; a second call logs and keeps the first settings. It fills the
        /// existing strokeSettings and creates no segment.
        /// </summary>
        public void StartStroke(Material _materialToUse, Color _colorToUse, float _radiusToUse, Texture _mainTextureToUse, GL_TOOLS _toolUsed, Vector2 _initialPosition, float _maxAlphaToUse = 1f, float _alphaMultiplierToUse = -1, Texture _colorMapToUse = null)
        {
            if(strokeStarted)
            {
                UnifyDebugger.LogWarning("Stroke already initialized.");
                return;
            }
            strokeStarted = true;
            strokeSettings.toolUsed= _toolUsed;
            strokeSettings.materialToUse = _materialToUse;
            strokeSettings.colorToUse = _colorToUse;
            strokeSettings.mainTextureToUse = _mainTextureToUse;
            strokeSettings.maxAlphaToUse = _maxAlphaToUse;
            strokeSettings.alphaMultiplierToUse = _alphaMultiplierToUse;
            strokeSettings.colorMapToUse = _colorMapToUse;

            initialPosition = _initialPosition;
            finalPosition = _initialPosition;
            defaultRadiusToUse = _radiusToUse;
            ended = false;
        }

        /// <summary>
        /// Merges runs of segments whose end points lie within distanceThreshold of the line from
        /// the anchor segment's start, extending the anchor's finalPosition. For (0,0)→(1,0)→(2,0),
        /// point (1,0) is 0 away from the line to (2,0), so the second segment is removed and the
        /// first ends at (2,0). For (0,0)→(1,0)→(1,1), the offset is sin 45° ≈ 0.71 and both
        /// segments stay.
        /// </summary>
        public void SimplifyData(float distanceThreshold = angleThreshold)
        {
            if (segments.Count > 1)
            {
                int iStart = 0;
                int iEnd = 1;

                while (iEnd < segments.Count)
                {
                    Vector3 e0 = segments[iEnd].finalPosition - segments[iStart].initialPosition;
                    bool remove = true;
                    for (int j = iStart; j < iEnd; j++)
                    {
                        Vector3 e1 = segments[j].finalPosition - segments[iStart].initialPosition;
                        // |e1| times the sine of the angle between e1 and e0 is the perpendicular
                        // distance of segment j's end from that line.
                        if (e1.magnitude * Mathf.Sin(Vector2.Angle(e0, e1) * Mathf.Deg2Rad) > distanceThreshold)
                        {
                            remove = false;
                            break;
                        }
                    }
                    if (!remove)
                    {
                        // A point too far off the line closes the run before iEnd: the segments
                        // after iStart up to iEnd − 1 are folded into iStart, and the scan
                        // restarts one segment later.
                        if (iEnd - 1 - iStart > 0)
                        {
                            segments[iStart].finalPosition = segments[iEnd - 1].finalPosition;
                            segments.RemoveRange(iStart + 1, iEnd - 1 - iStart);
                        }
                        iStart += 1;
                        iEnd = iStart + 1;
                    }
                    else
                    {
                        int nextIEnd = iEnd + 1;
                        // Once the run reaches the last segments, everything up to iEnd is folded
                        // into iStart at once, since the loop may end before another check.
                        if (nextIEnd >= segments.Count - 1)
                        {
                            segments[iStart].finalPosition = segments[iEnd].finalPosition;
                            segments.RemoveRange(iStart + 1, iEnd - iStart);
                        }
                        iEnd = nextIEnd;
                    }
                }
            }
        }

        /// <summary>
        /// initialPosition is where unconsumed drawing begins; finalPosition is the last point
        /// added and the start of the next segment.
        /// </summary>
        public Vector2 initialPosition = Vector2.zero, finalPosition = Vector2.zero;
        public void AddStrokeProgress(Vector2 newPosition)
        {
            Segment newSegment = new Segment();
            newSegment.SetSegment(strokeSettings, finalPosition, newPosition, defaultRadiusToUse);
            segments.Add(newSegment);
            finalPosition = newPosition;
            ended = false;
        }

        /// <summary>
        /// Takes an explicit radius, so one stroke can vary its width from segment to segment.
        /// </summary>
        public void AddStrokeProgress(Vector2 newPosition, float radiusToUse)
        {
            Segment newSegment = new Segment();
            newSegment.SetSegment(strokeSettings, finalPosition, newPosition, radiusToUse);
            segments.Add(newSegment);
            finalPosition = newPosition;
            ended = false;
        }

        public void AddStrokeEnd(Vector2 newPosition)
        {
            AddStrokeProgress(newPosition);
            ended = true;
        }

        /// <summary>
        /// Draws all segments as GL quads in 0 to 1 ortho coordinates into the active render
        /// target, using defaultMaterial with this stroke's main texture; the tool material is not
        /// used here. With consumeStroke the segments are discarded afterwards. OnPostRender passes
        /// false, so an unfinished stroke keeps every segment and is drawn whole each time.
        /// </summary>
        public void DrawStroke(bool consumeStroke = true)
        {
            if(!strokeSettings.materialToUse)
            {
                UnifyDebugger.LogError("Material not set.");
                return;
            }            
            if (defaultMaterial == null)
            {
                UnifyDebugger.LogError("Default stroke material is null");
                return;
            }

            defaultMaterial.mainTexture = strokeSettings.mainTextureToUse;

            // PushMatrix and PopMatrix keep LoadOrtho from leaving its matrices in place for later
            // drawing.
            GL.PushMatrix();
            defaultMaterial.SetPass(0);
            GL.LoadOrtho();
            GL.Begin(GL.QUADS);
            foreach (Segment segment in segments)
            {
                segment.DrawGlSegment();
            }
            GL.End();
            GL.PopMatrix();

            if (consumeStroke)
            {
                segments.Clear();
                initialPosition = finalPosition;
            }
        }
    }

    /// <summary>
    /// Composites a mask through a caller-supplied material without any strokes. The settings are
    /// applied, the current image goes in as _BackgroundTex, the result is written into the other
    /// buffer, and the roles swap so the panel shows it.
    /// </summary>
    public void ApplyCustomTool(Texture maskTexture, Material customMaterial, StrokeSettings customStrokeSettings)
    {
        customStrokeSettings.ApplySettingsToMaterial(customMaterial);
        if(customMaterial.HasProperty("_BackgroundTex") && mostRecentRenderTexture != null)
        {
            customMaterial.SetTexture("_BackgroundTex", mostRecentRenderTexture);
        }

        Graphics.Blit(maskTexture, inOrderToChangeRenderTexture, customMaterial);
        SwitchActualRenderTexture();

        paintToolPanel.texture = mostRecentRenderTexture;
    }

    /// <summary>
    /// Commits the input given to SetTouch. Each material-and-colour group is processed separately:
    /// its strokes are queued, camera.Render clears renderTexture1 to black and triggers
    /// OnPostRender to draw them, and renderTexture1 is then blitted through the group's material,
    /// with the previous image as _BackgroundTex, into the other buffer.
    /// </summary>
    public void PrintTexture()
    {
        if (renderTexture0 == null || renderTexture1 == null || renderTextureAux == null)
        {
            ResetRenderTextures();
        }

        // The camera targets renderTexture1 only during this method; the target is set back to
        // null at the end.
        if (camera.targetTexture == null)
        {
            camera.targetTexture = renderTexture1;
        }

        // Strokes are first grouped by material and then, within each material group, by colour.
        foreach (var group in strokes.GroupBy(x => x.strokeSettings.materialToUse))
        {
            // Colour is shared material state, so strokes with one material but different colours
            // need separate passes.
            foreach (var groupColor in group.ToArray().GroupBy(x => x.strokeSettings.colorToUse))
            {
                //at this point, the group.Key will be the strokeSettings.materialToUse

                bool hasApplied = false;
                foreach (Stroke stroke in groupColor)
                {
                    // Only the first stroke's settings reach the material; the others share its
                    // colour, but their remaining settings, such as alpha values, are not applied.
                    if (!hasApplied)
                    {
                        stroke.strokeSettings.ApplySettingsToMaterial(group.Key);
                        hasApplied = true;
                    }
                    strokesToSraw.Push(stroke);

                    // Ended strokes are drawn this once and retired; unended ones stay in strokes
                    // and are drawn again, with their new points, on the next call.
                    if (stroke.ended)
                    {
                        strokes.Remove(stroke);
                        strokesRecord.Add(stroke);
                    }

                }
                // Synchronous: when painting is allowed, OnPostRender empties strokesToSraw during
                // this call, before the blit below.
                camera.Render();

                if(group.Key.HasProperty("_BackgroundTex") && mostRecentRenderTexture != null)
                {
                    group.Key.SetTexture("_BackgroundTex", mostRecentRenderTexture);
                }

                bool pass = group.Key.SetPass(0);
                // Writes the group's result into the buffer that is not shown, then swaps roles,
                // so the next group composites onto this result.
                Graphics.Blit(renderTexture1, inOrderToChangeRenderTexture, group.Key);
                SwitchActualRenderTexture();
            }
        }

        camera.targetTexture = null;
        paintToolPanel.texture = mostRecentRenderTexture;
    }

    /// <summary>
    /// Unity calls this after this camera renders, while renderTexture1 is still the active target,
    /// so the strokes land in the mask. Popping draws them in reverse of the order PrintTexture
    /// pushed them.
    /// </summary>
    void OnPostRender()
    {
        if(_allowPaint)
        {
            while (strokesToSraw.Count > 0)
            {
                strokesToSraw.Pop().DrawStroke(false);
            }
        }
    }
}
