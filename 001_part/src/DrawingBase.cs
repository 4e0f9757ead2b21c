/*
 * Turns pointer input into panel-relative strokes fed to a DrawingGL, and saves and restores those
 * strokes as a text string in PlayerPrefs under playerPrefsPrefix plus a URL. The touch handlers
 * convert the mouse position to 0..1 coordinates across drawingPanel and pass each event to
 * drawingGL. SavePoints walks drawingGL.strokesRecord and builds drawPoints. LoadPoints parses
 * that string back into a TouchMap and replays it through SetTool and SetTouch. SetTool is empty
 * here, so a subclass supplies how a tool is applied. While busy is set, the touch handlers,
 * ErasePoints, ClearPoints and LoadPoints return early.
 */
using UnityEngine;
using System;

public class DrawingBase : MonoBehaviour
{
    /// <summary>
    /// Passed to each stroke's SimplifyData just before saving.
    /// </summary>
    public float simplificationThreshold = 0.012f;
    /// <summary>
    /// Joined with the URL argument to form the PlayerPrefs key, so each URL keeps its own saved
    /// drawing.
    /// </summary>
    public readonly string playerPrefsPrefix = "MarkerPoints";
    public DrawingGL drawingGL;
    public RectTransform drawingPanel;
    public Coroutine coroutine;
    private bool busy = false;
    /// <summary>
    /// The y captured at the start of a stroke while HorizontalLock is on; later points of that
    /// stroke reuse it.
    /// </summary>
    private float _startingY;

    [HideInInspector]
    public Action onFinishLoadcallback;

    /// <summary>
    /// Holds the serialized strokes: built up by SavePoints through
    /// Vector3AndTOUCH_TYPEToAddOnString, and set to the stored string by LoadPoints.
    /// </summary>
    public string drawPoints;

    /// <summary>
    /// Parsed form of drawPoints as parallel arrays with one entry per header chunk; points[i] and
    /// touchTypes[i] have the same length and pair up index by index.
    /// </summary>
    private struct TouchMap
    {
        public GL_TOOLS[] tools;
        public Color[] colors;
        public float[] sizes;
        public float[] maxAlphas;
        public Vector3[][] points;
        public TOUCH_TYPE[][] touchTypes;
    }

    protected PIDialogBox dialogBox;

    /// <summary>
    /// Set by SavePoints when a stroke's settings differ from the previous one, and by
    /// MarkerTool.SetTool; it decides whether the next written point is preceded by a settings
    /// header.
    /// </summary>
    protected bool _didTheToolChange = false;
    public bool didTheToolChange { get { return _didTheToolChange; } set { _didTheToolChange = value; } }

    [SerializeField, HideInInspector]
    protected bool _horizontalLock = false;
    public bool HorizontalLock { get { return _horizontalLock; } set { _horizontalLock = value; } }

    public float StartingY { get { return _startingY; } set { _startingY = value; } }

    /// <summary>
    /// Replays chunks in order: the chunk's settings are applied, all its points are sent, then the
    /// texture is printed once. SetTool gets size 1 and SetToolSize then applies the stored size.
    /// With no chunks the loops do nothing and only the callback runs.
    /// </summary>
    void LoadCouroutine(TouchMap data)
    {
        for(int i = 0; i < data.tools.Length; i++) {
            SetTool(data.tools[i], data.colors[i], 1, data.maxAlphas[i]);
            drawingGL.SetToolSize(data.sizes[i]);

            for(int j = 0; j < data.points[i].Length; j++) {
                drawingGL.SetTouch(data.points[i][j], data.touchTypes[i][j]);
            }
            drawingGL.PrintTexture();
        }

        if(onFinishLoadcallback != null)
        {
            onFinishLoadcallback();
            onFinishLoadcallback = null;
        }
    }

