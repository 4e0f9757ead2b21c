using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// A title of the document logic component
/// </summary>
public class TopicComponent : BaseComponent
{

    #region Variables

    #region Properties Variables

    /// <summary>
    /// The title.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    string _title = string.Empty;
    const string titlePropertyName = "Title";
    const string titlePropertyDesc = "Description for the <b>Title</b> property.";

    /// <summary>
    /// The level.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    int _level = 1;
    const string levelPropertyName = "Level";
    const string levelPropertyDesc = "Description for the <b>Level</b> property.";

    /// <summary>
    /// The show title.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    bool _showTitle = false;
    const string showTitlePropertyName = "Show Title";
    const string showTitlePropertyDesc = "Description for the <b>Show Title</b> property.";

    /// <summary>
    /// The use alias.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    bool _useAlias = false;
    const string useAliasPropertyName = "Use Alias";
    const string useAliasPropertyDesc = "Description for the <b>Use Alias</b> property.";

    /// <summary>
    /// The qrCodeAfterAlias.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    bool _qrCodeAfterAlias = false;
    const string qrCodeAfterAliasPropertyName = "QRCode After Alias";
    const string qrCodeAfterAliasPropertyDesc = "Description for the <b>QRCode After Alias</b> property.";

    /// <summary>
    /// The generateQRCode.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    bool _generateQRCode = false;
    const string generateQRCodePropertyName = "Generate QRCode";
    const string generateQRCodePropertyDesc = "Description for the <b>Generate QRCode</b> property.";


    /// <summary>
    /// The show level.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    bool _showLevel = false;
    const string showLevelPropertyName = "Show Level";
    const string showLevelPropertyDesc = "Description for the <b>Show Level</b> property.";

    /// <summary>
    /// The line space.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    float _lineSpace = 1.0f;
    const string lineSpacePropertyName = "Line Space";
    const string lineSpacePropertyDesc = "Description for the <b>Line Space</b> property.";

    /// <summary>
    /// The indexable.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    bool _indexable = true;
    const string indexablePropertyName = "Indexable";
    const string indexablePropertyDesc = "Description for the <b>Indexable</b> property.";

    /// <summary>
    /// The alias name.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    string _aliasName;
    const string aliasNamePropertyName = "Alias Name";
    const string aliasNamePropertyDesc = "Description for the <b>Alias Name</b> property.";

    /// <summary>
    /// The qrCodeDescription.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    string _qrCodeDescription = string.Empty;
    const string qrCodeDescriptionPropertyName = "QRCode Description";
    const string qrCodeDescriptionPropertyDesc = "Description for the <b>QRCode Description</b> property.";

    /// <summary>
    /// The qrCodeSize.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    QRCodeImageSizes _qrCodeSize = QRCodeImageSizes.SIZE_256;
    const string qrCodeSizePropertyName = "QRCode Size";
    const string qrCodeSizePropertyDesc = "Description for the <b>QRCode Size</b> property.";

    /// <summary>
    /// The qrCodeTransparency.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    ImageTransparencyPattern _qrCodeTransparency;
    const string qrCodeTransparencyPropertyName = "QRCode Transparency";
    const string qrCodeTransparencyPropertyDesc = "Description for the <b>QRCode Transparency</b> property.";

    #endregion

    /// <summary>
    /// The color of the title.
    /// </summary>
    [HideInInspector]
    public Color titleColor = Color.white;

    /// <summary>
    /// The color of the number.
    /// </summary>
    [HideInInspector]
    public Color numberColor = Color.white;

    /// <summary>
    /// The name of the QR code book.
    /// </summary>
    public string qrCodeBookName;

    /// <summary>
    /// The title mesh.
    /// </summary>
    public TextMesh titleMesh;

    /// <summary>
    /// The number mesh.
    /// </summary>
    public TextMesh numberMesh;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    [SuperTriggerProperty(titlePropertyName, titlePropertyDesc)]
    public string title
    {
        get { return _title; }
        set
        {
            _title = value;

            // Assumes titleMesh is assigned; the serialized field is updated first, so a missing
            // mesh still keeps the stored title.
            titleMesh.text = value;
        }
    }

