/*
 * Makes a page component draggable onto drop areas. On touch it grows from a shrunk resting scale
 * to its original scale and can leave its group and change layer. On release it tests drop areas,
 * ordered by layer and then by distance, and either completes on the first one that accepts it or
 * resets toward its starting position. A SolnonexDragNDrop, added on first use to the main
 * collider's object, supplies the touch events through UserEvent and handles snapping. Start
 * records the layer, position, group and scales that OnComplete and OnReset later restore, and a
 * DragGroupingManager on the first group, when present, is told of each completion and reset.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Each outcome is reported twice: RaiseEvent gets the event's name string and then the matching
/// private handler delegate.
/// </summary>
public class DragBehaviour : BaseBehaviour {

    /// <summary>
    /// The order matches the shaderNames indexes: ADDITIVE is 0, MULTIPLY is 1 and TEXTURE is 2.
    /// Start compares lineSelectedShader with TEXTURE and also uses it to index shaderNames.
    /// </summary>
    public enum ShaderType { ADDITIVE, MULTIPLY, TEXTURE };

    #region PropertiesAndActionsStrings
    
    /// <summary>
    /// These name and description pairs feed the SuperTrigger attributes below. Each event name has
    /// the same text as the matching public ev* string, and the reset action name is also the key
    /// in actionsList.
    /// </summary>
    private const string snapOnResetPropertyName = "Snap on Reset";
    private const string snapOnResetPropertyDesc = "Description for the <b>Snap on Reset</b> property.";
    private const string removablePropertyName = "Removable";
    private const string removablePropertyDesc = "Description for the <b>Removable</b> property.";
    private const string shrinkFactorPropertyName = "Shrink Factor";
    private const string shrinkFactorPropertyDesc = "Description for the <b>Shrink Factor</b> property.";
    private const string changeLayersPropertyName = "Change Layers";
    private const string changeLayersPropertyDesc = "Description for the <b>Change Layers</b> property.";
    private const string fkLayerMovePropertyName = "Fake Layer Move";
    private const string fkLayerMovePropertyDesc = "Description for the <b>Fake Layer Move</b> property.";
    private const string fkLayerEndPropertyName = "Fake Layer End";
    private const string fkLayerEndPropertyDesc = "Description for the <b>Fake Layer End</b> property.";
    private const string detachablePropertyName = "Detachable";
    private const string detachablePropertyDesc = "Description for the <b>Detachable</b> property.";
    private const string startShufflePropertyName = "Start Shuffle";
    private const string startShufflePropertyDesc = "Description for the <b>Start Shuffle</b> property.";
    private const string lineDrawPropertyName = "Line Draw";
    private const string lineDrawPropertyDesc = "Description for the <b>Line Draw</b> property.";
    private const string lineWidthPropertyName = "Line Width";
    private const string lineWidthPropertyDesc = "Description for the <b>Line Width</b> property.";
    private const string lineColorPropertyName = "Line Color";
    private const string lineColorPropertyDesc = "Description for the <b>Line Color</b> property.";
    private const string lineTexturePropertyName = "Line Texture";
    private const string lineTexturePropertyDesc = "Description for the <b>Line Texture</b> property.";
    private const string lineSelectedShaderPropertyName = "Line Selected Shader";
    private const string lineSelectedShaderPropertyDesc = "Description for the <b>Line Selected Shader</b> property.";
    private const string resetDragActionName = "Reset Drag";
    private const string resetDragActionDesc = "Description for the <b>Reset Drag</b> action.";
    private const string resetDragWithoutAnimationActionName = "Reset Drag Without Animation";
    private const string resetDragWithoutAnimationActionDesc = "Description for the <b>Reset Drag Without Animation</b> action.";
    private const string dragStartedEventName = "Drag Started";
    private const string dragStartedEventDesc = "Description for the <b>Drag Started</b> event.";
    private const string dragCompletedEventName = "Drag Completed";
    private const string dragCompletedEventDesc = "Description for the <b>Drag Completed</b> event.";
    private const string dragCompletedRightEventName = "Drag Completed Right";
    private const string dragCompletedRightEventDesc = "Description for the <b>Drag Completed Right</b> event.";
    private const string dragCompletedWrongEventName = "Drag Completed Wrong";
    private const string dragCompletedWrongEventDesc = "Description for the <b>Drag Completed Wrong</b> event.";
    private const string dragResetedEventName = "Drag Reseted";
    private const string dragResetedEventDesc = "Description for the <b>Drag Reseted</b> event.";
    private const string touchDownEventName = "Touch Down";
    private const string touchDownEventDesc = "Description for the <b>Touch Down</b> event.";
    private const string touchUpEventName = "Touch Up";
    private const string touchUpEventDesc = "Description for the <b>Touch Up</b> event.";
    private const string allCompletedThisRightEventName = "All Drags Completed - This Right";
    private const string allCompletedThisRightEventDesc = "Description for the <b>All Drags Completed - This Right</b> event.";
    private const string allCompletedThisWrongEventName = "All Drags Completed - This Wrong";
    private const string allCompletedThisWrongEventDesc = "Description for the <b>All Drags Completed - This Wrong</b> event.";
    
    #endregion

    #region PropertiesLogicFields
    
    /// <summary>
    /// Like the other hidden serialized fields, this is saved with the object but not drawn by the
    /// default inspector; code reaches it through the public property of the same name.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private bool _snapOnReset = true;

    [HideInInspector][SerializeField]
    private bool _removable = false;
    
    /// <summary>
    /// Multiplies the original scale to give the resting size the component shrinks to when it is
    /// not being dragged.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float _shrinkFactor = 1.0f;

    [SerializeField]
    [HideInInspector]
    private bool _changeLayers = false;
    
    /// <summary>
    /// Fake layer passed to LayerManager while the component is held. _fkLayerEnd is used after a
    /// completed drop, and both apply only when _changeLayers is true.
    /// </summary>
    [HideInInspector][SerializeField]
    private int _fkLayerMove = 10;
    
    [HideInInspector][SerializeField]
    private int _fkLayerEnd = -10;
    
    [SerializeField]
    [HideInInspector]
    private bool _detach = false;

    [SerializeField]
    [HideInInspector]
    private bool _startShuffle = false;
    
    [HideInInspector][SerializeField]
    private bool _lineDraw = false;
    
    /// <summary>
    /// Two entries, for the start and the end of the line. Start reads index 0 and index 1 of this
    /// array and of _lineColor, so both arrays need at least two entries when line drawing is on.
    /// </summary>
    [HideInInspector][SerializeField]
    private float[] _lineWidth = new float[2] { 8.0f, 8.0f };
    
    [SerializeField]
    [HideInInspector]
    private Color[] _lineColor = new Color[2] { Color.white, Color.white };
    
    /// <summary>
    /// Index into shaderNames, so it has to be 0, 1 or 2 when line drawing is on; 2 (TEXTURE) also
    /// decides whether the colours or the texture are kept.
    /// </summary>
    [HideInInspector][SerializeField]
    private int _lineSelectedShader = 0;
    
    [HideInInspector][SerializeField]
    private Texture _lineTexture = null;
    
    [HideInInspector]
    public Vector2 dragScrollPos = Vector2.zero;

    /// <summary>
    /// Shader names looked up with Shader.Find in Start; their order follows ShaderType.
    /// </summary>
    public string[] shaderNames = new string[3] { "Mobile/Particles/Additive", "Mobile/Particles/Multiply", "Unlit/Transparent" };
    
    /// <summary>
    /// Drop areas that count as the right answer for this drag; isRight checks the current area
    /// against this list.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private List<DropAreaComponent> _rightDropList = null;

    #endregion

    #region Events
    
    /// <summary>
    /// Backing delegates for the custom event accessors. Each stays null until something
    /// subscribes, and the delegate itself is handed to RaiseEvent.
    /// </summary>
    private EventHandler<EventArgs> dragStartedInvoker = null;
    private EventHandler<EventArgs> dragCompletedInvoker = null;
    private EventHandler<EventArgs> dragCompletedRightInvoker = null;
    private EventHandler<EventArgs> dragCompletedWrongInvoker = null;
    private EventHandler<EventArgs> dragResetedInvoker = null;
    private EventHandler<EventArgs> touchDownInvoker = null;
    private EventHandler<EventArgs> touchUpInvoker = null;
    private EventHandler<EventArgs> allCompletedThisRightInvoker = null;
    private EventHandler<EventArgs> allCompletedThisWrongInvoker = null;
    
    public static readonly string evDragStarted = "Drag Started";
    public static readonly string evDragCompleted = "Drag Completed";
    public static readonly string evDragCompletedRight = "Drag Completed Right";
    public static readonly string evDragCompletedWrong = "Drag Completed Wrong";
    public static readonly string evDragReseted = "Drag Reseted";
    public static readonly string evTouchDown = "Touch Down";
    public static readonly string evTouchUp = "Touch Up";
    public static readonly string evAllCompleted_ThisRight = "All Drags Completed - This Right";
    public static readonly string evAllCompleted_ThisWrong = "All Drags Completed - This Wrong";
    
    /// <summary>
    /// The explicit add and remove route subscribers into the private field, so the class can pass
    /// the combined delegate to RaiseEvent. The attribute registers the event under its display
    /// name.
    /// </summary>
    [SuperTriggerEvent(dragStartedEventName, dragStartedEventDesc)]
    public event EventHandler<EventArgs> dragStartedEvent {
        add {
            dragStartedInvoker += value;
        }
        remove {
            dragStartedInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(dragCompletedEventName, dragCompletedEventDesc)]
    public event EventHandler<EventArgs> dragCompletedEvent {
        add {
            dragCompletedInvoker += value;
        }
        remove {
            dragCompletedInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(dragCompletedRightEventName, dragCompletedRightEventDesc)]
    public event EventHandler<EventArgs> dragCompletedRightEvent {
        add {
            dragCompletedRightInvoker += value;
        }
        remove {
            dragCompletedRightInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(dragCompletedWrongEventName, dragCompletedWrongEventDesc)]
    public event EventHandler<EventArgs> dragCompletedWrongEvent {
        add {
            dragCompletedWrongInvoker += value;
        }
        remove {
            dragCompletedWrongInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(dragResetedEventName, dragResetedEventDesc)]
    public event EventHandler<EventArgs> dragResetedEvent {
        add {
            dragResetedInvoker += value;
        }
        remove {
            dragResetedInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(touchDownEventName, touchDownEventDesc)]
    public event EventHandler<EventArgs> touchDownEvent {
        add {
            touchDownInvoker += value;
        }
        remove {
            touchDownInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(touchUpEventName, touchUpEventDesc)]
    public event EventHandler<EventArgs> touchUpEvent {
        add {
            touchUpInvoker += value;
        }
        remove {
            touchUpInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(allCompletedThisRightEventName, allCompletedThisRightEventDesc)]
    public event EventHandler<EventArgs> allCompletedThisRightEvent {
        add {
            allCompletedThisRightInvoker += value;
        }
        remove {
            allCompletedThisRightInvoker -= value;
        }
    }
    
    [SuperTriggerEvent(allCompletedThisWrongEventName, allCompletedThisWrongEventDesc)]
    public event EventHandler<EventArgs> allCompletedThisWrongEvent {
        add {
            allCompletedThisWrongInvoker += value;
        }
        remove {
            allCompletedThisWrongInvoker -= value;
        }
    }
    
    #endregion

    #region Properties

    [SuperTriggerProperty(snapOnResetPropertyName, snapOnResetPropertyDesc)]
    public bool snapOnReset {
        get { return _snapOnReset; }
        set { _snapOnReset = value; }
    }
    
    [SuperTriggerProperty(removablePropertyName, removablePropertyDesc)]
    public bool removable {
        get { return _removable; }
        set { _removable = value; }
    }
    
    [SuperTriggerProperty(shrinkFactorPropertyName, shrinkFactorPropertyDesc)]
    public float shrinkFactor {
        get { return _shrinkFactor; }
        // The value is clamped to at least 0.1: setting 0 stores 0.1, while 0.5 is kept as it is.
        set { _shrinkFactor = Mathf.Max(value, 0.1f); }
    }
    
    [SuperTriggerProperty(changeLayersPropertyName, changeLayersPropertyDesc)]
    public bool changeLayers {
        get { return _changeLayers; }
        set { _changeLayers = value; }
    }
    
    [SuperTriggerProperty(fkLayerMovePropertyName, fkLayerMovePropertyDesc)]
    public int fkLayerMove {
        get { return _fkLayerMove; }
        set { _fkLayerMove = value; }
    }
    
    [SuperTriggerProperty(fkLayerEndPropertyName, fkLayerEndPropertyDesc)]
    public int fkLayerEnd {
        get { return _fkLayerEnd; }
        set { _fkLayerEnd = value; }
    }
    
    [SuperTriggerProperty(detachablePropertyName, detachablePropertyDesc)]
    public bool detachable {
        get { return _detach; }
        set { _detach = value; }
    }
    
    [SuperTriggerProperty(startShufflePropertyName, startShufflePropertyDesc)]
    public bool startShuffle {
        get { return _startShuffle; }
        set { _startShuffle = value; }
    }

    [SuperTriggerProperty(lineDrawPropertyName, lineDrawPropertyDesc)]
    public bool lineDraw {
        get { return _lineDraw; }
        set { _lineDraw = value; }
    }
    
    [SuperTriggerProperty(lineWidthPropertyName, lineWidthPropertyDesc)]
    public float[] lineWidth {
        get { return _lineWidth; }
        set { _lineWidth = value; }
    }
    
    [SuperTriggerProperty(lineColorPropertyName, lineColorPropertyDesc)]
    public Color[] lineColor {
        get { return _lineColor; }
        set { _lineColor = value; }
    }
    
    [SuperTriggerProperty(lineTexturePropertyName, lineTexturePropertyDesc)]
    public Texture lineTexture {
        get { return _lineTexture; }
        set { _lineTexture = value; }
    }
    
    [SuperTriggerProperty(lineSelectedShaderPropertyName, lineSelectedShaderPropertyDesc)]
    public int lineSelectedShader {
        get { return _lineSelectedShader; }
        set { _lineSelectedShader = value; }
    }

    /// <summary>
    /// Created on first read, so callers never get null even when nothing was serialized.
    /// </summary>
    public List<DropAreaComponent> rightDropAreaList {
        get {
            if (_rightDropList == null)
                _rightDropList = new List<DropAreaComponent>();
            return _rightDropList;
        }
    }
    
    #endregion
    
    #region Actions

    [SuperTriggerAction(resetDragActionName, resetDragActionDesc)]
    public void ResetDrag() {
        if (snappedDropArea != null)
            snappedDropArea.UnDrop(this);
        
        OnReset(true);
    }
    
    [SuperTriggerAction(resetDragWithoutAnimationActionName, resetDragWithoutAnimationActionDesc)]
    public void ResetDragWithoutAnimation() {
        if (snappedDropArea != null)
            snappedDropArea.UnDrop(this);
        
        OnReset(true, true);
    }
    
    #endregion
    
    #region GroupManagement
    /// <summary>
    /// Shared manager that lives on the first group's object; OnCluster sets or clears it.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private DragGroupingManager groupManager = null;
    #endregion
    
    #region LogicFields
    /// <summary>
    /// These values are captured in Start and are what OnReset restores: the layer, the position
    /// and the parent group.
    /// </summary>
    private int originalFkLayer = 0;
    private Vector2 originalPosition = Vector2.zero;
    private Vector2 startMovePosition = Vector2.zero;
    private Vector3 scaleOriginal = Vector3.zero;
    private Vector3 scaleShrink = Vector3.zero;
    private GroupComponent originalParent = null;
    private LineRenderer lineRenderer = null;
    /// <summary>
    /// Duration in seconds of the iTween scale animations used on touch and on reset.
    /// </summary>
    private float shrinkTime = 0.1F;
    /// <summary>
    /// Local-space line point. Its z is fixed at 50, and its x and y are rewritten every frame in
    /// LateUpdate.
    /// </summary>
    private Vector3 linePos = new Vector3(0.0f, 0.0f, 50.0f);
    /// <summary>
    /// The area this drag is currently dropped on; null means the drag is not complete.
    /// </summary>
    public DropAreaComponent snappedDropArea = null;
    #endregion

    #region Useful
    public bool isComplete {
        get {
            return snappedDropArea != null;
        }
    }
    
    /// <summary>
    /// Example: a drop on an area missing from rightDropAreaList makes this false, and OnComplete
    /// then raises the Wrong events.
    /// </summary>
    public bool isRight {
        get {
            return isComplete && this.rightDropAreaList.Contains(snappedDropArea);
        }
    }
    
    private BoxCollider dragCollider {
        get { return myComponent.GetMainCollider(); }
    }
    #endregion
    
    private SolnonexDragNDrop _dragScroll = null;
    /// <summary>
    /// The first read adds the component and copies snapOnReset into snapToSource. Because Awake
    /// makes that first read, the copy holds the value at Awake time; OnReset copies it again on
    /// each reset.
    /// </summary>
    public SolnonexDragNDrop dragScroll {
        get {
            if (_dragScroll == null) {
                _dragScroll = dragCollider.gameObject.AddComponent<SolnonexDragNDrop>();
                _dragScroll.SetDragger(myComponent.transform);
                _dragScroll.snapToSource = snapOnReset;
                _dragScroll.useMaskWindow = true;
                _dragScroll.waitToFinish = false;
            }
            return _dragScroll;
        }
    }

    void Awake() {
        // The drag handler is wired here, so the SolnonexDragNDrop is created and subscribed before
        // Start reads the layout.
        base.Awake();
        this.dragScroll.UserEvent += OnDragDropChange;
    }

    void Start() {
        // Enables touching again, since OnComplete may have turned it off for a drag that is not
        // removable.
        myComponent.touchableSelf = true;
        originalFkLayer = LayerManager.FromRealToFake(myComponent.layer);
        originalPosition = myComponent.position;
        originalParent = myComponent.GetFirstGroup();
        // z is forced to 1 before scaling, so every axis is multiplied. Example: scale (2, 3) with
        // factor 0.5 gives an original of (2, 3, 1) and a shrunk scale of (1, 1.5, 0.5).
        scaleOriginal = new Vector3(myComponent.scale.x, myComponent.scale.y, 1.0F);
        scaleShrink = scaleOriginal * shrinkFactor;
        // A zero-time ScaleUpdate applies the shrunk scale at once. Inactive objects are not
        // scaled here; the touch and reset paths set localScale directly in that case.
        if (this.gameObject.activeInHierarchy)
            iTween.ScaleUpdate(myComponent.gameObject, scaleShrink, 0.0F);
        if (lineDraw) {
            // The texture shader gets white colours so the texture is not tinted, while the colour
            // shaders drop any texture.
            if (lineSelectedShader == (int)ShaderType.TEXTURE) {
                lineColor = new Color[2] { Color.white, Color.white };
            } else {
                lineTexture = null;
            }
            lineRenderer = (LineRenderer)this.gameObject.AddComponent(typeof(LineRenderer));
            lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lineRenderer.receiveShadows = false;
            lineRenderer.useLightProbes = false;
            lineRenderer.useWorldSpace = false;
            // Each instance builds its own material from the selected shader and assigns it as the
            // renderer's shared material.
            lineRenderer.sharedMaterial = new Material(Shader.Find(shaderNames[lineSelectedShader]));
            lineRenderer.sharedMaterial.mainTexture = lineTexture;
            lineRenderer.SetColors(lineColor[0], lineColor[1]);
            lineRenderer.SetWidth(lineWidth[0], lineWidth[1]);
            // Both points start at the same place, so the line has zero length until LateUpdate
            // moves point 0.
            lineRenderer.SetVertexCount(2);
            lineRenderer.SetPosition(0, linePos);
            lineRenderer.SetPosition(1, linePos);
        }
    }

    /// <summary>
    /// Point 1 stays at the object's local origin, and point 0 is moved back by the drag offset.
    /// Example: original (100, 0) and current (160, 40) give point 0 at (-60, -40, 50).
    /// </summary>
    void LateUpdate() {
        if (lineDraw) {
            if (lineRenderer != null) {
                linePos.x = originalPosition.x - myComponent.position.x;
                linePos.y = originalPosition.y - myComponent.position.y;
                lineRenderer.SetPosition(0, linePos);
            }
        }
    }

    /// <summary>
    /// Handles only Touched and EndTouched; every other UserEventType is ignored.
    /// </summary>
    private void OnDragDropChange(object sender, UserEventArgs e) {
        switch (e.type) {
            case UserEventType.Touched:
                RaiseEvent(evTouchDown);
                RaiseEvent(touchDownInvoker);
                startMovePosition = myComponent.position;
                // A detachable drag leaves its original group while held, and the handler's mask
                // window is turned off.
                if (detachable && originalParent != null) {
                    originalParent.RemoveComponent(myComponent, false);
                    dragScroll.useMaskWindow = false;
                }
                if (changeLayers)
                    LayerManager.InsertComponentInLayer(myComponent, fkLayerMove);
                // Grows back to full size over shrinkTime. Inactive objects get the scale set
                // directly instead of through iTween.
                if (this.gameObject.activeInHierarchy)
                    iTween.ScaleTo(myComponent.gameObject, scaleOriginal, shrinkTime);
                else
                    myComponent.gameObject.transform.localScale = scaleOriginal;
                RaiseEvent(evDragStarted);
                RaiseEvent(dragStartedInvoker);
                break;
            case UserEventType.EndTouched:
                RaiseEvent(evTouchUp);
                RaiseEvent(touchUpInvoker);
                // The drop areas are tried in priority order, and the first one whose DropTest
                // accepts this drag wins. If none accepts, OnReset runs with default arguments, so
                // the drag only snaps back when snapOnReset is set.
                bool wasDropped = false;    
                foreach (DropAreaComponent dropArea in this.GetNearestDropAreas()) {
                    if (dropArea.DropTest(this)) {
                        OnComplete(dropArea);
                        wasDropped = true;
                        break;
                    }
                }
                
                if (!wasDropped) {
                    OnReset();
                }
                break;
        }
    }

    /// <summary>
    /// Public so a drop can also be completed directly with a given area. snappedDropArea is
    /// assigned before isRight is read, so the right or wrong outcome follows the area passed in.
    /// </summary>
    public void OnComplete(DropAreaComponent dropArea) {
        if (changeLayers) {
            LayerManager.InsertComponentInLayer(myComponent, fkLayerEnd);
            // Passes the handler's current snap position back to SetSnapPosition after the layer
            // change.
            dragScroll.SetSnapPosition(dragScroll.snapPosition);
        }
        snappedDropArea = dropArea;
        transform.localScale = scaleOriginal;
        // A drag that is not removable cannot be touched again until OnReset restores touching.
        if (!removable)
            myComponent.touchableSelf = false;
        RaiseEvent(evDragCompleted);
        RaiseEvent(dragCompletedInvoker);
        RaiseEvent (isRight ? evDragCompletedRight : evDragCompletedWrong);
        RaiseEvent (isRight ? dragCompletedRightInvoker : dragCompletedWrongInvoker);

        // The group manager is told only after all completion events have been raised.
        if (this.groupManager != null)
            this.groupManager.OnComplete(this);
    }
    
    /// <summary>
    /// forceSnap overrides snapOnReset, and skipAnimation matters only when a snap actually
    /// happens. Example: with both snapOnReset and forceSnap false, the drag stays where it was
    /// released but still shrinks, loses its drop area and becomes touchable again.
    /// </summary>
    public void OnReset(bool forceSnap = false, bool skipAnimation = false) {
        Vector2 pos = originalPosition;

        // The component goes back into its original group only if it is not grouped now, a snap is
        // due, and it is detachable with a known parent.
        if (!myComponent.isGrouped) {
            if (this.snapOnReset || forceSnap) {
                if (detachable && originalParent != null)
                    originalParent.AddObject(null, myComponent, false);
            }
        }
        if (this.changeLayers)
            LayerManager.InsertComponentInLayer(myComponent, originalFkLayer);
        if (this.snappedDropArea != null)
            this.snappedDropArea.UnDrop(this);
        // Cleared after UnDrop, so isComplete reads false from here on.
        this.snappedDropArea = null;
        if (this.gameObject.activeInHierarchy) {
            iTween.ScaleTo(myComponent.gameObject, scaleShrink, shrinkTime);
        } else {
            myComponent.gameObject.transform.localScale = scaleShrink;
        }

        // The snap target is updated to the original position on every reset, even when no snap
        // follows.
        this.dragScroll.snapToSource = this.snapOnReset;
        this.dragScroll.SetSnapPosition(pos);

        if (this.snapOnReset || forceSnap) {
            if(!skipAnimation) {
                this.dragScroll.GoToSnapPosition();
            } else {
                myComponent.position = pos;
            }
        }
        
        myComponent.touchableSelf = true;
        RaiseEvent(evDragReseted);
        RaiseEvent(dragResetedInvoker);
        if (this.groupManager != null)
            this.groupManager.OnReset(this);
    }

    /// <summary>
    /// Includes inactive areas on the page. Sorting is by fake layer, highest first, and then by
    /// distance. Example: an area on layer 5 at distance 200 is tried before an area on layer 2 at
    /// distance 10.
    /// </summary>
    private DropAreaComponent[] GetNearestDropAreas() {
        DropAreaComponent[] list = myComponent.GetPage().GetComponentsInChildren<DropAreaComponent>(true);
        DropAreaComponent[] orderedList = list.OrderByDescending(area => LayerManager.FromRealToFake(area.layer)).ThenBy(area => Vector2.Distance(myComponent.position, area.position)).ToArray();
        return orderedList;
    }

    void OnDrawGizmos() {
    }
    
    #region Behaviour implementation
    public override string name { 
        get { 
            return "Drag";
        } 
    }

    public override string description {
        get {
            return GetDragDescription();
        }
    }
    
    /// <summary>
    /// Runs OnCluster at once, so a drag added inside a group gets its manager straight away.
    /// </summary>
    public override void OnAdd() {
        base.OnAdd();
        OnCluster();
    }
    
    /// <summary>
    /// Removes this drag from the shared manager before the behaviour goes away.
    /// </summary>
    public override void OnDestroying() {
        base.OnDestroying();
        if (this.groupManager != null)
            this.groupManager.Destroy(this);
    }
    
    /// <summary>
    /// A grouped drag reuses the manager on its first group's object, or adds one there. An
    /// ungrouped drag gives up its manager only if it is not detachable; a detachable drag keeps
    /// it.
    /// </summary>
    public override void OnCluster() {
        if (myComponent.isGrouped) {
            groupManager = myComponent.GetFirstGroup().gameObject.GetComponent<DragGroupingManager>();
            if (groupManager == null)
                groupManager = myComponent.GetFirstGroup().gameObject.AddComponent<DragGroupingManager>();
        } else if (this.groupManager != null) {
            if (!this.detachable) {
                this.groupManager.Destroy(this);
                this.groupManager = null;
            }
        }
    }
    #endregion
    
    #region Description
    /// <summary>
    /// Finds the drop areas on the page, inactive ones included, whose allowedDragList holds this
    /// drag, and stops at the second match. No match gives "Not Linked", one match gives Linked to
    /// "X", and more than one adds "and others".
    /// </summary>
    private string GetDragDescription() {
        DropAreaComponent firstDrop = null;
        DropAreaComponent secondDrop = null;
        foreach (DropAreaComponent drop in myComponent.GetPage().GetComponentsInChildren<DropAreaComponent>(true)) {
            if (drop.allowedDragList.Contains(this)) {
                if (firstDrop == null) {
                    firstDrop = drop;
                } else {
                    secondDrop = drop;
                    break;
                }
            }
        }
        
        string description = firstDrop == null ? TextManager.GetText("Not Linked") : TextManager.GetText("Linked to") + " ";
        if (firstDrop != null) {
            // The area's identifier is preferred; when it is empty, the TextManager text for the
            // area's name is used instead.
            description += "\"" + (!String.IsNullOrEmpty(firstDrop.identifier) ? firstDrop.identifier : TextManager.GetText(firstDrop.name)) + "\"";
            if (secondDrop != null)
                description += " " + TextManager.GetText("and others");
        }
        
        return description;
    }
    #endregion
    
    #region EventsAndActionsList
    /// <summary>
    /// Built once and cached. Its single entry maps the reset action name to ResetDrag.
    /// </summary>
    public override Dictionary<string, Action> actionsList {
        get {
            if (_actionsList == null) {
                _actionsList = new Dictionary<string, Action> {
                    {resetDragActionName, ResetDrag}
                };
            }
            
            return _actionsList;
        }
    }
    
    /// <summary>
    /// Built once and cached. It holds nine event names, each mapped to a null handler.
    /// </summary>
    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get {
            if (_eventsList == null) {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>> {
                    {evDragStarted, null},
                    {evDragCompleted, null},
                    {evDragCompletedRight, null},
                    {evDragCompletedWrong, null},
                    {evDragReseted, null},
                    {evTouchDown, null},
                    {evTouchUp, null},
                    {evAllCompleted_ThisRight, null},
                    {evAllCompleted_ThisWrong, null}
                };
            }
            
            return _eventsList;
        }
    }
    #endregion
}
