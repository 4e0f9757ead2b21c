using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;

public class UISlideShowComponent : BaseComponent
{
	private const string autoSlidePropertyName = "Auto Slide";
	private const string autoSlidePropertyDesc = "Description for the <b>Auto Slide</b> property.";
	private const string thumbnailPositionPropertyName = "Thumbnail Position";
	private const string thumbnailPositionPropertyDesc = "Description for the <b>Thumbnail Position</b> property.";
	private const string timeToSlidePropertyName = "Time To Slide";
	private const string timeToSlidePropertyDesc = "Description for the <b>Time To Slide</b> property.";
	private const string ShowSideButtonsPropertyName = "Show Side Buttons";
	private const string ShowSideButtonsPropertyDesc = "Description for the <b>Show Side Buttons</b> property.";
	private const string imagesPropertyName = "Images";
	private const string imagesPropertyDesc = "Description for the <b>Images</b> property.";
	private const string markersPropertyName = "Markers";
	private const string markersPropertyDesc = "Description for the <b>Markers</b> property.";
	private const string widthPropertyName = "Width";
	private const string widthPropertyDesc = "Description for the <b>Width</b> property.";
	private const string heightPropertyName = "Height";
	private const string heightPropertyDesc = "Description for the <b>Height</b> property.";
	
	public Image mainImage;
	public ScrollRect scroll;
	public HorizontalLayoutGroup scrollContent;
	public Button buttonPrefab;
	public Image markerPrefab;
	public Button prevButton;
	public Button nextButton;
	public Sprite selectedMarker;
	public Sprite regularMarker;

	/// <summary>
	/// Thumbnail buttons, one per slide. Index i here and index i in _markers belong to the same
	/// slide, and AddNewButton and RemoveButton keep the two lists the same length.
	/// </summary>
	public List<Button> _images;
	public List<Image> _markers;

	//This variable is for the editor only, do not use it in program
	public int numberSlides;

	/// <summary>
	/// Index of the shown slide. It is used for both images and markers, so it must be a valid
	/// index into each.
	/// </summary>
	private int selected;
	/// <summary>
	/// Seconds since the last automatic advance. Update adds to it every frame, whether or not
	/// autoSlide is on.
	/// </summary>
	private float timer;
	private int count;

	[HideInInspector][SerializeField]
	private bool _autoSlide = false;
	[SuperTriggerProperty(autoSlidePropertyName, autoSlidePropertyDesc)]
	public bool autoSlide
	{
		get {	return _autoSlide; 	}
		set {	_autoSlide = value; }
	}

	[HideInInspector][SerializeField]
	private float _timeToSlide = 1;
	[SuperTriggerProperty(timeToSlidePropertyName, timeToSlidePropertyDesc)]
	public float timeToSlide
	{
		get {	return _timeToSlide; 	}
		// Zero or negative values are ignored and the old interval stays, so setting 0 leaves the
		// default of 1.
		set {	if(value > 0){	_timeToSlide = value; } }
	}

	[HideInInspector][SerializeField]
	private bool _thumbnailPosition = true;
	[SuperTriggerProperty(thumbnailPositionPropertyName, thumbnailPositionPropertyDesc)]
	public bool thumbnailPosition
	{
		get {	return _thumbnailPosition; 	}
		set {	_thumbnailPosition = value; }
	}

	[SuperTriggerProperty(ShowSideButtonsPropertyName, ShowSideButtonsPropertyDesc)]
	public bool ShowSideButtons
	{
		// Reports true only when both side buttons are active.
		get {	return prevButton.IsActive() && nextButton.IsActive(); 	}
		set 
		{
			prevButton.gameObject.SetActive(value);
			nextButton.gameObject.SetActive(value);
		}
	}

	[SuperTriggerProperty(imagesPropertyName, imagesPropertyDesc)]
	public List<Button> images
	{
		get 
		{
			if(_images == null)
			{
				_images = new List<Button>();
			}
			return _images; 	
		}
	}

