/*
 * A Unity UI component that puts a drawing surface over the current page, with a view toggle, and
 * an options button that slides out a tool menu hidden behind a mask. The serialized settings are
 * exposed through properties whose setters re-run either the button layout (SetEverythingInPlace)
 * or the drawing-area sizing (SetDrawingArea, UpdateDrawingArea). Visibility (_viewActive) and
 * editability (_interactable) are combined in UpdateState, which drives the drawing panel's
 * CanvasGroup and collider. The drawing panel is moved under the page transform. On page changes
 * the drawing is saved and cleared, or loaded, through markerTool, keyed by
 * AppController.CurrentLocation. Awake lays out the buttons before Start wires up the event
 * system, textures and tools.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class MarkerComponent: BaseComponent
{
	// Constants
	const string widthPropertyName = "Drawable area width";
	const string widthPropertyDesc = "Sets the width of the drawable area.";
	const string heightPropertyName = "Drawable area height";
	const string heigthPropertyDesc = "Sets the height of the drawable area.";
	const string showLoadPropertyName = "Animated load";
	const string showLoadPropertyDesc = "Do a little animation when loading the points.";
	const string viewActivePropertyName = "View Active on Start";
	const string viewActivePropertyDesc = "Sets whether the component will start with view mode on or off.";
	const string horizontalLockPropertyName = "Horizontal lock";
	const string horizontalLockPropertyDesc = "Locks the movement of drawing into a horizontal line.";
	const string buttonSpacingPropertyName = "Button Spacing";
	const string buttonSpacingPropertyDesc = "Sets the distance between the 2 main buttons.";
	const string spacingPropertyName = "Menu Spacing";
	const string spacingPropertyDesc = "Sets the distance between the itens on the tool menu.";
	const string buttonDiameterPropertyName = "Button size";
	const string buttonDiameterPropertyDesc = "Changes the button size by setting its diameter to value.";
	const string fullScreenPropertyName = "Full Screen";
	const string fullScreenPropertyDesc = "When on, the component's drawing area will match the whole screen.";
	const string drawingPositionXPropertyName = "Full Screen";
	const string drawingPositionXPropertyDesc = "When on, the component's drawing area will match the whole screen.";
	const string drawingPositionYPropertyName = "Full Screen";
	const string drawingPositionYPropertyDesc = "When on, the component's drawing area will match the whole screen.";

	const string clearActionName = "Clear Marker";
	const string clearActionDesc = "Clear the screen.";
	const string clearActionParam0 = "Whether or not show a confirmation popup";

	const string saveActionName = "Save Marker";
	const string saveActionDesc = "Save the drawings.";

	const string loadActionName = "Load Marker";
	const string loadActionDesc = "Load the saved drawing.";

	const string setVisibleActionName = "Set Marker Visible";
	const string setVisibleActionDesc = "Sets whether the drawing is visible or not.";
	const string setVisibleActionParam0 = "Visible";

	const string setEditableActionName = "Set Marker Editable";
	const string setEditableActionDesc = "Sets whether the drawing is editable or not.";
	const string setEditableActionParam0 = "Editable";

	const string setToolActionName = "Set Marker Tool";
	const string setToolActionDesc = "Sets the tool. Use numbers from 1 to N. 1 means the first tool in the MarkerComponent list; N means the n-th tool in the list.";
	const string setToolActionParam0 = "Tool Index";

	// Components
	public Canvas mainCanvas; //Canvas referente ao botao de abrir o menu
	public Canvas drawCanvas; //Canvas referente  ao painel de desenho
	public RectTransform canvasRect; //Area do canvas referente ao botao de abrir o menu
	public RectTransform optionsButtonRect; //Botao de abrir o menu
	public RectTransform maskRect; //Mascara que cobre os botoes de opcoes, quando o menu esta fechado
	public RectTransform panelRect; //Painel onde esta os botoes e a mascara
	public RectTransform drawingPanelRect; //Painel onde os pontos serao desenhados
	public RectTransform drawingPanelBaseRect; //Painel pai do painel de desenho
	public RectTransform viewButtonRect; //Botao de visualizar/esconder pontos
	public BoxCollider col; //Collider da area do canvas referente ao botao de abrir o menu
	public BoxCollider drawingCol; //Collider da area do painel de desenho
	public HorizontalLayoutGroup panelLayout; //HorizontalLayoutGroup do painel 
	public CanvasGroup drawingPanelCanvasGroup; //CanvasGroup do painel de desenho
	public MarkerTool markerTool;
	public Shader transparentShader; //Shader utilizado no material do OtherRenderTexture

	//MonoBehavious properties
	[SerializeField]
	[HideInInspector]
	bool _viewActive = true;

	[HideInInspector]
	[SerializeField]
	bool _showLoad = false;

	[HideInInspector]
	[SerializeField]
	float _buttonDiameter = 80;

	[HideInInspector]
	[SerializeField]
	bool _fullScreen = false;

	[SerializeField]
	[HideInInspector]
	float _drawingWidth = 500;

	[SerializeField]
	[HideInInspector]
	float _drawingHeight = 500;

	[HideInInspector]
	[SerializeField]
	int _buttonSpacing = 10;

	[SerializeField]
	[HideInInspector]
	bool _interactable;

	[SerializeField]
	[HideInInspector]
	int _spacing = 0;

	/// <summary>
	/// Holds the visibility from before edit mode was entered, so SetInteractable(false) can
	/// restore it.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	bool previousViewState;

	[SerializeField]
	[HideInInspector]
	Vector2 _drawingPosition = new Vector2(0, 0);
	
	[SuperTriggerPropertyAttribute(drawingPositionXPropertyName, drawingPositionXPropertyDesc)]
	public float drawingPositionX 
	{ 
		get { return _drawingPosition.x; } 
		set {_drawingPosition.x = value; UpdateDrawingArea();} 
	} 
	
	[SuperTriggerPropertyAttribute(drawingPositionYPropertyName, drawingPositionYPropertyDesc)]
	public float drawingPositionY
	{ 
		get { return _drawingPosition.y; } 
		set {_drawingPosition.y = value; UpdateDrawingArea();} 
	} 

	[SuperTriggerPropertyAttribute(showLoadPropertyName, showLoadPropertyDesc)]
	public bool showLoad
	{ 
		get { return _showLoad; } 
		set { _showLoad = value; } 
	} 

	[SuperTriggerPropertyAttribute(fullScreenPropertyName, fullScreenPropertyDesc)]
	public bool fullScreen
	{ 
		get { return _fullScreen; } 
		// Re-applies size and position, so switching full screen off brings back the stored width,
		// height and offset.
		set { _fullScreen = value;  UpdateDrawingArea(); } 
	} 

	[SuperTriggerPropertyAttribute(widthPropertyName, widthPropertyDesc)]
	public float drawingWidth
	{ 
		get { return _drawingWidth; } 
		// The stored height is sent along with the new width, so both sides stay in step.
		// Full-screen mode is not checked here.
		set { _drawingWidth = value; SetDrawingArea(new Vector2(_drawingWidth, _drawingHeight)); } 
	} 

	[SuperTriggerPropertyAttribute(heightPropertyName, heigthPropertyDesc)]
	public float drawingHeight
	{ 
		get { return _drawingHeight; } 
		set { _drawingHeight = value;  SetDrawingArea(new Vector2(_drawingWidth, _drawingHeight)); } 
	} 

	[SuperTriggerPropertyAttribute(buttonDiameterPropertyName, buttonDiameterPropertyDesc)]
	public float buttonDiameter
	{
		get { return _buttonDiameter; }
		// Each layout setter rebuilds every button, mask and canvas size at once through
		// SetEverythingInPlace.
		set { _buttonDiameter = value; SetEverythingInPlace(); }
	}

	[SuperTriggerPropertyAttribute(spacingPropertyName, spacingPropertyDesc)]
	public int spacing
	{ 
		get { return _spacing; } 
		set { _spacing = value;  SetEverythingInPlace(); } 
	} 

	[SuperTriggerPropertyAttribute(buttonSpacingPropertyName, buttonSpacingPropertyDesc)]
	public int buttonSpacing
	{ 
		get { return _buttonSpacing; } 
		set { _buttonSpacing = value; SetEverythingInPlace(); } 
	} 

	[SuperTriggerPropertyAttribute(horizontalLockPropertyName, horizontalLockPropertyDesc)]
	public bool horizontalLock
	{
		get { return markerTool.HorizontalLock; }
		// Holds no state of its own. It reads and writes markerTool directly, so it depends on
		// markerTool being assigned.
		set { markerTool.HorizontalLock = value; }
	}

	[SuperTriggerPropertyAttribute(viewActivePropertyName, viewActivePropertyDesc)]
	public bool ViewActive 
	{ 
		get { return _viewActive; } 
		// Goes through SetVisible, so the toggle and the CanvasGroup are updated together with the
		// field.
		set { SetVisible(value); } 
	} 

	// MonoBehaviours methods
	void SubscribeToNavController()
	{
		if(NavController.instance != null) {
			NavController.instance.PageChange += OnPageChange;
		}
	}
	void UnsubscribeToNavController() {
		if(NavController.instance != null) {
			NavController.instance.PageChange -= OnPageChange;
		}
	}

	// Behaviours
	void UpdateDrawingArea() {
		// In full screen the area takes AppController.CameraVerticalSize and is centred. Otherwise
		// it uses the stored size and the _drawingPosition offset.
		if(_fullScreen) 
		{
			SetDrawingArea(AppController.CameraVerticalSize);
			drawingPanelRect.localPosition = Vector3.zero;
		}
		else 
		{
			SetDrawingArea(new Vector2(drawingWidth, drawingHeight));
			drawingPanelRect.localPosition = new Vector2(_drawingPosition.x, _drawingPosition.y);
		}
	}

	private void UpdateState(){
		// A hidden view forces everything off whatever _interactable is. A visible, non-editable
		// view is drawn at full alpha but lets input pass through.
		if(_viewActive) {
			drawingPanelCanvasGroup.alpha = 1;
			if(_interactable) {
				drawingPanelCanvasGroup.interactable = true;
				drawingPanelCanvasGroup.blocksRaycasts = true;
				drawingCol.enabled = true;
			}
			else {
				drawingPanelCanvasGroup.interactable = false;
				drawingPanelCanvasGroup.blocksRaycasts = false;
				drawingCol.enabled = false;
			}
		}
		else {
			drawingPanelCanvasGroup.alpha = 0;
			drawingPanelCanvasGroup.interactable = false;
			drawingPanelCanvasGroup.blocksRaycasts = false;
			drawingCol.enabled = false;
		}
	}

	List<ToolDescriptor> toolList;
	public List<ToolDescriptor> GetToolList() 
	{
		// Built once and cached, so tools added to the panel later are not picked up. Inactive
		// tools are included, and the list is ordered by sibling index.
		if(toolList == null) {
			toolList = new List<ToolDescriptor>();
			var list = panelRect.GetComponentsInChildren<ToolDescriptor>(true);
			for(int i=0; i < list.Length; ++i) {
				toolList.Add(list[i]);
			}
			toolList.Sort((x,y)=>{
				return x.transform.GetSiblingIndex().CompareTo(y.transform.GetSiblingIndex());
			});
		}
		return toolList;
	}

	// Buttons
	public void OnViewButtonClicked() {
		// Reads the toggle's new isOn state. SetVisible skips writing it back when it already
		// matches, so there is no loop.
		SetVisible(viewButtonRect.GetComponent<Toggle>().isOn);
	}
	public void OnOptionButtonClicked () {
		SetInteractable(!_interactable);
	}
	public void OnEraseClicked ()
	{
		markerTool.ErasePoints(AppController.CurrentLocation);
	}

	[SuperTriggerActionAttribute(clearActionName, clearActionDesc, clearActionParam0)]
	public void Clear(bool popup) {
		// With popup true it takes the button path, ErasePoints for the current location.
		// Otherwise it clears at once through ClearPoints(false).
		if(popup) OnEraseClicked();
		else markerTool.ClearPoints(false);
	}
	[SuperTriggerActionAttribute(saveActionName, saveActionDesc)]
	public void Save()
	{
		markerTool.SavePoints(AppController.CurrentLocation);
	}
	[SuperTriggerActionAttribute(loadActionName, loadActionDesc)]
	public void Load()
	{
		// When animated load is off, the drawing stays hidden while points load. A handler on
		// onFinishLoadcallback then restores the visibility captured here.
		if(!showLoad) {
			bool prevState = _viewActive;
			SetVisible(false);
			markerTool.onFinishLoadcallback += () => {
				SetVisible(prevState);
			};
		}
		markerTool.LoadPoints(AppController.CurrentLocation);
	}
	
	[SuperTriggerActionAttribute(setVisibleActionName, setVisibleActionDesc, setVisibleActionParam0)]
	public void SetVisible(bool mode) {
		// The toggle is only written on a real change. UpdateState still runs every time, so the
		// panel state is re-applied even when mode matches.
		if(mode != _viewActive)
		{
			_viewActive = mode;
			viewButtonRect.GetComponent<Toggle>().isOn = _viewActive;
		}
		UpdateState();
	}

	[SuperTriggerActionAttribute(setEditableActionName, setEditableActionDesc, setEditableActionParam0)]
	public void SetInteractable(bool mode) {
		// The menu panel is closed or opened from the state held before the call, and the new mode
		// is applied after that.
		if(_interactable) ClosePanel(true);
		else OpenPanel(true);

		_interactable = mode;

		// Entering edit mode remembers the current visibility and forces the drawing visible.
		// Leaving it puts the remembered visibility back.
		if(_interactable) {
			previousViewState = _viewActive;
			SetVisible(true);
		}
		else {
			SetVisible(previousViewState);
		}
	}

	[SuperTriggerActionAttribute(setToolActionName, setToolActionDesc, setToolActionParam0)]
	public void SetTool(int tool)
	{
		// The index is one-based. After the decrement it is clamped to the array, so 0 picks the
		// first tool and 99 picks the last of four (98 becomes 3). The array is filled in Start,
		// so this relies on Start having run.
		tool--;
		tool = Mathf.Clamp(tool, 0, toolDescriptorArray.Length - 1);

		toolDescriptorArray[tool].OnClick(); //Troca o tipo 
	}

	public void ChangeCanvasSize(Vector2 newSize) {
		canvasRect.sizeDelta = newSize;
		// The collider keeps the rect's size. Its x centre is half the width (200 gives 100), so
		// it reaches to the right of the rect's origin.
		col.size = new Vector3(canvasRect.sizeDelta.x,canvasRect.sizeDelta.y,1);
		col.center = new Vector3(canvasRect.sizeDelta.x / 2.0f,0,0);
	}

	public void SetDrawingArea(Vector2 size) {
		drawingPanelRect.sizeDelta = size;
		// The depth of the collider is kept. The GL render texture takes the size truncated to
		// whole pixels, so 500.7 becomes 500.
		drawingCol.size = new Vector3(size.x,size.y,drawingCol.size.z);
		markerTool.drawingGL.renderTextureWidth = (int)size.x;
		markerTool.drawingGL.renderTextureHeight = (int)size.y;
	}

	public void OpenPanel(bool animated) {
		// The mask is shown and the canvas widened to button plus mask before the slide starts, so
		// the menu is never clipped while it moves.
		maskRect.gameObject.SetActive(true);
		ChangeCanvasSize(new Vector2(optionsButtonRect.sizeDelta.x + maskRect.sizeDelta.x,canvasRect.sizeDelta.y));

		if(animated) {
			Hashtable h = new Hashtable();
			h.Add("position", new Vector3(0,panelRect.localPosition.y,0));
			h.Add("time", 0.5f);
			h.Add("islocal", true);
			iTween.MoveTo(panelRect.gameObject, h);
		}
		else {
			panelRect.localPosition = new Vector3(0,panelRect.localPosition.y,0);
		}
	}

	public void ClosePanel(bool animated) {
		if(animated) {
			Hashtable h = new Hashtable();
			// Slides the panel left by its own width over 0.5s. iTween then sends PanelIn to this
			// GameObject when it finishes, which hides the mask.
			h.Add("position",new Vector3(panelRect.sizeDelta.x * -1,panelRect.localPosition.y,0));
			h.Add("time", 0.5f);
			h.Add("islocal", true);
			h.Add("oncomplete", "PanelIn");
			h.Add("oncompletetarget", this.gameObject);
			iTween.MoveTo(panelRect.gameObject, h);
		}
		else {
			// Without animation the panel jumps into place and PanelIn runs at once, leaving the
			// same end state as the animated path.
			panelRect.localPosition = new Vector3(panelRect.sizeDelta.x * -1,panelRect.localPosition.y,0);
			PanelIn();
		}
	}

	public void PanelIn() {
		maskRect.gameObject.SetActive(false);
		// Shrinks the touch canvas back to the options button width, so the closed menu area no
		// longer catches input.
		ChangeCanvasSize(new Vector2(optionsButtonRect.sizeDelta.x,canvasRect.sizeDelta.y));
	}
		
	/// <summary>
	/// Every ToolDescriptor under this object, filled in Start. SetTool indexes into it.
	/// </summary>
	ToolDescriptor[] toolDescriptorArray;

	void SetEverythingInPlace() {
		optionsButtonRect.sizeDelta = new Vector2(buttonDiameter, buttonDiameter);
		viewButtonRect.sizeDelta = new Vector2(buttonDiameter, buttonDiameter);
		// With diameter 80 and button spacing 10, the options button sits at x=90 to the right of
		// the view button at x=0.
		optionsButtonRect.anchoredPosition = new Vector2(buttonSpacing + buttonDiameter, optionsButtonRect.anchoredPosition.y);
		viewButtonRect.anchoredPosition = new Vector2(0, viewButtonRect.anchoredPosition.y);
		// The left padding is half the button width, ceil(80/2)=40, so the first tool starts under
		// the button's centre.
		panelLayout.padding = new RectOffset(Mathf.CeilToInt(optionsButtonRect.sizeDelta.x/2),panelLayout.padding.right,panelLayout.padding.top,panelLayout.padding.bottom);
		panelLayout.spacing = spacing;
		// rightPivot is the options button's right edge (40+90=130), where the mask starts.
		float rightPivot = optionsButtonRect.sizeDelta.x/2 + optionsButtonRect.anchoredPosition.x;
		maskRect.localPosition = new Vector3(rightPivot,0,0);
		maskRect.sizeDelta = panelRect.sizeDelta;
		// Canvas width is view button + spacing + half options button + mask, so 80+10+40+mask
		// width, and its height is one button.
		ChangeCanvasSize(new Vector2(viewButtonRect.sizeDelta.x + buttonSpacing + optionsButtonRect.sizeDelta.x/2 + maskRect.sizeDelta.x, optionsButtonRect.sizeDelta.y));
		// Keeps the drawing canvas one sorting order below the buttons, so the buttons render on
		// top.
		drawCanvas.sortingOrder = mainCanvas.sortingOrder - 1;
	}

	void OnPageChange(object sender, PageChangeEventArgs args){
		// The order on close matters: a running load coroutine is stopped first, then the points
		// are saved, then cleared without a popup. Clearing first would save an empty drawing.
		if( args.state == PageChangeEventArgs.PageChangeState.CLOSE) {
			if(markerTool.coroutine != null) {
				StopCoroutine(markerTool.coroutine);
				markerTool.coroutine = null;
			}
			Save();
			Clear(false);
			// The drawing panel is taken back under this object so it is not left on the closing
			// page.
			drawingPanelBaseRect.SetParent(transform);
		} 
		else if ( args.state == PageChangeEventArgs.PageChangeState.OPEN) {
			// Only loads when the opened page is the current location. The panel's z is kept while
			// x and y are reset.
			if(AppController.CurrentLocation == args.Page.Location) {
				drawingPanelBaseRect.SetParent(AppController.CurrentPage.PageTransform);
				drawingPanelBaseRect.localPosition = new Vector3(0,0,drawingPanelBaseRect.localPosition.z);
				Load();
			}
		}
	}

	void Start()
	{	
		SubscribeToNavController();

		// Creates an EventSystem with standalone and touch input modules if the scene has none, so
		// the UI buttons receive clicks.
		if(UnityEngine.Object.FindObjectOfType<EventSystem>() == null) {
			var es = new GameObject("EventSystem",typeof(EventSystem));
			es.AddComponent<StandaloneInputModule>();
			es.AddComponent<TouchInputModule>();
		}

		// Starts with the menu closed at once, with no animation, unless the component is already
		// editable.
		if(!_interactable) ClosePanel(false);

		UpdateState();

		//Setando outras texturas
		markerTool.drawingGL.brushMaterial = new Material(transparentShader);
		// The brush material must be set before Initialize, and both textures are set up
		// afterwards.
		markerTool.drawingGL.Initialize();
		markerTool.SetBothTextures();

		markerTool.didTheToolChange = true;

		toolDescriptorArray = GetComponentsInChildren<ToolDescriptor>(true);

		for(int i=0;i<toolDescriptorArray.Length;i++)
		{
			// Hands markerTool to each tool, inactive ones included, so their OnClick can switch
			// it.
			toolDescriptorArray[i].Master(markerTool);
		}
	
		// The drawing panel is placed at z=-10 under the current page. Failing that it goes under
		// GetPage's page, and failing both it stays where it is.
		if(AppController.CurrentPage != null) {
			drawingPanelBaseRect.SetParent(AppController.CurrentPage.PageTransform);
			drawingPanelBaseRect.localPosition = new Vector3(0,0,-10);
		} else {
			var page = GetPage();
			if(page != null) {
				drawingPanelBaseRect.SetParent(page.transform);
				drawingPanelBaseRect.localPosition = new Vector3(0,0,-10);
			}
		}
		drawCanvas.sortingOrder = mainCanvas.sortingOrder - 1;
	}

	void OnDestroy() {
		UnsubscribeToNavController();
		// The drawing panel may have been moved under a page transform, so it is no longer a child
		// and has to be destroyed explicitly.
		Destroy(drawingPanelBaseRect.gameObject);
	}

	public override string name {
		get { return "Marker"; }
	}

	void Awake()
	{
		// Lays out buttons, mask and canvas in Awake, before Start closes the panel using
		// panelRect's size.
		SetEverythingInPlace();
	}
	
	public override void UpdateCollider()
	{
	}

	public override BoxCollider GetMainCollider()
	{
		return col;
	}

	public override Vector2 GetMainSize()
	{
		return Vector2.zero;
	}

	public override void OnRevert()
	{
	}

	public override void OnCluster()
	{
	}
	
	protected override void HideColliders_Child()
	{
		// Uses the BoxCollider found on this GameObject and enables it only while
		// touchableInHierarchy holds.
		gameObject.GetComponent<BoxCollider>().enabled = touchableInHierarchy;
	}
	protected override void HideMeshes()
	{
		// Every Image under this object, inactive ones included, follows visibleInHierarchy.
		Image[] images = GetComponentsInChildren<Image>(true);

		foreach(Image image in images)
		{
			image.enabled = visibleInHierarchy;
		}
	}
}
