/*
 * Each fact builds a paint or marker prefab in code on the page the constructor opened, drives it
 * through the same handler calls its event triggers would make, and then checks what DrawingGL
 * recorded, the FloodFill output, the bucket material's colour or the string saved in PlayerPrefs.
 * BuildPaint and BuildMarker set every reference first, then activate the page root and run two
 * frames before the test acts. The pointer helpers turn page points into screen positions with
 * PageToScreen and set the mouse before each handler call, so a handler reads the position given
 * just before it. Each fact ends by asserting that no exception was logged.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The paint canvas and the marker placed on a page as their prefabs are built, driven the way
/// their uGUI EventTriggers drive them (pointer position in Input, then the begin-drag / drag /
/// end-drag / click handlers) and by their tool, colour and size buttons and trigger actions.
/// Rendering is plain in the engine stand-in (GL and Graphics.Blit draw nothing), so a stroke is
/// checked in the strokes DrawingGL records and renders, and the bucket in FloodFill's pixels and
/// the colour it hands the bucket material. On the page the start opened, under its camera: the
/// 100x100 drawing panel at the page's centre maps page x -50..50 to 0..1.
/// </summary>
public class PaintTests : EngineTest
{
    /// <summary>
    /// Filled by RecordLog for the life of the test, so an exception raised in any frame, even
    /// inside the components' own updates, makes the final Assert.Empty fail.
    /// </summary>
    private readonly List<string> exceptions;

    /// <summary>
    /// Recording starts before OpenPage, so an exception while the page opens is caught as well.
    /// </summary>
    public PaintTests()
    {
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    [Fact]
    public void StrokesAreDrawnWithTheChosenToolAndTheBucketFillsTheClosedRegion()
    {
        PaintInlineComponent paint = BuildPaint(LineArtSquare());
        PaintController controller = paint.paintController;
        DrawingGL gl = paint.drawingGL;
        // Brush is the tool before any pick.
        Assert.Equal(GL_TOOLS.BRUSH, gl.actualGlTool);

        // A red brush stroke across the canvas.
        controller.colorBoxInterface.colorPanels[0].parent.GetComponent<PaintColorButton>().button.onClick.Invoke();
        // The four points make one stroke. Page x -30 maps to 0.2 and 30 to 0.8 on the 0..1 panel,
        // and y 0 maps to 0.5.
        Drag(controller, new Vector2(-30, 0), new Vector2(-10, 0), new Vector2(10, 0), new Vector2(30, 0));
        Assert.Single(gl.strokesRecord);
        DrawingGL.Stroke stroke = gl.strokesRecord[0];
        Assert.Equal(GL_TOOLS.BRUSH, stroke.strokeSettings.toolUsed);
        // The RGB comes from the chosen colour and the alpha from brushAlpha, 0.8 in BuildPaint.
        Assert.Equal(new Color(paint.colors[0].r, paint.colors[0].g, paint.colors[0].b, 0.8f), stroke.strokeSettings.colorToUse);
        Near(new Vector2(0.2f, 0.5f), stroke.initialPosition);
        Near(new Vector2(0.8f, 0.5f), stroke.finalPosition);
        Assert.Equal(10 / 512f, stroke.defaultRadiusToUse, 4); // size 2 of the brush (10) over the camera's ortho size 512
        // DrawingGL's latest render target is what the panel's RawImage shows.
        Assert.Same(gl.mostRecentRenderTexture, controller.GetComponent<RawImage>().texture);

        // The eraser draws with the eraser colour and its own alpha.
        controller.toolboxInterface.PickTool((int)GL_TOOLS.ERASER);
        // At page y -20 the stroke runs along 0.3 of the panel.
        Drag(controller, new Vector2(-30, -20), new Vector2(30, -20));
        DrawingGL.Stroke erase = gl.strokesRecord[1];
        Assert.Equal(GL_TOOLS.ERASER, erase.strokeSettings.toolUsed);
        Assert.Equal(Color.white, erase.strokeSettings.colorToUse);
        // Eraser colour is white, and 0.5 is the eraserAlpha set in BuildPaint.
        Assert.Equal(0.5f, erase.strokeSettings.alphaMultiplierToUse);
        Assert.Equal(30 / 512f, erase.defaultRadiusToUse, 4); // size 2 of the eraser (30)

        // The magic brush multiplies by its own alpha.
        controller.toolboxInterface.PickTool((int)GL_TOOLS.MAGIC_BRUSH);
        Drag(controller, new Vector2(-30, 20), new Vector2(30, 20));
        Assert.Equal(GL_TOOLS.MAGIC_BRUSH, gl.strokesRecord[2].strokeSettings.toolUsed);
        // 0.7 is magicBrushAlpha from BuildPaint.
        Assert.Equal(0.7f, gl.strokesRecord[2].strokeSettings.alphaMultiplierToUse);

        // The bucket, clicked inside the square of the line art, fills it and nothing outside.
        controller.toolboxInterface.PickTool((int)GL_TOOLS.BUCKET);
        // Page centre maps to texture pixel 16,16 of the 32x32 line art, inside the square's
        // hollow (10..21).
        Input.SetMousePosition(PageToScreen(Vector3.zero));
        controller.OnTouch();
        // The tool panel is locked straight after the bucket click and unlocked again within three
        // frames, so the fill finishes across frames.
        Assert.False(controller.PaintToolPanel.GetComponent<CanvasGroup>().interactable);
        Frames(3);
        Assert.True(controller.PaintToolPanel.GetComponent<CanvasGroup>().interactable);
        Assert.True(controller.clearButton.interactable);
        // floodFill is a private field read by reflection; renaming it makes GetField return null
        // and this line throw.
        FloodFill fill = (FloodFill)typeof(PaintController).GetField("floodFill", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
        Texture2D filled = fill.outputTexture;
        // Both 16,16 and 11,20 lie in the hollow 10..21, so they are filled opaque.
        Assert.Equal(255, ((Color32)filled.GetPixel(16, 16)).a);
        Assert.Equal(255, ((Color32)filled.GetPixel(11, 20)).a);
        Assert.Equal(0, ((Color32)filled.GetPixel(8, 16)).a); // the line itself
        Assert.Equal(0, ((Color32)filled.GetPixel(2, 2)).a); // outside the square
        // Column 30 lies right of the square's 8..23 span, outside the closed region.
        Assert.Equal(0, ((Color32)filled.GetPixel(30, 16)).a);
        Assert.Equal(3, gl.strokesRecord.Count); // the bucket draws no stroke
        // The white fill goes through the bucket material in the chosen colour with the Bucket Alpha.
        Color bucket = controller.bucketMaterial.GetColor("_Color");
        // 0.6 is the bucketAlpha from BuildPaint.
        Assert.Equal(new Color(paint.colors[0].r, paint.colors[0].g, paint.colors[0].b, 0.6f), bucket);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ATapOnTheCanvasDrawsNothingBeforeOrAfterAStroke()
    {
        PaintInlineComponent paint = BuildPaint(LineArtSquare());
        PaintController controller = paint.paintController;
        DrawingGL gl = paint.drawingGL;

        // A tap with no earlier stroke must add nothing to strokesRecord.
        Tap(controller, new Vector2(0, 0));
        Assert.Empty(gl.strokesRecord);
        Drag(controller, new Vector2(-30, 0), new Vector2(30, 0));
        // A tap after the drag leaves the single stroke and its end at 0.8, 0.5 as they were.
        Tap(controller, new Vector2(20, 20));
        Assert.Single(gl.strokesRecord);
        Near(new Vector2(0.8f, 0.5f), gl.strokesRecord[0].finalPosition);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void MarkerStrokeIsSavedClearedAndLoadedBack()
    {
        MarkerComponent marker = BuildMarker();
        DrawingGL gl = marker.markerTool.drawingGL;
        marker.OnOptionButtonClicked(); // opens the tool menu and makes the drawing editable

        marker.SetTool(2); // the second tool of the menu: a red brush
        // The first point, -40,0, maps to 0.1,0.5 and the last, 40,-10, to 0.9,0.4; the two middle
        // points reach OnMoveTouch.
        Draw(marker.markerTool, new Vector2(-40, 0), new Vector2(-20, 10), new Vector2(0, 20), new Vector2(40, -10));
        Assert.Single(gl.strokesRecord);
        Assert.Equal(GL_TOOLS.BRUSH, gl.actualGlTool);

        // The page's triggers (and its closing) call the marker's actions.
        marker.Save();
        // The key is playerPrefsPrefix plus the current location, so each page keeps its own saved
        // strokes.
        string saved = PlayerPrefs.GetString(marker.markerTool.playerPrefsPrefix + AppController.CurrentLocation);
        // Only the leading tool entry and the begin and end markers are checked here, not the
        // whole saved format.
        Assert.StartsWith("|BRUSH#1#0#0#1#", saved);
        Assert.Contains("$BEGAN#", saved);
        Assert.Contains("$END#", saved);

        marker.Clear(false);
        // The saved string in PlayerPrefs is untouched, so Load can bring the stroke back.
        Assert.Empty(gl.strokesRecord);

        marker.Load();
        Assert.Single(gl.strokesRecord);
        DrawingGL.Stroke stroke = gl.strokesRecord[0];
        Assert.Equal(GL_TOOLS.BRUSH, stroke.strokeSettings.toolUsed);
        // The loaded stroke has the start and end points first drawn, traced from -40,0 and
        // 40,-10.
        Assert.Equal(Color.red, stroke.strokeSettings.colorToUse);
        Near(new Vector2(0.1f, 0.5f), stroke.initialPosition);
        Near(new Vector2(0.9f, 0.4f), stroke.finalPosition);
        // The View toggle was set on in BuildMarker.
        Assert.True(marker.ViewActive);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AStrokeDrawnAfterChangingOnlyTheSizeIsLoadedBackWithItsOwnSize()
    {
        MarkerComponent marker = BuildMarker();
        DrawingGL gl = marker.markerTool.drawingGL;
        // The first ToolDescriptor is turned into a red brush of size 2, so the two tools differ
        // only in size.
        ToolDescriptor thin = marker.panelRect.Find("Pencil").GetComponent<ToolDescriptor>();
        thin.tool = GL_TOOLS.BRUSH; // a thin red brush beside the thick one
        thin.color = Color.red;
        marker.OnOptionButtonClicked();

        marker.SetTool(1);
        Draw(marker.markerTool, new Vector2(-40, 0), new Vector2(0, 0), new Vector2(40, 0));
        marker.SetTool(2);
        Draw(marker.markerTool, new Vector2(-40, 20), new Vector2(0, 20), new Vector2(40, 20));
        // With sizes 2 and 6 under the same camera, the thick radius is three times the thin one.
        float thinRadius = gl.strokesRecord[0].defaultRadiusToUse;
        float thickRadius = gl.strokesRecord[1].defaultRadiusToUse;
        Assert.Equal(3 * thinRadius, thickRadius, 4); // sizes 2 and 6

        marker.Save();
        marker.Clear(false);
        marker.Load();
        // After the reload each stroke keeps the radius it was drawn with, not the size chosen
        // last.
        Assert.Equal(2, gl.strokesRecord.Count);
        Assert.Equal(thinRadius, gl.strokesRecord[0].defaultRadiusToUse, 4);
        Assert.Equal(thickRadius, gl.strokesRecord[1].defaultRadiusToUse, 4);
        // The second stroke began at page -40,20, which maps to 0.1,0.7.
        Near(new Vector2(0.1f, 0.7f), gl.strokesRecord[1].initialPosition);
        Assert.Empty(exceptions);
    }

    // ---- paint page --------------------------------------------------------------------------

    /// <summary>The paint prefab: canvas, drawing camera, toolbox, 12 colours and 3 sizes.</summary>
    private static PaintInlineComponent BuildPaint(Texture2D overlay)
    {
        // The page root is activated only after all references are set, and two frames then run,
        // so the components' start-up code sees a complete prefab.
        GameObject root = OnPage("Content");
        GameObject go = Child(root.transform, "Paint Inline");
        PaintInlineComponent paint = go.AddComponent<PaintInlineComponent>();
        paint.overlayImage = overlay;
        paint.brushAlpha = 0.8f;
        paint.eraserAlpha = 0.5f;
        paint.magicBrushAlpha = 0.7f;
        paint.sprayAlpha = 0.3f;
        paint.bucketAlpha = 0.6f;
        paint.canvasRect = Child(go.transform, "Canvas").AddComponent<RectTransform>();
        paint.canvasRect.gameObject.AddComponent<CanvasGroup>();

        DrawingGL gl = Child(go.transform, "Drawing Camera").AddComponent<Camera>().gameObject.AddComponent<DrawingGL>();
        // Six entries, one for each tool the toolbox below creates.
        gl.toolAlpha = new float[6];
        gl.brushTexture = new Texture2D(8, 8);
        // The eraser, magic brush and bucket shaders are looked up by name.
        gl.eraserMaterial = new Material(Shader.Find("Paint/Eraser"));
        gl.magicBrushMaterial = new Material(Shader.Find("Paint/Magic"));
        paint.drawingGL = gl;

        GameObject panel = Child(paint.canvasRect, "Paint Tool Panel");
        PaintController controller = panel.AddComponent<PaintController>();
        // This 100x100 panel is the area that maps page -50..50 to 0..1.
        controller.PaintToolPanel = panel.AddComponent<RectTransform>();
        controller.PaintToolPanel.sizeDelta = new Vector2(100, 100);
        panel.AddComponent<CanvasGroup>();
        // DrawingGL draws into the panel's RawImage, the one compared with
        // mostRecentRenderTexture.
        gl.paintToolPanel = panel.AddComponent<RawImage>();
        paint.paintController = controller;
        controller.drawingGL = gl;
        controller.mainRectTransform = controller.PaintToolPanel;
        controller.audioSource = panel.AddComponent<AudioSource>();
        controller.loadingAnimator = panel.AddComponent<Animator>();
        controller.clearButton = Child(go.transform, "Clear").AddComponent<Button>();
        controller.bucketMaterial = new Material(Shader.Find("Paint/Bucket"));
        controller.cursorAimPanel = Child(panel.transform, "Aim").AddComponent<RectTransform>();
        controller.cursorAimPanel.gameObject.AddComponent<Image>();
        // The line art is shown in an overlay of the same 100x100 size as the panel.
        RawImage overlayImage = Child(panel.transform, "Overlay").AddComponent<RawImage>();
        overlayImage.rectTransform.sizeDelta = new Vector2(100, 100);
        overlayImage.gameObject.AddComponent<AspectRatioFitter>();
        controller.overlayImage = overlayImage;
        gl.overlayImagePanel = overlayImage;

        controller.toolboxInterface = Toolbox(go.transform, controller);
        controller.colorBoxInterface = ColorBox(go.transform, controller, paint.colors);
        // Pencil, magic brush and spray share one array instance.
        paint.sizePencilSizes = paint.sizeMagicBrushSizes = paint.sizeSpraySizes = new float[] { 2, 4, 8 };
        paint.sizeBrushSizes = new float[] { 5, 10, 20 };
        // Eraser size 2 is 30, the radius the eraser stroke is checked against.
        paint.sizeEraserSizes = new float[] { 10, 30, 40 };
        paint.sizeUpSprites = new Sprite[3];
        paint.sizeDownSprites = new Sprite[3];
        // GetPaintSizeProperties is called only after every size array is set, so each size button
        // copies the final values.
        controller.sizeBoxInterface = SizeBox(go.transform, controller, paint.GetPaintSizeProperties());
        root.SetActive(true);
        Frames(2);
        return paint;
    }

    private static ToolboxInterface Toolbox(Transform parent, PaintController controller)
    {
        ToolboxInterface box = Child(parent, "Toolbox").AddComponent<ToolboxInterface>();
        box.paintController = controller;
        box.toolNameText = Child(Child(box.transform, "Label").transform, "Text").AddComponent<Text>();
        // Each out argument fills the matching toolbox field (animator, image, fitter) as the tool
        // is built.
        box.pencilRect = Tool(box.transform, "Pencil", out box.pecilAnimatior, out box.pencilImage, out box.pencilAspectRatioFitter);
        box.brushRect = Tool(box.transform, "Brush", out box.brushAnimatior, out box.brushImage, out box.brushAspectRatioFitter);
        box.magicBrushRect = Tool(box.transform, "Magic", out box.magicBrushAnimatior, out box.magicBrushImage, out box.magicBrushAspectRatioFitter);
        box.sprayRect = Tool(box.transform, "Spray", out box.sprayAnimatior, out box.sprayImage, out box.sprayAspectRatioFitter);
        box.eraserRect = Tool(box.transform, "Eraser", out box.eraserAnimatior, out box.eraserImage, out box.eraserAspectRatioFitter);
        box.bucketRect = Tool(box.transform, "Bucket", out box.bucketAnimatior, out box.bucketImage, out box.bucketAspectRatioFitter);
        return box;
    }

    /// <summary>
    /// Each tool sits under a "&lt;name&gt; Slot" parent, and the returned rect is the tool
    /// object's own.
    /// </summary>
    private static RectTransform Tool(Transform parent, string name, out Animator animator, out Image image, out AspectRatioFitter fitter)
    {
        GameObject slot = Child(parent, name + " Slot");
        GameObject go = Child(slot.transform, name);
        RectTransform rect = go.AddComponent<RectTransform>();
        animator = go.AddComponent<Animator>();
        image = go.AddComponent<Image>();
        fitter = go.AddComponent<AspectRatioFitter>();
        return rect;
    }

    /// <summary>What ColorBoxInterface.DeployColors leaves in the prefab: one button per colour.</summary>
    private static ColorBoxInterface ColorBox(Transform parent, PaintController controller, List<Color> colors)
    {
        // colorPanels gets the image rects, not the buttons, which is why the first test reaches
        // the button through the image's parent.
        ColorBoxInterface box = Child(parent, "Color Box").AddComponent<ColorBoxInterface>();
        box.paintController = controller;
        box.colorPanels = new List<RectTransform>();
        for (int i = 0; i < colors.Count; i++)
        {
            GameObject buttonGo = Child(box.transform, "Color " + i);
            Button button = buttonGo.AddComponent<Button>();
            Image image = Child(buttonGo.transform, "ColorImage").AddComponent<Image>();
            image.color = colors[i];
            box.colorPanels.Add(image.rectTransform);
            PaintColorButton colorButton = buttonGo.AddComponent<PaintColorButton>();
            colorButton.colorBoxInterface = box;
            // colorIndex ties this button to colors[i]; for colour 0 that is the colour the first
            // test expects.
            colorButton.colorIndex = i;
            colorButton.button = button;
        }
        return box;
    }

    /// <summary>What SizeBoxInterface.DeploySize leaves in the prefab: one button per size.</summary>
    private static SizeBoxInterface SizeBox(Transform parent, PaintController controller, PaintSizeProperties[] sizes)
    {
        // Each size button copies one size per tool from its PaintSizeProperties, looked up by
        // GL_TOOLS.
        SizeBoxInterface box = Child(parent, "Size Box").AddComponent<SizeBoxInterface>();
        box.paintController = controller;
        box.sizeProperties = new List<PaintSizeButton>();
        for (int i = 0; i < sizes.Length; i++)
        {
            GameObject buttonGo = Child(box.transform, "Size " + i);
            Button button = buttonGo.AddComponent<Button>();
            Child(buttonGo.transform, "SizeImage").AddComponent<Image>();
            PaintSizeButton size = buttonGo.AddComponent<PaintSizeButton>();
            size.sizeBoxInterface = box;
            size.sizeIndex = i;
            size.button = button;
            // For index 1 these are pencil 4, brush 10, eraser 30.
            size.sizePencilSize = sizes[i].toolSize[GL_TOOLS.PENCIL];
            size.sizeBrushSize = sizes[i].toolSize[GL_TOOLS.BRUSH];
            size.sizeMagicBrushSize = sizes[i].toolSize[GL_TOOLS.MAGIC_BRUSH];
            size.sizeEraserSize = sizes[i].toolSize[GL_TOOLS.ERASER];
            size.sizeSpraySize = sizes[i].toolSize[GL_TOOLS.SPRAY];
            box.sizeProperties.Add(size);
        }
        return box;
    }

    /// <summary>32x32 line art: a closed square outline, two pixels thick, on rows/columns 8..23.</summary>
    private static Texture2D LineArtSquare()
    {
        // The ring is the 8..23 square minus its 10..21 inside, two pixels thick, leaving a 12x12
        // hollow.
        Texture2D art = new Texture2D(32, 32);
        Color[] pixels = new Color[32 * 32];
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                bool inSquare = x >= 8 && x <= 23 && y >= 8 && y <= 23;
                bool inside = x >= 10 && x <= 21 && y >= 10 && y <= 21;
                // Ring pixels are opaque black and all others fully transparent, so the hollow is
                // closed off from the outside.
                pixels[y * 32 + x] = inSquare && !inside ? Color.black : new Color(0, 0, 0, 0);
            }
        }
        art.SetPixels(pixels);
        // Apply commits the SetPixels data to the texture.
        art.Apply();
        return art;
    }

    // ---- marker page -------------------------------------------------------------------------

    /// <summary>The marker prefab: button canvas, options panel with two tools, drawing panel.</summary>
    private static MarkerComponent BuildMarker()
    {
        GameObject page = OnPage("Content");
        GameObject go = Child(page.transform, "Marker");
        MarkerComponent marker = go.AddComponent<MarkerComponent>();
        marker.col = go.AddComponent<BoxCollider>();
        marker.mainCanvas = go.AddComponent<Canvas>();
        marker.canvasRect = Child(go.transform, "Buttons").AddComponent<RectTransform>();
        marker.optionsButtonRect = Child(marker.canvasRect, "Options").AddComponent<RectTransform>();
        marker.viewButtonRect = Child(marker.canvasRect, "View").AddComponent<RectTransform>();
        // The View toggle starts on, so ViewActive is true after a load.
        marker.viewButtonRect.gameObject.AddComponent<Toggle>().isOn = true;
        marker.panelRect = Child(marker.canvasRect, "Panel").AddComponent<RectTransform>();
        marker.maskRect = Child(marker.panelRect, "Mask").AddComponent<RectTransform>();
        marker.panelLayout = marker.panelRect.gameObject.AddComponent<HorizontalLayoutGroup>();
        // A new RectOffset is all zeros, so the tools are laid out with no padding.
        marker.panelLayout.padding = new RectOffset();
        // Pencil is added under the panel first and brush second, the order SetTool's numbers 1
        // and 2 follow.
        ToolDescriptor pencil = Child(marker.panelRect, "Pencil").AddComponent<ToolDescriptor>();
        pencil.tool = GL_TOOLS.PENCIL;
        pencil.color = Color.black;
        pencil.size = 2;
        pencil.maxAlpha = 1;
        ToolDescriptor brush = Child(marker.panelRect, "Brush").AddComponent<ToolDescriptor>();
        brush.tool = GL_TOOLS.BRUSH;
        brush.color = Color.red;
        brush.size = 6;
        brush.maxAlpha = 1;

        marker.drawingPanelBaseRect = Child(go.transform, "Drawing Base").AddComponent<RectTransform>();
        marker.drawCanvas = marker.drawingPanelBaseRect.gameObject.AddComponent<Canvas>();
        GameObject drawing = Child(marker.drawingPanelBaseRect, "Drawing Panel");
        marker.drawingPanelRect = drawing.AddComponent<RectTransform>();
        // Same 100x100 size as the paint panel, so the same page-to-0..1 mapping applies.
        marker.drawingPanelRect.sizeDelta = new Vector2(100, 100);
        marker.drawingCol = drawing.AddComponent<BoxCollider>();
        marker.drawingPanelCanvasGroup = drawing.AddComponent<CanvasGroup>();

        MarkerTool tool = Child(go.transform, "Marker Tool").AddComponent<MarkerTool>();
        tool.drawingPanel = marker.drawingPanelRect;
        tool.standardShaderImage = Child(drawing.transform, "Standard").AddComponent<RawImage>();
        tool.multiplyShaderImage = Child(drawing.transform, "Multiply").AddComponent<RawImage>();
        DrawingGL gl = Child(tool.transform, "Drawing Camera").AddComponent<Camera>().gameObject.AddComponent<DrawingGL>();
        // Every tool gets full alpha, so a stroke's colour is the descriptor's colour.
        gl.toolAlpha = new float[] { 1, 1, 1, 1, 1, 1 };
        gl.brushTexture = new Texture2D(8, 8);
        // The standard-shader image is where the marker's drawing is shown.
        gl.paintToolPanel = tool.standardShaderImage;
        tool.drawingGL = gl;
        marker.markerTool = tool;
        page.SetActive(true);
        Frames(2);
        return marker;
    }

    // ---- pointer -----------------------------------------------------------------------------

    /// <summary>What the canvas EventTrigger calls for one drag over page points: begin, a drag per
    /// frame, then, as the EventSystem ends a drag, pointer up and end drag.</summary>
    private static void Drag(PaintController controller, params Vector2[] points)
    {
        // The first point starts the drag; later points each come after two frames, so every drag
        // update falls in a frame of its own.
        Input.SetMousePosition(PageToScreen(points[0]));
        controller.OnStartDragUpdate();
        for (int i = 1; i < points.Length; i++)
        {
            Frames(2);
            Input.SetMousePosition(PageToScreen(points[i]));
            controller.OnDragUpdate();
        }
        controller.OnPointerUp();
        controller.OnEndDragUpdate();
    }

    /// <summary>What the canvas EventTrigger calls for a tap on a page point: pointer up, then click.</summary>
    private static void Tap(PaintController controller, Vector2 point)
    {
        // No begin-drag call comes first, so the controller sees a click with no stroke in
        // progress.
        Input.SetMousePosition(PageToScreen(point));
        controller.OnPointerUp();
        controller.OnTouch();
    }

    /// <summary>What the marker drawing panel's EventTrigger calls over page points: down, moves, up.</summary>
    private static void Draw(DrawingBase tool, params Vector2[] points)
    {
        Input.SetMousePosition(PageToScreen(points[0]));
        tool.OnStartTouch();
        // The loop covers only the middle points: with four points, two moves run, and with two
        // points, none.
        for (int i = 1; i < points.Length - 1; i++)
        {
            Frames(1);
            Input.SetMousePosition(PageToScreen(points[i]));
            tool.OnMoveTouch();
        }
        Frames(1);
        Input.SetMousePosition(PageToScreen(points[points.Length - 1]));
        tool.OnEndTouch();
    }

    private static void Near(Vector2 expected, Vector2 actual)
    {
        // 1e-4 in 0..1 panel units is 0.01 page units across the 100-unit panel.
        Assert.True(Vector2.Distance(expected, actual) < 1e-4f, "expected " + expected + " but was " + actual);
    }
}