    /// <summary>
    /// Starts a stroke; the texture is printed only on move and end, not here.
    /// </summary>
    public virtual void OnStartTouch() {

        if(busy) {
            return;
        }

        // The drag threshold is set to 0 for the duration of the stroke and restored in
        // OnEndTouch.
        if(AppController.instance != null) {
            AppController.instance.SetUIDragThreshold(0);
        }

        Vector3 currentInput = GetNormalizedMousePosition(TOUCH_TYPE.BEGAN);
        drawingGL.SetTouch(currentInput, TOUCH_TYPE.BEGAN);

    }
    public virtual void OnMoveTouch() {

        if(busy) {
            return;
        }

        Vector3 currentInput = GetNormalizedMousePosition(TOUCH_TYPE.MOVE);
        drawingGL.SetTouch(currentInput, TOUCH_TYPE.MOVE);
        drawingGL.PrintTexture();

    }
    public virtual void OnEndTouch() {

        if(busy) {
            return;
        }

        if(AppController.instance != null) {
            AppController.instance.ResetUIDragThreshold();
        }

        Vector3 currentInput = GetNormalizedMousePosition(TOUCH_TYPE.END);
        drawingGL.SetTouch(currentInput, TOUCH_TYPE.END);
        drawingGL.PrintTexture();
    }

    /// <summary>
    /// Maps the mouse to coordinates relative to drawingPanel, taking the panel's position as its
    /// center: 0 at the left or bottom edge, 1 at the right or top edge.
    /// </summary>
    protected Vector3 GetNormalizedMousePosition(TOUCH_TYPE tp) {

        Vector3 normalizedMouse = Vector3.zero;

        Camera cameraToUse = AppController.mainCameraInUse;
        if(cameraToUse != null) {
            normalizedMouse = Input.mousePosition;
            Vector3 pCenter = drawingPanel.position;
            normalizedMouse.z = pCenter.z;
            normalizedMouse = cameraToUse.ScreenToWorldPoint(normalizedMouse);
            // Example: panel at x 100 with width 200. World x 0 gives (0 + 100 - 100) / 200 = 0, x
            // 150 gives 0.75, x 200 gives 1. Points outside the panel fall below 0 or above 1.
            normalizedMouse.x = ((normalizedMouse.x + drawingPanel.rect.width / 2) - drawingPanel.position.x) / (drawingPanel.rect.width);
            normalizedMouse.y = ((normalizedMouse.y + drawingPanel.rect.height / 2) - drawingPanel.position.y) / (drawingPanel.rect.height);
            
            // Only BEGAN records the y; MOVE and END reuse it, so a MOVE with no earlier BEGAN
            // uses whatever StartingY already holds.
            if (HorizontalLock)
            {
                if(tp == TOUCH_TYPE.BEGAN) {

                    StartingY = normalizedMouse.y;
                } else {

                    normalizedMouse.y = StartingY;
                }
            }
        } else {
            // With no camera, Vector3.zero is returned and the caller still passes it to
            // drawingGL.
            UnifyDebugger.LogError("Camera to use is null");
        }

        return normalizedMouse;
    }

    /// <summary>
    /// Clears the drawing and, only if the clear reports success, also stores an empty string for
    /// this URL so a later LoadPoints draws nothing.
    /// </summary>
    public void ErasePoints(string URL) {
        if(busy) {
            return;
        }

        bool erased = ClearPoints(true);
        if(erased) {
            drawingGL.strokesRecord.Clear();
            PlayerPrefs.SetString(playerPrefsPrefix + URL, string.Empty);
        }
    }

    /// <summary>
    /// Returns false only when busy; otherwise it empties the stroke record, clears the drawing and
    /// returns true.
    /// </summary>
    public virtual bool ClearPoints(bool showPopup) {

        if(busy) {
            return false;
        }

        drawingGL.strokesRecord.Clear();
        drawingGL.Clear(false);

        return true;
    }