	[SuperTriggerProperty(markersPropertyName, markersPropertyDesc)]
	public List<Image> markers
	{
		get 
		{
			if(_markers == null)
			{
				_markers = new List<Image>();
			}
			return _markers; 	
		}
	}

	[SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
	public float width
	{   
		get { return GetComponent<RectTransform>().sizeDelta.x;  }
		// Writes the new width to both the RectTransform and the BoxCollider, so the collider
		// keeps matching the visible rect.
		set { 
			// sizeDelta is a struct copy, so it is changed and then assigned back.
			var rt = GetComponent<RectTransform>().sizeDelta;
			rt.x = value;
			GetComponent<RectTransform>().sizeDelta = rt;

			var coll = GetComponent<BoxCollider>().size;
			coll.x = value;
			GetComponent<BoxCollider>().size = coll; }
	}
		

	[SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
	public float height
	{
		get { 	return GetComponent<RectTransform>().sizeDelta.y; 	}
		set { 	
			var rt = GetComponent<RectTransform>().sizeDelta;
			rt.y = value;
			GetComponent<RectTransform>().sizeDelta = rt;

			var coll = GetComponent<BoxCollider>().size;
			coll.y = value;
			GetComponent<BoxCollider>().size = coll; }
	}
	
	void Start()
	{
		base.Start();

		// Without an EventSystem in the scene, Unity UI does not deliver button clicks, so one is
		// created when none exists.
		if (FindObjectOfType<EventSystem>() == null)
		{
			GameObject obj = new GameObject("EventSystem", typeof(EventSystem));
			obj.AddComponent<StandaloneInputModule>();
			obj.AddComponent<TouchInputModule>();
		}

		// Shows the slide at index 0 on start and marks its marker as selected.
		ChangeMainImage();

		for(int p =0; p < images.Count; p++)
		{
			// Copies p into a fresh local each time, so each lambda keeps its own index; clicking
			// the third button calls SelectButton(2).
			int temp = int.Parse(p.ToString());
			images[p].onClick.AddListener(() => { 
		    	SelectButton(temp);
		    });
		}
	}

	void Update()
	{
		timer += Time.deltaTime;
		if(autoSlide && timer >= timeToSlide)
		{
			// Resetting to 0 drops any overshoot, so the next slide waits a full timeToSlide
			// again.
			timer = 0;
			// Wraps past the end: with 3 slides, index 2 goes back to 0.
			if(selected < images.Count -1)
			{
				SelectButton(selected + 1);
			}
			else
			{
				SelectButton(0);
			}
		}
	}

	public void Apply()
	{
		// Grows or shrinks the slides to numberSlides. For example, 5 wanted with 3 present adds
		// 2; 2 wanted with 4 present removes indices 3 then 2.
		if(numberSlides > images.Count)
		{
			for(int i = numberSlides - images.Count; i > 0; i--)
			{
				AddNewButton();
			}
		}else if(numberSlides < images.Count)
		{
			// Removes from the end backwards, so indices still to be removed don't shift.
			for(int i = images.Count -1; i >= numberSlides; i--)
			{
				RemoveButton(i);
			}
		}
	}

	public void AddNewButton()
	{
		var but = Instantiate(buttonPrefab);
		// Parenting under the layout group's transform lets the HorizontalLayoutGroup place the
		// new thumbnail.
		but.GetComponent<RectTransform>().SetParent(scrollContent.GetComponent<RectTransform>());

		but.gameObject.SetActive(true);

		images.Add(but);

		// Sets the local z to 0 after reparenting, so the new object lies in the canvas plane.
		var pos = but.GetComponent<RectTransform>().localPosition;
		pos.z = 0;
		but.GetComponent<RectTransform>().localPosition = pos;

		var m = Instantiate(markerPrefab);
		m.GetComponent<RectTransform>().SetParent(mainImage.GetComponent<RectTransform>());
		m.gameObject.SetActive(true);
		markers.Add(m);

		var pos2 = m.GetComponent<RectTransform>().localPosition;
		pos2.z = 0;
		m.GetComponent<RectTransform>().localPosition = pos2;
	}

	public void RemoveButton(int pos)
	{
		images[pos].onClick.RemoveAllListeners();
		// DestroyImmediate also works outside play mode, where Apply can run from the editor.
		DestroyImmediate(images[pos].gameObject);
		images.RemoveAt(pos);

		DestroyImmediate(markers[pos].gameObject);
		markers.RemoveAt(pos);
	}

	public void SelectButton(int index)
	{
		// Resets the old marker before selected changes; ChangeMainImage then highlights the new
		// one.
		markers[selected].sprite = regularMarker;
		selected = index;
		ChangeMainImage();
	}

	public void SelectPrev()
	{
		// Unlike auto slide, previous and next stop at the ends instead of wrapping.
		if(selected > 0)
		{
			SelectButton(selected - 1);
		}
	}

	public void SelectNext()
	{
		if(selected < images.Count-1)
		{
			SelectButton(selected + 1);
		}
	}

	private void ChangeMainImage()
	{
		// The large image takes its sprite from the Image on the selected thumbnail button.
		mainImage.sprite = images[selected].GetComponent<Image>().sprite;
		markers[selected].sprite = selectedMarker;
	}

	/// <summary>
	/// Flips the flag, then moves both rects by changing only their y anchors. When true,
	/// thumbnails fill the bottom quarter (0 to 0.25) and the main image fills 0.25 to 1. When
	/// false, thumbnails fill the top quarter (0.75 to 1) and the main image fills 0 to 0.75.
	/// </summary>
	public void ChangeThumbnailPosition()
	{
		thumbnailPosition = !thumbnailPosition;
		// Anchors are struct copies, written back to both RectTransforms at the end.
		var anchorMinScroll = scroll.GetComponent<RectTransform>().anchorMin;
		var anchorMaxScroll = scroll.GetComponent<RectTransform>().anchorMax;
		var anchorMinMainImage = mainImage.GetComponent<RectTransform>().anchorMin;
		var anchorMaxMainImage = mainImage.GetComponent<RectTransform>().anchorMax;
		if(thumbnailPosition)
		{
			anchorMinScroll.y = 0;
			anchorMaxScroll.y = 0.25f;
			anchorMinMainImage.y = anchorMaxScroll.y;
			anchorMaxMainImage.y = 1;
		}else
		{
			anchorMinScroll.y = 0.75f;
			anchorMaxScroll.y = 1;
			anchorMinMainImage.y = 0;
			anchorMaxMainImage.y = anchorMinScroll.y;
		}
			
		mainImage.GetComponent<RectTransform>().anchorMin = anchorMinMainImage;
		mainImage.GetComponent<RectTransform>().anchorMax = anchorMaxMainImage;

		scroll.GetComponent<RectTransform>().anchorMin = anchorMinScroll;
		scroll.GetComponent<RectTransform>().anchorMax = anchorMaxScroll;
	}

	public override string name
	{
		get {	return "UISlideShowComponent";	}
	}

	public override void UpdateCollider(){
	}

	public override BoxCollider GetMainCollider(){
		return transform.GetComponent<BoxCollider>();
	}

	public override Vector2 GetMainSize(){
		return Vector2.zero;
	}

	public override void OnRevert(){
	}

	public override void OnCluster(){
	}

	protected override void HideColliders_Child(){
		// The collider is enabled only while touchableInHierarchy is true.
		gameObject.GetComponent<BoxCollider>().enabled = touchableInHierarchy;
	}

	protected override void HideMeshes(){
		// Passing true includes inactive children, so they are also set to match
		// visibleInHierarchy.
		var renderers = gameObject.GetComponentsInChildren<Renderer>(true);
		
		foreach(var renderer in renderers){
			renderer.enabled = visibleInHierarchy;
		}
	}
}