    /// <summary>
    /// Gets or sets the level.
    /// </summary>
    /// <value>The level.</value>
    [SuperTriggerProperty(levelPropertyName, levelPropertyDesc)]
    public int level
    {
        get { return _level; }
        set
        {
            // Negative levels are clamped to 0, so the loop below always writes at least one "N."
            // segment.
            _level = Mathf.Max(value, 0);

            numberMesh.text = string.Empty;

            // Loops to level inclusive, so the placeholder has level + 1 segments: level 2 gives
            // "N.N.N.". It reads the clamped value back through the getter.
            for (int i = 0; i <= level; ++i)
                numberMesh.text += "N.";
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this title shows the title.
    /// </summary>
    /// <value><c>true</c> if show title; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(showTitlePropertyName, showTitlePropertyDesc)]
    public bool showTitle
    {
        get { return _showTitle; }
        set
        {
            _showTitle = value;
            // Visibility is recomputed at once from both flags, so toggling showTitle also
            // re-applies the showLevel state.
            HideMeshes(); 
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this title uses alias.
    /// </summary>
    /// <value><c>true</c> if use alias; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(useAliasPropertyName, useAliasPropertyDesc)]
    public bool useAlias
    {
        get { return _useAlias; }
        set
        {
            _useAlias = value;

            // Turning the alias off also clears the stored alias name, so switching it back on
            // starts from an empty alias.
            if (!value)
                aliasName = string.Empty;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this QR code is after alias.
    /// </summary>
    /// <value><c>true</c> if this QR code is after alias; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(qrCodeAfterAliasPropertyName, qrCodeAfterAliasPropertyDesc)]
    public bool qrCodeAfterAlias
    {
        get { return _qrCodeAfterAlias; }
        set
        {
            _qrCodeAfterAlias = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this QR code should be generated.
    /// </summary>
    /// <value><c>true</c> if generate QR code; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(generateQRCodePropertyName, generateQRCodePropertyDesc)]
    public bool generateQRCode
    {
        get { return _generateQRCode; }
        set
        {
            _generateQRCode = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this title shows the level.
    /// </summary>
    /// <value><c>true</c> if showLevel; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(showLevelPropertyName, showLevelPropertyDesc)]
    public bool showLevel
    {
        get { return _showLevel; }
        set 
        { 
            _showLevel = value;
            // The number mesh renders only when showLevel is set and the component is visible in
            // the hierarchy.
            HideMeshes();
        }
    }

    /// <summary>
    /// Gets or sets the line space of the title.
    /// </summary>
    /// <value>The line space.</value>
    [SuperTriggerProperty(lineSpacePropertyName, lineSpacePropertyDesc)]
    public float lineSpace
    {
        get { return _lineSpace; }
        set
        {
            _lineSpace = value;

            // Reads back through the getter, so the mesh always gets the value just stored.
            titleMesh.lineSpacing = lineSpace;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="TopicComponent"/> is indexable.
    /// </summary>
    /// <value><c>true</c> if indexable; otherwise, <c>false</c>.</value>
    [SuperTriggerProperty(indexablePropertyName, indexablePropertyDesc)]
    public bool indexable
    {
        get { return _indexable; }
        set
        {
            _indexable = value;
        }
    }

    /// <summary>
    /// Gets or sets the alias name.
    /// </summary>
    /// <value>The alias name.</value>
    [SuperTriggerProperty(aliasNamePropertyName, aliasNamePropertyDesc)]
    public string aliasName
    {
        get { return _aliasName; }
        set { _aliasName = value; }
    }

    /// <summary>
    /// Gets or sets the QR code description.
    /// </summary>
    /// <value>The QR code description.</value>
    [SuperTriggerProperty(qrCodeDescriptionPropertyName, qrCodeDescriptionPropertyDesc)]
    public string qrCodeDescription
    {
        get { return _qrCodeDescription; }
        set
        {
            _qrCodeDescription = value;
        }
    }

    /// <summary>
    /// Gets or sets the size of the QR code.
    /// </summary>
    /// <value>The size of the QR code.</value>
    [SuperTriggerProperty(qrCodeSizePropertyName, qrCodeSizePropertyDesc)]
    public QRCodeImageSizes qrCodeSize
    {
        get { return _qrCodeSize; }
        set
        {
            _qrCodeSize = value;
        }
    }

    /// <summary>
    /// Gets or sets the transparency of the QR code image.
    /// </summary>
    /// <value>The transparency of the QR code image.</value>
    [SuperTriggerProperty(qrCodeTransparencyPropertyName, qrCodeTransparencyPropertyDesc)]
    public ImageTransparencyPattern qrCodeTransparency
    {
        get { return _qrCodeTransparency; }
        set
        {
            _qrCodeTransparency = value;
        }
    }

    #endregion

    #region Main Methods

    /// <summary>
    /// Gets the data for the QR code image of this title.
    /// </summary>
    /// <returns>The QR code image data.</returns>
    public QRCodeImageData GetQRCodeImageData()
    {
        // Each call builds a new data object from the current property values, so later edits are
        // not reflected in earlier results.
        return new QRCodeImageData()
        {
            bookName        = qrCodeBookName,
            identifier      = identifier,
            description     = qrCodeDescription,
            size            = qrCodeSize,
            transparency    = qrCodeTransparency,
            URL             = (MasterData.QRCodeFormat == MasterData.QRCodeURLFormat.HTTP ? "http://" : string.Empty) + MasterData.QRCodeURL
        };
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Access event level 3 is raised once the base start-up has run.
        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
    }

    /// <summary>
    /// Updates the title font.
    /// </summary>
    /// <param name="font">Font.</param>
    /// <param name="fontSize">Font size.</param>
    /// <param name="fontColor">Font color.</param>
    public void UpdateTitleFont(Font font, int fontSize, Color fontColor)
    {
        // The colour is stored so Reset can re-apply it to the tint later.
        titleColor = fontColor;
        UpdateFont(font, fontSize, fontColor, titleMesh);
    }

    /// <summary>
    /// Updates the number font.
    /// </summary>
    /// <param name="font">Font.</param>
    /// <param name="fontSize">Font size.</param>
    /// <param name="fontColor">Font color.</param>
    public void UpdateNumberFont(Font font, int fontSize, Color fontColor)
    {
        numberColor = fontColor;
        UpdateFont(font, fontSize, fontColor, numberMesh);
    }

    /// <summary>
    /// Updates the font.
    /// </summary>
    /// <param name="font">Font.</param>
    /// <param name="fontSize">Font size.</param>
    /// <param name="fontColor">Font color.</param>
    /// <param name="textMesh">Text mesh.</param>
    private void UpdateFont(Font font, int fontSize, Color fontColor, TextMesh textMesh)
    {
        // A new material is created only when the font actually changes, so repeated calls with
        // the same font do not allocate materials.
        if (font != textMesh.font)
        {
            textMesh.font = font;
            // Each text mesh gets its own copy of the font material instead of sharing the font's
            // material.
            textMesh.GetComponent<Renderer>().sharedMaterial = new Material(font.material);
        }

        textMesh.fontSize = fontSize;
        // Colour is applied through the ImageEfxBehaviour tint rather than the TextMesh colour;
        // this line expects that component on the mesh object.
        textMesh.gameObject.GetComponent<ImageEfxBehaviour>().tint = fontColor;
    }

    /// <summary>
    /// Raises the draw gizmos event.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.magenta;
        // The sphere radius is the title font size in local units, drawn in the component's own
        // space.
        Gizmos.DrawWireSphere(Vector3.zero, titleMesh.fontSize);
    }

    /// <summary>
    /// Sets the number.
    /// </summary>
    /// <param name="num">Number.</param>
    public void SetNumber(string num)
    {
        // Overwrites the "N." placeholder written by the level setter; a later level change
        // replaces this text again.
        numberMesh.text = num;
    }

    /// <summary>
    /// Raised when instantiateing for the first time in Unity.
    /// </summary>
    public override void OnInstantiate()
    {
        base.OnInstantiate();
    }

    /// <summary>
    /// Resets Component back to initial state.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        // Unlike UpdateFont, Reset checks for the effect component, so a mesh without it is
        // skipped.
        ImageEfxBehaviour efx = null;

        if ((efx = titleMesh.gameObject.GetComponent<ImageEfxBehaviour>()) != null)
            efx.tint = titleColor;

        if ((efx = numberMesh.gameObject.GetComponent<ImageEfxBehaviour>()) != null)
            efx.tint = numberColor;
    }

    /// <summary>
    /// Gets the name of this model.
    /// </summary>
    public override string name { get { return "Topic"; } }

    public override BoxCollider GetMainCollider()
    {
        return null;
    }

    /// <summary>
    /// Updates the collider.
    /// </summary>
    public override void UpdateCollider()
    {
    }

    /// <summary>
    /// Gets the size of the SublimeModel.
    /// </summary>
    /// <returns>The SublimeModel size.</returns>
    public override Vector2 GetMainSize()
    {
        Bounds tb = titleMesh.GetComponent<Renderer>().bounds;

        // Width is the title width plus the number width; height comes only from the title bounds.
        // The sum is then scaled by this component's scale.
        return Vector2.Scale(tb.size + new Vector3(numberMesh.GetComponent<Renderer>().bounds.size.x, 0, 0), scale);
    }

    /// <summary>
    /// Raised when reverting to last saved state in Unity Editor.
    /// </summary>
    public override void OnRevert()
    {
    }

    /// <summary>
    /// Raised when the component has been clusterized.
    /// </summary>
    public override void OnCluster()
    {
    }

    #endregion

    /// <summary>
    /// Hides the child colliders.
    /// </summary>
    protected override void HideColliders_Child()
    {

    }

    /// <summary>
    /// Hides the meshes.
    /// </summary>
    protected override void HideMeshes()
    {
        // A mesh shows only when the component is visible in the hierarchy and its own flag is
        // set, so both flags default to hidden.
        titleMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && showTitle;
        numberMesh.GetComponent<Renderer>().enabled = visibleInHierarchy && showLevel;
    }

    /// <summary>
    /// Gets the actions list.
    /// </summary>
    /// <value>The actions list.</value>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // The copy of the base list is built once and cached; later changes to the base list
            // are not picked up.
            if (_actionsList == null)
                _actionsList = new Dictionary<string, Action>(base.actionsList);
            return _actionsList;
        }
    }

    /// <summary>
    /// Gets the events list.
    /// </summary>
    /// <value>The events list.</value>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // Cached on first read; nothing shown here adds entries or clears this cache.
            if (_eventsList == null)
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>(base.eventsList);

            return _eventsList;
        }
    }
}