    /// <summary>
    /// Serialises every stroke as "|tool#r#g#b#a#size#maxAlpha$" followed by "TYPE#x#y$" for each
    /// point. A header is written only when the tool, colour, size or max alpha differs from the
    /// previous stroke.
    /// </summary>
    public void SavePoints(string URL) {
        // Reset so the save starts from nothing; the helper below appends to this field.
        drawPoints = string.Empty;

        // Sentinel starting values. Size and alpha start at NaN, which compares unequal to every
        // float, so the first stroke always gets a header.
        GL_TOOLS currentTool = GL_TOOLS.NONE;
        Color currentColor = new Color(0, 0, 0, 0);
        float currentSize = float.NaN;
        float currentMaxAlpha = float.NaN;

        for(int s = 0; s < drawingGL.strokesRecord.Count; s++) {

            DrawingGL.Stroke stroke = drawingGL.strokesRecord[s];
            // Runs before any segment is read, so the saved points are the simplified ones.
            stroke.SimplifyData(simplificationThreshold);

            //We print the tool and color used for this stroke.
            if(currentTool != stroke.strokeSettings.toolUsed || currentColor != stroke.strokeSettings.colorToUse ||
               currentSize != stroke.segments[0].radiusToUse || currentMaxAlpha != stroke.segments[0].strokeSettings.maxAlphaToUse) {
                didTheToolChange = true;
                currentTool = stroke.strokeSettings.toolUsed;
                currentColor = stroke.strokeSettings.colorToUse;
                currentSize = stroke.segments[0].radiusToUse;
                currentMaxAlpha = stroke.segments[0].strokeSettings.maxAlphaToUse;
            }

            // Each segment adds its initialPosition, the first as BEGAN and the rest as MOVE; the
            // last segment's finalPosition is then added as END. Example: 3 segments give BEGAN,
            // MOVE, MOVE, END.
            TOUCH_TYPE type = TOUCH_TYPE.NONE;
            int maxInd = stroke.segments.Count-1;
            for(int i = 0; i <= maxInd; i++) {

                if(i == 0) {
                    type = TOUCH_TYPE.BEGAN;
                } else {
                    type = TOUCH_TYPE.MOVE;
                }
                drawPoints = Vector3AndTOUCH_TYPEToAddOnString(stroke.segments[i].strokeSettings.toolUsed, stroke.segments[i].strokeSettings.colorToUse,
                                                                stroke.segments[i].radiusToUse, stroke.segments[i].strokeSettings.maxAlphaToUse,
                                                                (Vector3)stroke.segments[i].initialPosition, type);
            }
            // The return value is not assigned, but the method appends to drawPoints itself, so
            // the END point is still kept.
            Vector3AndTOUCH_TYPEToAddOnString(stroke.segments[maxInd].strokeSettings.toolUsed, stroke.segments[maxInd].strokeSettings.colorToUse,
                                               stroke.segments[maxInd].radiusToUse, stroke.segments[maxInd].strokeSettings.maxAlphaToUse,
                                                (Vector3)stroke.segments[maxInd].finalPosition, TOUCH_TYPE.END);
        }


        // PlayerPrefs.Save writes pending preferences to disk immediately.
        PlayerPrefs.SetString(playerPrefsPrefix + URL, drawPoints);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing key makes PlayerPrefs.GetString return an empty string, which parses to zero
    /// chunks. Strokes that shared settings were saved under one header, so they load as one chunk
    /// holding several BEGAN to END runs.
    /// </summary>
    public void LoadPoints(string URL) {

        if(busy) {
            return;
        }

        drawPoints = PlayerPrefs.GetString(playerPrefsPrefix + URL);

        TouchMap touchMap = new TouchMap();

        StringToVector3AndTOUCH_TYPEArray(out touchMap.tools, out touchMap.colors, out touchMap.sizes, out touchMap.maxAlphas,
                                            out touchMap.points, out touchMap.touchTypes, drawPoints);
        LoadCouroutine(touchMap);
    }

    /// <summary>
    /// Example: "|PENCIL#0#0#0#1#5#1$BEGAN#0.1#0.2$END#0.3#0.4$" splits on '|' into an empty lead
    /// and one chunk. Splitting that chunk on '$' gives the settings, two points and a trailing
    /// empty string, hence the Length - 1 and Length - 2 sizes.
    /// </summary>
    public void StringToVector3AndTOUCH_TYPEArray(out GL_TOOLS[] toolArray, out Color[] colorArray, out float[] sizeArray, out float[] maxAlphaArray,
                                                    out Vector3[][] vectorArray, out TOUCH_TYPE[][] touchTypeArray, string targetString)
    {

        // Any text before the first '|' is ignored.
        string[] strokesStrList = targetString.Split('|');
        toolArray = new GL_TOOLS[strokesStrList.Length - 1];
        colorArray = new Color[strokesStrList.Length - 1];
        sizeArray = new float[strokesStrList.Length - 1];
        maxAlphaArray = new float[strokesStrList.Length - 1];
        vectorArray = new Vector3[strokesStrList.Length - 1][];
        touchTypeArray = new TOUCH_TYPE[strokesStrList.Length - 1][];

        for(int i = 0; i < strokesStrList.Length - 1; i++) {
            
            string[] stringArray = strokesStrList[i + 1].Split('$');
            string settings = stringArray[0];

            string[] settingsArray = settings.Split('#');

            // Settings order is tool name, r, g, b, a, size, maxAlpha; Enum.Parse and float.Parse
            // throw on text that does not match.
            toolArray[i] = (GL_TOOLS)Enum.Parse(typeof(GL_TOOLS), settingsArray[0]);
            colorArray[i] = new Color(float.Parse(settingsArray[1]), float.Parse(settingsArray[2]), float.Parse(settingsArray[3]), float.Parse(settingsArray[4]));
            sizeArray[i] = float.Parse(settingsArray[5]);
            maxAlphaArray[i] = float.Parse(settingsArray[6]);
            
            vectorArray[i] = new Vector3[stringArray.Length - 2];
            touchTypeArray[i] = new TOUCH_TYPE[stringArray.Length - 2];

            for(int j = 1; j < stringArray.Length - 1; j++) {
                string[] actionVectorArray = stringArray[j].Split('#');

                touchTypeArray[i][j - 1] = (TOUCH_TYPE)Enum.Parse(typeof(TOUCH_TYPE), actionVectorArray[0]);
                vectorArray[i][j - 1].x = float.Parse(actionVectorArray[1]);
                vectorArray[i][j - 1].y = float.Parse(actionVectorArray[2]);
                // Only x and y are stored, so every loaded point gets this same fixed z.
                vectorArray[i][j - 1].z = -2901;
            }
        }
    }

    /// <summary>
    /// Appends one point to drawPoints and returns the whole string. The tool, colour, size and
    /// alpha arguments are written only when didTheToolChange is set.
    /// </summary>
    public string Vector3AndTOUCH_TYPEToAddOnString(GL_TOOLS tool, Color color, float size, float maxAlpha, Vector3 vector, TOUCH_TYPE touchType)
    {
        
        // The header is written only once per tool, colour, size or max alpha change, and the flag is reset here.
        if (didTheToolChange) {
            drawPoints += "|" + tool.ToString() + "#" + color.r.ToString() + "#" + color.g.ToString() +
                         "#" + color.b.ToString() + "#" + color.a.ToString() + "#" + size.ToString() + "#" +
                         maxAlpha.ToString() + "$";
            didTheToolChange = false;
        }
        // Writes only x and y; z is dropped.
        drawPoints += touchType.ToString() + "#" + (vector.x).ToString() + "#" + (vector.y).ToString() + "$";

        return drawPoints;
    }

    /// <summary>
    /// Empty here; LoadCouroutine relies on a subclass override to apply each chunk's tool, colour
    /// and alpha.
    /// </summary>
    public virtual void SetTool(GL_TOOLS newTool, Color color, int size, float maxAlpha) {
    }
}
