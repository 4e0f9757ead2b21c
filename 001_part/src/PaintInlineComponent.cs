/*
 * Configures and runs an embedded painting widget. Serialized settings are exposed through
 * attributed properties: images, box layouts, blend mode, palette, an enabled-tool bitmask, and
 * per-tool alpha and size tables. Start pushes these into the DrawingGL renderer and the
 * PaintController, then selects the initial color, tool and size. The five size arrays and two
 * sprite arrays are kept parallel by index through ClearSizes, AddNewSize and RemoveSizeAt, and
 * GetPaintSizeProperties folds them into one object per size. SavePaint copies the rendered image
 * to a Texture2D, hands it to the gallery saver and reports the outcome by dialog and by both a
 * named and a subscribed event. The remaining overrides plug the component into its base class:
 * registered event names, offsetting on creation, and enabling input and the canvas from the
 * base's touch and visibility flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Unity component whose hidden serialized fields hold the paint widget's configuration; the public
/// fields are scene objects and assets that its methods read and write.
/// </summary>
public class PaintInlineComponent : BaseComponent {
	#region PROPDEFS
	/// <summary>
	/// Display names and descriptions passed to the SuperTriggerProperty attributes below; each
	/// Name/Desc pair belongs to the property with the same stem.
	/// </summary>
	private const string backgroundImagePropertyName = "Background Image";
	private const string backgroundImagePropertyDesc = "Description for the <b>Background Image</b> property.";
	private const string overlayImagePropertyName = "Overlay Image";
	private const string overlayImagePropertyDesc = "Description for the <b>Overlay Image</b> property.";
	private const string magicImagePropertyName = "Magic Image";
	private const string magicImagePropertyDesc = "Description for the <b>Magic Image</b> property.";
	private const string toolboxSettingsPropertyName = "Toolbox Settings";
	private const string toolboxSettingsPropertyDesc = "Description for the <b>Toolbox Settings</b> property.";
	private const string colorBoxSettingsPropertyName = "Color Box Settings";
	private const string colorBoxSettingsPropertyDesc = "Description for the <b>Color Box Settings</b> property.";
	private const string sizeBoxSettingsPropertyName = "Size Box Settings";
	private const string sizeBoxSettingsPropertyDesc = "Description for the <b>Size Box Settings</b> property.";
	private const string toolboxAlignmentPropertyName = "Toolbox Alignment";
	private const string toolboxAlignmentPropertyDesc = "Description for the <b>Toolbox Alignment</b> property.";
	private const string colorBoxAlignmentPropertyName = "Color Box Alignment";
	private const string colorBoxAlignmentPropertyDesc = "Description for the <b>Color Box Alignment</b> property.";
	private const string sizeBoxAlignmentPropertyName = "Size Box Alignment";
	private const string sizeBoxAlignmentPropertyDesc = "Description for the <b>Size Box Alignment</b> property.";
	private const string colorBlendModePropertyName = "Color Blend Mode";
	private const string colorBlendModePropertyDesc = "Description for the <b>Color Blend Mode</b> property.";
	private const string colorsPropertyName = "Colors";
	private const string colorsPropertyDesc = "Description for the <b>Colors</b> property.";
	private const string colorNamesPropertyName = "Color Names";
	private const string colorNamesPropertyDesc = "Description for the <b>Color Names</b> property.";
	private const string toolsSettingsPropertyName = "Tools Settings";
	private const string toolsSettingsPropertyDesc = "Description for the <b>Tools Settings</b> property.";
	private const string initialSelectedToolPropertyName = "Initial Selected Tool";
	private const string initialSelectedToolPropertyDesc = "Description for the <b>Initial Selected Tool</b> property.";
	private const string initialSelectedColorPropertyName = "Initial Selected Color";
	private const string initialSelectedColorPropertyDesc = "Description for the <b>Initial Selected Color</b> property.";
	private const string initialSelectedSizePropertyName = "Initial Selected Size";
	private const string initialSelectedSizePropertyDesc = "Description for the <b>Initial Selected Size</b> property.";
	private const string colorSettingsPropertyName = "Color Settings";
	private const string colorSettingsPropertyDesc = "Description for the <b>Color Settings</b> property.";
	private const string brushAlphaPropertyName = "Brush Alpha";
	private const string brushAlphaPropertyDesc = "Description for the <b>Brush Alpha</b> property.";
	private const string magicBrushAlphaPropertyName = "Magic Brush Alpha";
	private const string magicBrushAlphaPropertyDesc = "Description for the <b>Magic Brush Alpha</b> property.";
	private const string pencilAlphaPropertyName = "Pencil Alpha";
	private const string pencilAlphaPropertyDesc = "Description for the <b>Pencil Alpha</b> property.";
	private const string eraserAlphaPropertyName = "Eraser Alpha";
	private const string eraserAlphaPropertyDesc = "Description for the <b>Eraser Alpha</b> property.";
	private const string sprayAlphaPropertyName = "Spray Alpha";
	private const string sprayAlphaPropertyDesc = "Description for the <b>Spray Alpha</b> property.";
	private const string bucketAlphaPropertyName = "Bucket Alpha";
	private const string bucketAlphaPropertyDesc = "Description for the <b>Bucket Alpha</b> property.";
	private const string clearPaintActivePropertyName = "Clear Paint Active";
	private const string clearPaintActivePropertyDesc = "Description for the <b>Clear Paint Active</b> property.";
	private const string savePaintActivePropertyName = "Save Paint Active";
	private const string savePaintActivePropertyDesc = "Description for the <b>Save Paint Active</b> property.";
	private const string toolTextActivePropertyName = "Tool Text Active";
	private const string toolTextActivePropertyDesc = "Description for the <b>Tool Text Active</b> property.";
	#endregion

	#region DEFAULTS

	/// <summary>
	/// Settings are serialized as ints and hidden from the default inspector; the public properties
	/// cast them to and from their enums, so reordering an enum changes what an already saved value
	/// means.
	/// </summary>
	[SerializeField][HideInInspector]private Texture2D _backgroundImage = null;
	[SerializeField][HideInInspector]private Texture2D _overlayImage = null;
	[SerializeField][HideInInspector]private Texture2D _magicImage = null;
	/// <summary>
	/// A value of 1 is BoxSettings.HORIZONTAL, the default for all three boxes.
	/// </summary>
	[SerializeField][HideInInspector]private int _toolboxSettings = 1;
	[SerializeField][HideInInspector]private int _colorBoxSettings = 1;
	[SerializeField][HideInInspector]private int _sizeBoxSettings = 1;
	/// <summary>
	/// 0 is ColorSettings.DEFAULT_12; _colors below holds twelve entries.
	/// </summary>
	[SerializeField][HideInInspector]private int _colorSettings = 0;
	/// <summary>
	/// Defaults 1, 2 and 3 map to BoxAlignment LEFT, RIGHT and DOWN for the toolbox, color box and
	/// size box.
	/// </summary>
	[SerializeField][HideInInspector]private int _toolboxAlignment = 1;
	[SerializeField][HideInInspector]private int _colorBoxAlignment = 2;
	[SerializeField][HideInInspector]private int _sizeBoxAlignment = 3;
	[SerializeField][HideInInspector]private int _colorBlendMode = 0;
	/// <summary>
	/// Twelve opaque default colors; the last one, at index 11, is (0, 0, 0), and
	/// ColorDefault12.BLACK is also 11.
	/// </summary>
	[SerializeField] [HideInInspector] private List<Color> _colors = new List<Color>(new Color[]{
		new Color32(201, 17, 17, 255),		 new Color32(216, 78, 9, 255),
		new Color32(255, 128, 0, 255), new Color32(246, 235, 32, 255),
		new Color32(81, 194, 255, 255), new Color32(28, 142, 13, 255),
		new Color32(9, 197, 244, 255),		 new Color32(40, 98, 185, 255),
		new Color32(126, 68, 188, 255), new Color32(255, 255, 255, 255),
		new Color32(148, 63, 7, 255),		 new Color32(0, 0, 0, 255)
	});

	/// <summary>
	/// Starts empty even though _colors starts with twelve entries.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private List<string> _colorNames = new List<string>();
	/// <summary>
	/// Bitmask of enabled tools, tested against GL_TOOLS values with bitwise AND; 0x3F sets the six
	/// lowest bits.
	/// </summary>
	[SerializeField][HideInInspector]private int _toolsSettings = 0x3F;
	/// <summary>
	/// Stored as the GL_TOOLS flag value itself, not as a position; PickFirstAvailableTool can
	/// overwrite it.
	/// </summary>
	[SerializeField][HideInInspector]private int _initialSelectedTool = (int)GL_TOOLS.BRUSH;
	/// <summary>
	/// ColorDefault12.BLACK is 11.
	/// </summary>
	[SerializeField][HideInInspector]private int _initialSelectedColor = (int)ColorDefault12.BLACK;
	[SerializeField][HideInInspector]private int _initialSelectedSize = 1;
	/// <summary>
	/// AdjustPaintToolPrefab copies these floats into DrawingGL.toolAlpha and
	/// PaintController.bucketAlpha by value, so later edits take effect only when it runs again.
	/// </summary>
	[SerializeField][HideInInspector]private float _brushAlpha = 1;
	[SerializeField][HideInInspector]private float _magicBrushAlpha = 1;
	[SerializeField][HideInInspector]private float _pencilAlpha = 1;
	[SerializeField][HideInInspector]private float _eraserAlpha = 1;
	[SerializeField][HideInInspector]private float _sprayAlpha = 1;
	[SerializeField][HideInInspector]private float _bucketAlpha = 1;
	[SerializeField][HideInInspector]private bool _clearPaintActive = true;
	[SerializeField][HideInInspector]private bool _savePaintActive = true;
	/// <summary>
	/// Also decides whether the tool name label's width or height is counted in the toolbox size.
	/// </summary>
	[SerializeField][HideInInspector]private bool _toolTextActive = true;

	#endregion

	/// <summary>
	/// Start, SavePaint, OnInstantiate and the Adjust methods dereference these. Only
	/// AdjustToolboxActiveTools checks paintController for null, and only AdjustPaintToolPrefab
	/// checks drawingGL.
	/// </summary>
	public PaintController paintController;
	public DrawingGL drawingGL;

	/// <summary>
	/// Its width feeds the OnInstantiate offset and its CanvasGroup is toggled by
	/// HideColliders_Child.
	/// </summary>
	public RectTransform canvasRect;
	public RectTransform toolboxRect;
	public RectTransform colorBoxRect;
	public RectTransform sizeBoxRect;

	public GameObject toolboxHorizontalPrefab;
	public GameObject toolboxVerticalPrefab;
	public GameObject colorBoxHorizontalPrefab;
	public GameObject colorBoxVerticalPrefab;
	public GameObject sizeBoxHorizontalPrefab;
	public GameObject sizeBoxVerticalPrefab;

	public Button saveButton;
	public Image saveButtonTexture;
	public Image clearButtonTexture;

	/// <summary>
	/// Per-tool size tables indexed in parallel: entry i of each array and of the two sprite arrays
	/// together describe one size. Every array must be at least as long as sizePencilSizes for
	/// GetPaintSizeProperties.
	/// </summary>
	public float[] sizePencilSizes = new float[] {
        0.02f
	};

	public float[] sizeBrushSizes = new float[] {
        0.02f
	};

	public float[] sizeMagicBrushSizes = new float[] {
        0.02f
	};

	public float[] sizeEraserSizes = new float[] {
        0.02f
	};

	public float[] sizeSpraySizes = new float[] {
        0.02f
	};

	/// <summary>
	/// Up and down sprites for each size, indexed like the size arrays; ClearSizes leaves one null
	/// slot in each.
	/// </summary>
	public Sprite[] sizeUpSprites;
	public Sprite[] sizeDownSprites;

	/// <summary>
	/// Start picks one of these by colorBlendMode to build the brush material.
	/// </summary>
	public Shader defaultShader;
	public Shader transparentShader;
	public Shader magicTransparentShader;
	public Shader multiplyShader;
	public Shader screenShader;
	public Shader lightenShader;

	/// <summary>
	/// transparentInitialImage is substituted as the background when colorBlendMode is TRANSPARENT
	/// and no backgroundImage is set.
	/// </summary>
	public Texture2D blackInitialImage;
	public Texture2D transparentInitialImage;
	public Sprite pencilNormalSprite, pencilSeletedSprite;
	public Sprite brushNormalSprite, brushSeletedSprite;
	public Sprite magicBrushNormalSprite, magicBrushSeletedSprite;
	public Sprite sprayNormalSprite, spraySeletedSprite;
	public Sprite eraserNormalSprite, eraserSeletedSprite;
	public Sprite bucketNormalSprite, bucketSeletedSprite;

	private float toolDefaultWidth = 130.20f;
	private float toolDefaultHeight = 150.45f;

	/// <summary>
	/// Created on the first save result and reused after that.
	/// </summary>
	private PIDialogBox dialogBox;



	/// <summary>
	/// AdjustToolboxActiveTools treats HORIZONTAL as width-based and every other value, including
	/// VERTICAL, HIDDEN and CUSTOM, as height-based.
	/// </summary>
	public enum BoxSettings {
		HIDDEN, HORIZONTAL, VERTICAL, CUSTOM
	}

	public enum BoxAlignment {
		UP, LEFT, RIGHT, DOWN, CUSTOM
	}

	/// <summary>
	/// Start maps each value to a shader. SCREEN and LIGTHEN also switch the eraser color to black,
	/// and TRANSPARENT makes AdjustBackgroundImage supply a transparent background.
	/// </summary>
	public enum ColorBlendMode {
		DEFAULT, TRANSPARENT, SCREEN, LIGTHEN, MULTIPLY
	}

	/// <summary>
	/// Member order gives each name its int value, e.g. BLACK is 11, which is the form
	/// initialSelectedColor stores.
	/// </summary>
	public enum ColorDefault12 {
		RED, RED_ORANGE, ORANGE,
		YELLOW, YELLOW_GREEN, GREEN,
		SKY_BLUE, BLUE, PURPLE,
		WHITE, BROWN, BLACK
	}

	public enum ColorDefault24 {
		RED, MAHOGANY, RED_ORANGE,
		ORANGE, YELLOW_ORANGE, PEACH,
		GOLDEN_YELLOW, YELLOW, JADE_GREEN,
		YELLOW_GREEN, GREEN, AQUA_GREEN,
		LIGHT_BLUE, SKY_BLUE, BLUE,
		PINK, MAGENTA, PURPLE,
		WHITE, TAN, LIGHT_BROWN,
		BROWN, GRAY, BLACK
	}

	public enum ColorDefault36 {
		MAROON, RED, MAHOGANY,
		RED_ORANGE, ORANGE, YELLOW_ORANGE,
		PEACH, LIGHT_ORANGE, BRONZE_YELLOW,
		GOLDEN_YELLOW, YELLOW, LEMON_YELLOW,
		JADE_GREEN, YELLOW_GREEN, GREEN,
		PINE_GREEN, GREEN_BLUE, AQUA_GREEN,
		TURQUOISE, LIGHT_BLUE, SKY_BLUE,
		BLUE, SALMON, PINK,
		MAGENTA, PURPLE, RASPBERRY,
		WHITE, TAN, LIGHT_BROWN,
		BROWN, DARK_BROWN, GRAY,
		COOL_GRAY, SLATE, BLACK
	}

	/// <summary>
	/// Serialized through _colorSettings as an int; CUSTOM is 8.
	/// </summary>
	public enum ColorSettings {
		DEFAULT_12, DEFAULT_24, DEFAULT_36, METALLIC_8, PASTEL_8, GRAYSCALE_6, PRIMARY_AND_SECONDARY_6, TERTIARY_6, CUSTOM
	}

	public enum Metallic8 {
		GOLD, COPPER, SILVER, BRONZE, PURPLE, GREEN, BLUE, MAUVE
	}

	public enum Pastel8 {
		BLUE, BROWN, ORANGE, GREEN, PINK, RED, VIOLET, YELLOW
	}

	public enum Grayscale6 {
		C000, C333, C666, C999, CCCC, CFFF
	}

	public enum Primary_and_Secondary6 {
		YELLOW, ORANGE, RED, PURPLE, BLUE, GREEN
	}

	public enum TERTIARY6 {
		ORANGE, RUSSET, PURPLE, SLATE, GREEN, CITRON
	}


    #region EVENTS

    /// <summary>
    /// Used both as keys in eventsList and as the names passed to RaiseEvent in SavePaint; their
    /// text equals the event attribute names below.
    /// </summary>
    public static readonly string evPaintSaved = "Paint Saved";
    public static readonly string evPaintSaveFail = "Paint Save Failed";

    private const string paintSavedEventName = "Paint Saved";
    private const string paintSavedEventDesc = "Description for the <b>Paint Saved</b> event.";
    private const string paintSaveFailEventName = "Paint Save Failed";
    private const string paintSaveFailEventDesc = "Description for the <b>Paint Save Failed</b> event.";
    /// <summary>
    /// Backing delegate for paintSavedEvent; the explicit add and remove keep subscribers in this
    /// field so SavePaint can pass it to RaiseEvent.
    /// </summary>
    private EventHandler<System.EventArgs> paintSavedInvoker;
    [SuperTriggerEvent(paintSavedEventName, paintSavedEventDesc)]
    public event EventHandler<System.EventArgs> paintSavedEvent
    {
        add { this.paintSavedInvoker += value; }
        remove { this.paintSavedInvoker -= value; }
    }
    /// <summary>
    /// Backing delegate for paintSaveFailEvent, used the same way on a failed save.
    /// </summary>
    private EventHandler<System.EventArgs> paintSaveFailInvoker;
    [SuperTriggerEvent(paintSaveFailEventName, paintSaveFailEventDesc)]
    public event EventHandler<System.EventArgs> paintSaveFailEvent
    {
        add { this.paintSaveFailInvoker += value; }
        remove { this.paintSaveFailInvoker -= value; }
    }

    #endregion

    #region PROPS

    /// <summary>
    /// Each property below only reads or writes its backing field, with no validation. The enum
    /// properties cast ints, so an out-of-range serialized int comes back as an undefined enum
    /// value rather than an error.
    /// </summary>
    [SuperTriggerProperty(backgroundImagePropertyName, backgroundImagePropertyDesc)]
	public Texture2D backgroundImage {
		get { return _backgroundImage; }
		set { _backgroundImage = value; }
	}

	[SuperTriggerProperty(overlayImagePropertyName, overlayImagePropertyDesc)]
	public Texture2D overlayImage {
		get { return _overlayImage; }
		set { _overlayImage = value; }
	}

	[SuperTriggerProperty(magicImagePropertyName, magicImagePropertyDesc)]
	public Texture2D magicImage {
		get { return _magicImage; }
		set { _magicImage = value; }
	}

	[SuperTriggerProperty(toolboxSettingsPropertyName, toolboxSettingsPropertyDesc)]
	public BoxSettings toolboxSettings {
		get { return (BoxSettings)_toolboxSettings; }
		set { _toolboxSettings = (int)value; }
	}

	[SuperTriggerProperty(colorBoxSettingsPropertyName, colorBoxSettingsPropertyDesc)]
	public BoxSettings colorBoxSettings {
		get { return (BoxSettings)_colorBoxSettings; }
		set { _colorBoxSettings = (int)value; }
	}

	[SuperTriggerProperty(sizeBoxSettingsPropertyName, sizeBoxSettingsPropertyDesc)]
	public BoxSettings sizeBoxSettings {
		get { return (BoxSettings)_sizeBoxSettings; }
		set { _sizeBoxSettings = (int)value; }
	}

	[SuperTriggerProperty(toolboxAlignmentPropertyName, toolboxAlignmentPropertyDesc)]
	public BoxAlignment toolboxAlignment {
		get { return (BoxAlignment)_toolboxAlignment; }
		set { _toolboxAlignment = (int)value; }
	}

	[SuperTriggerProperty(colorBoxAlignmentPropertyName, colorBoxAlignmentPropertyDesc)]
	public BoxAlignment colorBoxAlignment {
		get { return (BoxAlignment)_colorBoxAlignment; }
		set { _colorBoxAlignment = (int)value; }
	}

	[SuperTriggerProperty(sizeBoxAlignmentPropertyName, sizeBoxAlignmentPropertyDesc)]
	public BoxAlignment sizeBoxAlignment {
		get { return (BoxAlignment)_sizeBoxAlignment; }
		set { _sizeBoxAlignment = (int)value; }
	}

	[SuperTriggerProperty(colorBlendModePropertyName, colorBlendModePropertyDesc)]
	public ColorBlendMode colorBlendMode {
		get { return (ColorBlendMode)_colorBlendMode; }
		set { _colorBlendMode = (int)value; }
	}

	/// <summary>
	/// Returns the live list, so callers that modify it change the serialized palette directly.
	/// </summary>
	[SuperTriggerProperty(colorsPropertyName, colorsPropertyDesc)]
	public List<Color> colors {
		get { return _colors; }
		set { _colors = value; }
	}

	[SuperTriggerProperty(colorNamesPropertyName, colorNamesPropertyDesc)]
	public List<string> colorNames {
		get { return _colorNames; }
		set { _colorNames = value; }
	}

	/// <summary>
	/// Raw GL_TOOLS bitmask; its set bits decide what AdjustToolboxActiveTools shows and what
	/// PickFirstAvailableTool can return.
	/// </summary>
	[SuperTriggerProperty(toolsSettingsPropertyName, toolsSettingsPropertyDesc)]
	public int toolsSettings {
		get { return _toolsSettings; }
		set { _toolsSettings = value; }
	}

	[SuperTriggerProperty(initialSelectedToolPropertyName, initialSelectedToolPropertyDesc)]
	public int initialSelectedTool {
		get { return _initialSelectedTool; }
		set { _initialSelectedTool = value; }
	}

	[SuperTriggerProperty(initialSelectedColorPropertyName, initialSelectedColorPropertyDesc)]
	public int initialSelectedColor {
		get { return _initialSelectedColor; }
		set { _initialSelectedColor = value; }
	}

	[SuperTriggerProperty(initialSelectedSizePropertyName, initialSelectedSizePropertyDesc)]
	public int initialSelectedSize {
		get { return _initialSelectedSize; }
		set { _initialSelectedSize = value; }
	}

	[SuperTriggerProperty(colorSettingsPropertyName, colorSettingsPropertyDesc)]
	public ColorSettings colorSettings {
		get { return (ColorSettings)_colorSettings; }
		set { _colorSettings = (int)value; }
	}

	[SuperTriggerProperty(brushAlphaPropertyName, brushAlphaPropertyDesc)]
	public float brushAlpha {
		get { return _brushAlpha; }
		set { _brushAlpha = value; }
	}

	[SuperTriggerProperty(magicBrushAlphaPropertyName, magicBrushAlphaPropertyDesc)]
	public float magicBrushAlpha {
		get { return _magicBrushAlpha; }
		set { _magicBrushAlpha = value; }
	}

	[SuperTriggerProperty(pencilAlphaPropertyName, pencilAlphaPropertyDesc)]
	public float pencilAlpha {
		get { return _pencilAlpha; }
		set { _pencilAlpha = value; }
	}

	[SuperTriggerProperty(eraserAlphaPropertyName, eraserAlphaPropertyDesc)]
	public float eraserAlpha {
		get { return _eraserAlpha; }
		set { _eraserAlpha = value; }
	}

	[SuperTriggerProperty(sprayAlphaPropertyName, sprayAlphaPropertyDesc)]
	public float sprayAlpha {
		get { return _sprayAlpha; }
		set { _sprayAlpha = value; }
	}

	[SuperTriggerProperty(bucketAlphaPropertyName, bucketAlphaPropertyDesc)]
	public float bucketAlpha {
		get { return _bucketAlpha; }
		set { _bucketAlpha = value; }
	}

	[SuperTriggerProperty(clearPaintActivePropertyName, clearPaintActivePropertyDesc)]
	public bool clearPaintActive {
		get { return _clearPaintActive; }
		set { _clearPaintActive = value; }
	}

	[SuperTriggerProperty(savePaintActivePropertyName, savePaintActivePropertyDesc)]
	public bool savePaintActive {
		get { return _savePaintActive; }
		set { _savePaintActive = value; }
	}

	[SuperTriggerProperty(toolTextActivePropertyName, toolTextActivePropertyDesc)]
	public bool toolTextActive {
		get { return _toolTextActive; }
		set { _toolTextActive = value; }
	}
    #endregion

    /// <summary>
    /// Runs once when the component starts and leaves the widget configured with its initial
    /// selections.
    /// </summary>
    private void Start() {


		// UI input needs an EventSystem in the scene, so one with standalone and touch input
		// modules is created only when none exists.
		if (FindObjectOfType<EventSystem>() == null) {
			GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
			eventSystem.AddComponent<StandaloneInputModule>();
			eventSystem.AddComponent<TouchInputModule>();
		}

		// White is the eraser color unless the blend mode below overrides it.
		drawingGL.eraserColor = Color.white;

		// Each case builds a new Material from the chosen shader; a value outside the five cases
		// leaves brushMaterial as it was.
		switch (colorBlendMode) {
		case ColorBlendMode.DEFAULT:
			drawingGL.brushMaterial = new Material(defaultShader);
			break;
		case ColorBlendMode.TRANSPARENT:
			drawingGL.brushMaterial = new Material(transparentShader);
			break;
		case ColorBlendMode.SCREEN:
			drawingGL.brushMaterial = new Material(screenShader);
			drawingGL.eraserColor = Color.black;
			break;
		case ColorBlendMode.LIGTHEN:
			drawingGL.brushMaterial = new Material(lightenShader);
			drawingGL.eraserColor = Color.black;
			break;
		case ColorBlendMode.MULTIPLY:
			drawingGL.brushMaterial = new Material(multiplyShader);
			break;
		}

		// Runs before the selections, so DrawingGL already has its textures and alphas and has
		// been initialized when the click handlers run; color, tool and size are then chosen in
		// that order.
		AdjustPaintToolPrefab();
		paintController.OnClickColor(initialSelectedColor);
		paintController.OnClickTool(initialSelectedTool);
		paintController.OnClickSize(initialSelectedSize);
	}

	/// <summary>
	/// Resets every size table to one 0.02 entry and both sprite arrays to one null slot, so all
	/// seven arrays stay at length 1 and in step.
	/// </summary>
	public void ClearSizes() {
        sizePencilSizes = new float[] {
            0.02f
		};

        sizeBrushSizes = new float[] {
            0.02f
		};

        sizeMagicBrushSizes = new float[] {
            0.02f
		};

        sizeEraserSizes = new float[] {
            0.02f
		};

        sizeSpraySizes = new float[] {
            0.02f
		};

		sizeUpSprites = new Sprite[1];
		sizeDownSprites = new Sprite[1];
	}


	/// <summary>
	/// Removes entry index from all seven parallel arrays by copying each into a list, removing and
	/// converting back. index must be valid for every array; List.RemoveAt throws
	/// ArgumentOutOfRangeException otherwise, and arrays handled before the one that throws are
	/// already shortened.
	/// </summary>
	public void RemoveSizeAt(int index) {
		List<float> floats = new List<float>();
		floats.AddRange(sizePencilSizes); floats.RemoveAt(index); sizePencilSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeBrushSizes); floats.RemoveAt(index); sizeBrushSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeMagicBrushSizes); floats.RemoveAt(index); sizeMagicBrushSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeEraserSizes); floats.RemoveAt(index); sizeEraserSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeSpraySizes); floats.RemoveAt(index); sizeSpraySizes = floats.ToArray(); floats.Clear();

		List<Sprite> sprites = new List<Sprite>();
		sprites.AddRange(sizeUpSprites); sprites.RemoveAt(index); sizeUpSprites = sprites.ToArray(); sprites.Clear();
		sprites.AddRange(sizeDownSprites); sprites.RemoveAt(index); sizeDownSprites = sprites.ToArray(); sprites.Clear();
	}

	/// <summary>
	/// Appends one size to all seven arrays, keeping them parallel. Every tool gets size 13 and the
	/// sprites come from the size box's default up and down sprites, so paintController and its
	/// sizeBoxInterface must be set.
	/// </summary>
	public void AddNewSize() {
		float s = 13;

		List<float> floats = new List<float>();
		floats.AddRange(sizePencilSizes); floats.Add(s); sizePencilSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeBrushSizes); floats.Add(s); sizeBrushSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeMagicBrushSizes); floats.Add(s); sizeMagicBrushSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeEraserSizes); floats.Add(s); sizeEraserSizes = floats.ToArray(); floats.Clear();
		floats.AddRange(sizeSpraySizes); floats.Add(s); sizeSpraySizes = floats.ToArray(); floats.Clear();

		List<Sprite> sprites = new List<Sprite>();
		sprites.AddRange(sizeUpSprites); sprites.Add(paintController.sizeBoxInterface.defaultUpSprite); sizeUpSprites = sprites.ToArray(); sprites.Clear();
		sprites.AddRange(sizeDownSprites); sprites.Add(paintController.sizeBoxInterface.defaultDownSprite); sizeDownSprites = sprites.ToArray(); sprites.Clear();
	}

	/// <summary>
	/// Builds one PaintSizeProperties per index of sizePencilSizes, pairing the up/down sprites
	/// with the five tool sizes at that index; the bucket gets no size entry. With the ClearSizes
	/// defaults this yields one object whose five sizes are all 0.02 and whose sprites are null.
	/// </summary>
	public PaintSizeProperties[] GetPaintSizeProperties() {
		List<PaintSizeProperties> p = new List<PaintSizeProperties>();

		PaintSizeProperties ps = null;

		// The count comes from the pencil table; a shorter brush, eraser, magic brush, spray or
		// sprite array throws IndexOutOfRangeException.
		for (int i = 0; i < sizePencilSizes.Length; i++) {
			// A new object per index, so each entry gets its own toolSize.
			ps = new PaintSizeProperties();

			ps.upSprite = sizeUpSprites[i];
			ps.downSprite = sizeDownSprites[i];
			ps.toolSize.Add(GL_TOOLS.BRUSH, sizeBrushSizes[i]);
			ps.toolSize.Add(GL_TOOLS.PENCIL, sizePencilSizes[i]);
			ps.toolSize.Add(GL_TOOLS.ERASER, sizeEraserSizes[i]);
			ps.toolSize.Add(GL_TOOLS.MAGIC_BRUSH, sizeMagicBrushSizes[i]);
			ps.toolSize.Add(GL_TOOLS.SPRAY, sizeSpraySizes[i]);

			p.Add(ps);
		}

		return p.ToArray();
	}


	/// <summary>
	/// Sets initialSelectedTool to the first enabled tool in the fixed order pencil, brush, magic
	/// brush, spray, bucket, eraser, and returns it. With toolsSettings 0 nothing matches, and
	/// brush is chosen even though it is disabled.
	/// </summary>
	public GL_TOOLS PickFirstAvailableTool() {
		if ((toolsSettings & (int)GL_TOOLS.PENCIL) != 0)
			initialSelectedTool = (int)GL_TOOLS.PENCIL;
		else if ((toolsSettings & (int)GL_TOOLS.BRUSH) != 0)
			initialSelectedTool = (int)GL_TOOLS.BRUSH;
		else if ((toolsSettings & (int)GL_TOOLS.MAGIC_BRUSH) != 0)
			initialSelectedTool = (int)GL_TOOLS.MAGIC_BRUSH;
		else if ((toolsSettings & (int)GL_TOOLS.SPRAY) != 0)
			initialSelectedTool = (int)GL_TOOLS.SPRAY;
		else if ((toolsSettings & (int)GL_TOOLS.BUCKET) != 0)
			initialSelectedTool = (int)GL_TOOLS.BUCKET;
		else if ((toolsSettings & (int)GL_TOOLS.ERASER) != 0)
			initialSelectedTool = (int)GL_TOOLS.ERASER;
		else
			initialSelectedTool = (int)GL_TOOLS.BRUSH;

		return (GL_TOOLS)initialSelectedTool;
	}

	/// <summary>
	/// Shows or hides the tool name label and each tool button's parent according to toolTextActive
	/// and the toolsSettings bits. It then resizes the toolbox to the sum of the shown items along
	/// one axis: widths when toolboxSettings is HORIZONTAL, heights otherwise. For example, a
	/// 100-wide label and two enabled 80-wide tools give a 260-wide horizontal toolbox; hidden
	/// items add nothing.
	/// </summary>
	public void AdjustToolboxActiveTools() {
		if (paintController != null) {
			float toolSizeAxis = 0;

			// The label's parent object is what is shown, hidden and measured, not the label
			// itself.
			paintController.toolboxInterface.toolNameText.transform.parent.gameObject.SetActive(toolTextActive);
			if (toolTextActive) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.toolNameText.transform.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.toolNameText.transform.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			// Each tool repeats this pattern: the parent's visibility follows the tool's bit, and
			// its size is added only when that bit is set.
			paintController.toolboxInterface.pencilRect.parent.gameObject.SetActive((toolsSettings & (int)GL_TOOLS.PENCIL) != 0);
			if ((toolsSettings & (int)GL_TOOLS.PENCIL) != 0) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.pencilRect.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.pencilRect.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			paintController.toolboxInterface.brushRect.parent.gameObject.SetActive((toolsSettings & (int)GL_TOOLS.BRUSH) != 0);
			if ((toolsSettings & (int)GL_TOOLS.BRUSH) != 0) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.brushRect.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.brushRect.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			paintController.toolboxInterface.sprayRect.parent.gameObject.SetActive((toolsSettings & (int)GL_TOOLS.SPRAY) != 0);
			if ((toolsSettings & (int)GL_TOOLS.SPRAY) != 0) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.sprayRect.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.sprayRect.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			paintController.toolboxInterface.magicBrushRect.parent.gameObject.SetActive((toolsSettings & (int)GL_TOOLS.MAGIC_BRUSH) != 0);
			if ((toolsSettings & (int)GL_TOOLS.MAGIC_BRUSH) != 0) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.magicBrushRect.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.magicBrushRect.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			paintController.toolboxInterface.eraserRect.parent.gameObject.SetActive((toolsSettings & (int)GL_TOOLS.ERASER) != 0);
			if ((toolsSettings & (int)GL_TOOLS.ERASER) != 0) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.eraserRect.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.eraserRect.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			paintController.toolboxInterface.bucketRect.parent.gameObject.SetActive((toolsSettings & (int)GL_TOOLS.BUCKET) != 0);
			if ((toolsSettings & (int)GL_TOOLS.BUCKET) != 0) {
				if (toolboxSettings == BoxSettings.HORIZONTAL) {
					toolSizeAxis += paintController.toolboxInterface.bucketRect.parent.GetComponent<RectTransform>().rect.width;
					;
				} else {
					toolSizeAxis += paintController.toolboxInterface.bucketRect.parent.GetComponent<RectTransform>().rect.height;
					;
				}
			}

			// SetSizeWithCurrentAnchors changes only the chosen axis; the other dimension keeps
			// its current size.
			if (toolboxSettings == BoxSettings.HORIZONTAL) {
				paintController.toolboxInterface.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, toolSizeAxis);
			} else {
				paintController.toolboxInterface.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, toolSizeAxis);
			}
		}
	}


	/// <summary>
	/// In TRANSPARENT mode a missing background is replaced by transparentInitialImage and written
	/// back into backgroundImage, so the substitute persists for later calls. The result, which may
	/// be null in other modes, becomes both the renderer's initial texture and the texture on the
	/// controller's RawImage.
	/// </summary>
	public void AdjustBackgroundImage() {
		if (colorBlendMode == ColorBlendMode.TRANSPARENT && backgroundImage == null) {
			backgroundImage = transparentInitialImage;
		}

		drawingGL.initialTexture = backgroundImage;
		paintController.GetComponent<RawImage>().texture = backgroundImage;
	}

	/// <summary>
	/// Mirrors overlayImage into DrawingGL and the controller's overlay RawImage. The aspect ratio
	/// is width divided by height, e.g. 1024 x 512 gives 2. With no overlay, the RawImage is made
	/// fully transparent (alpha 0) and the ratio is reset to 1.
	/// </summary>
	public void AdjustOverlayImage() {
		if (overlayImage != null) {
			drawingGL.overlayImage = overlayImage;
			// The float cast avoids integer division; 1000 / 1500 as ints would be 0 instead of
			// about 0.667.
			float r = (float)overlayImage.width / overlayImage.height;
			paintController.overlayImage.texture = overlayImage;
			paintController.overlayImage.color = Color.white;
			paintController.overlayImage.GetComponent<AspectRatioFitter>().aspectRatio = r;
		} else {
			paintController.overlayImage.texture = null;
			paintController.overlayImage.color = new Color(1, 1, 1, 0);
			drawingGL.overlayImage = null;
			paintController.overlayImage.GetComponent<AspectRatioFitter>().aspectRatio = 1;
		}
	}

	/// <summary>
	/// Copies the magic texture and the per-tool alphas into DrawingGL and the bucket alpha into
	/// the controller, sets the background and then the overlay, and calls Initialize only after
	/// all of these are assigned. Skipped entirely when drawingGL is null; paintController must
	/// still be set.
	/// </summary>
	public void AdjustPaintToolPrefab() {
		if (drawingGL != null) {
			drawingGL.magicTexture = magicImage;

			// toolAlpha is indexed by log2 of the tool's flag value, so a flag of 2 lands in slot
			// 1 and a flag of 4 in slot 2.
			drawingGL.toolAlpha[(int)(Mathf.Log((int)GL_TOOLS.BRUSH, 2))] = brushAlpha;
			drawingGL.toolAlpha[(int)(Mathf.Log((int)GL_TOOLS.ERASER, 2))] = eraserAlpha;
			drawingGL.toolAlpha[(int)(Mathf.Log((int)GL_TOOLS.MAGIC_BRUSH, 2))] = magicBrushAlpha;
			drawingGL.toolAlpha[(int)(Mathf.Log((int)GL_TOOLS.PENCIL, 2))] = pencilAlpha;
			drawingGL.toolAlpha[(int)(Mathf.Log((int)GL_TOOLS.SPRAY, 2))] = sprayAlpha;

			// The bucket has no toolAlpha slot here; its alpha goes to the controller instead.
			paintController.bucketAlpha = bucketAlpha;

			AdjustBackgroundImage();
			AdjustOverlayImage();

			drawingGL.Initialize();
		}
	}


	/// <summary>
	/// Copies the painted result into a Texture2D and saves it to the device gallery through
	/// VoxelBustersEvents; the outcome arrives later in the callback.
	/// </summary>
	public void SavePaint() {
		// Called before reading pixels, so whatever it draws into the image is part of the copy.
		paintController.ApplyOverlayOnImage();

		// The explicit cast throws InvalidCastException unless the RawImage currently shows a
		// RenderTexture.
		RenderTexture image = (RenderTexture)paintController.GetComponent<RawImage>().texture;

		// ReadPixels reads from the active render target, so the image must be made active first;
		// it stays the active target afterwards.
		RenderTexture.active = image;

		// ARGB32 without mipmaps, the same size as the render texture; Apply uploads the pixels
		// just read.
		Texture2D renderedImage = new Texture2D(image.width, image.height, TextureFormat.ARGB32, false);
		renderedImage.ReadPixels(new Rect(0, 0, image.width, image.height), 0, 0);
		renderedImage.Apply();

		// x is true on success; one cached dialog instance serves both outcomes.
		VoxelBustersEvents.SaveImageToGallery(renderedImage, x => {
			if (dialogBox == null) {
				dialogBox = PlatformManagerFactory.GetDialogBox();
			}

			if (x) {
				dialogBox.ShowAlertDialogWithSingleButton(TextManager.GetText("Warning"), TextManager.GetText("Your paint was saved in the gallery."),TextManager.GetText("OK"), null);
			    // Raised once by name and once through the delegate that paintSavedEvent's
			    // subscribers were added to.
			    RaiseEvent(PaintInlineComponent.evPaintSaved);
			    RaiseEvent(paintSavedInvoker);
			} else {
				dialogBox.ShowAlertDialogWithSingleButton(TextManager.GetText("Warning"), TextManager.GetText("Your paint could not be saved."),TextManager.GetText("OK"), null);
			    // The failure path mirrors the success path with the fail message, name and
			    // delegate.
			    RaiseEvent(PaintInlineComponent.evPaintSaveFail);
			    RaiseEvent(paintSaveFailInvoker);
			}
		});
	}

	/// <summary>
	/// Only forwards to the base implementation.
	/// </summary>
	protected override void ChangeLayersRecursively(Transform t) {
		base.ChangeLayersRecursively(t);
	}


	/// <summary>
	/// Only forwards to the base implementation.
	/// </summary>
	public override void Reset() {
		base.Reset();
	}

	/// <summary>
	/// Fixed display name returned for every instance.
	/// </summary>
	public override string name {
		get { return "Paint Inline"; }
	}

	/// <summary>
	/// Counts every PaintInlineComponent under this object's parent, this one included, and moves
	/// the back camera render left by (canvas width + 3000) per instance, so components created
	/// under one parent get different offsets. For example, a 1080-wide canvas with three instances
	/// shifts x by -12240. Requires a parent transform.
	/// </summary>
	public override void OnInstantiate() {
		base.OnInstantiate();

		PaintInlineComponent[] instances = this.transform.parent.GetComponentsInChildren<PaintInlineComponent>();
		Vector3 p = paintController.backCameraRender.localPosition;
		p.x -= (canvasRect.rect.width + 3000) * instances.Length;
		paintController.backCameraRender.localPosition = p;
	}


	/// <summary>
	/// The as cast yields null when there is no collider or it is not a BoxCollider.
	/// </summary>
	public override BoxCollider GetMainCollider() {
		return (transform.GetComponent<Collider>() as BoxCollider);
	}

	/// <summary>
	/// Copies the base actions into a private dictionary on first access and adds none; later calls
	/// return the same instance.
	/// </summary>
	public override Dictionary<string, System.Action> actionsList {
		get {
			if (_actionsList == null) {
				_actionsList = new Dictionary<string, System.Action>(base.actionsList);
			}
			return _actionsList;
		}
	}

	/// <summary>
	/// Copies the base events on first access and registers the two save events with null handlers;
	/// Dictionary.Add throws ArgumentException if the base list already contains either name.
	/// </summary>
	public override Dictionary<string, EventHandler<System.EventArgs>> eventsList {
		get {
			if (_eventsList == null) {
				_eventsList = new Dictionary<string, EventHandler<System.EventArgs>>(base.eventsList);
				_eventsList.Add(evPaintSaved, null);
				_eventsList.Add(evPaintSaveFail, null);
			}
			return _eventsList;
		}
	}

	/* --------------------
             only props
       -------------------- */
	public override Vector2 GetMainSize() {
		// Always reports a zero size.
		return new Vector2();
	}
	/// <summary>
	/// These base hooks do nothing for this component.
	/// </summary>
	public override void OnRevert() {}
	public override void OnCluster() {}
	public override void UpdateCollider() {}
	/// <summary>
	/// Gathers the CanvasGroups of the canvas, the six tool buttons, every size button and every
	/// color panel's parent, then sets interactable and blocksRaycasts on all of them from
	/// touchableSelf. Each of those objects needs a CanvasGroup; a missing one adds a null entry
	/// and causes a NullReferenceException in the loop.
	/// </summary>
	protected override void HideColliders_Child() {
		List<CanvasGroup> controller = new List<CanvasGroup>();
		controller.Add(canvasRect.GetComponent<CanvasGroup>());
		controller.Add(paintController.toolboxInterface.brushRect.GetComponent<CanvasGroup>());
		controller.Add(paintController.toolboxInterface.pencilRect.GetComponent<CanvasGroup>());
		controller.Add(paintController.toolboxInterface.magicBrushRect.GetComponent<CanvasGroup>());
		controller.Add(paintController.toolboxInterface.eraserRect.GetComponent<CanvasGroup>());
		controller.Add(paintController.toolboxInterface.sprayRect.GetComponent<CanvasGroup>());
		controller.Add(paintController.toolboxInterface.bucketRect.GetComponent<CanvasGroup>());

		foreach (PaintSizeButton psb in paintController.sizeBoxInterface.sizeProperties) {
			controller.Add(psb.GetComponent<CanvasGroup>());
		}

		// The panel's parent, not the panel, carries the CanvasGroup that is toggled.
		foreach (RectTransform rt in paintController.colorBoxInterface.colorPanels) {
			controller.Add(rt.parent.GetComponent<CanvasGroup>());
		}

		foreach (CanvasGroup cvg in controller) {
			cvg.interactable = touchableSelf;
			cvg.blocksRaycasts = touchableSelf;
		}
	}

	/// <summary>
	/// Enables or disables the first Canvas found among this object's children from
	/// visibleInHierarchy; nothing happens if none is found.
	/// </summary>
	protected override void HideMeshes() {
		Canvas c = GetComponentInChildren<Canvas>();

		if (c != null) {
			c.enabled = visibleInHierarchy;
		}
	}
}
