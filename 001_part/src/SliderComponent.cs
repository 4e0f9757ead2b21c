/*
 * Wraps a Unity UI Slider as a component whose size, colors, sprites, value range, direction and
 * stepping are exposed through SuperTrigger properties, actions and one event. Size changes go
 * from the width, height and direction setters into canvasRect, sliderRect and the cached _size,
 * and then into the BoxCollider. OnValueChanged snaps the value to a multiple of stepSize when
 * stepping is on, then raises the Value Changed event. The hide flags change only image alpha,
 * while HideMeshes and HideColliders_Child enable or disable parts to follow hierarchy visibility
 * and touchability.
 */
using TouchScript.Gestures;
using TouchScript.Hit;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SliderComponent : BaseComponent
{
#region Inspector
#region inspector serialized fields
	public Image background;
	public Image fill;
	public Image handle;
	public Slider slider;
	public RectTransform sliderRect;
	public RectTransform canvasRect;
	public RectTransform handleSlideArea;
	public BoxCollider col;
	[HideInInspector][SerializeField] int _stepSize = 1;
	/// <summary>
	/// Cached width and height in UI units; GetMainSize returns it and UpdateCollider scales it,
	/// and the width, height and direction setters keep it matched to canvasRect.
	/// </summary>
	[SerializeField][HideInInspector] Vector2 _size = new Vector2(160, 10);
	[HideInInspector][SerializeField] bool _step = false;
	[HideInInspector][SerializeField] bool _hideHandle = false;
	[HideInInspector][SerializeField] bool _hideBackground = false;
	[HideInInspector][SerializeField] bool _hideFill = false;

	#endregion
#endregion
	#region Public Functions / Properties

#region EVENTS DECLARATION
	/// <summary>
	/// Backing delegate for valueChangedEvent, so handlers added through the event are the ones
	/// OnValueChanged passes to RaiseEvent.
	/// </summary>
	System.EventHandler<System.EventArgs> valueChangedInvoker;
	// Called when the value of the slider changes.
	const string valueChangedEventName = "Value Changed";
	const string valueChangedEventDesc = "Event called when value changes.";
	[SuperTriggerEvent(valueChangedEventName, valueChangedEventDesc)]
	public event System.EventHandler<System.EventArgs> valueChangedEvent {
		add{valueChangedInvoker += value;}
		remove{valueChangedInvoker -= value;}
	}
#endregion

	#region PROPERTIES
	// Width of the slider's UI.
	const string widthPropertyName = "Width";
	const string widthPropertyDesc = "Sets the width of the slider.";
	[SuperTriggerProperty(widthPropertyName, widthPropertyDesc)]
	public float width{
		get{
			// Reads the live canvas size rather than _size.
			return canvasRect.sizeDelta.x;
		}
		// Writes three places, then resizes the collider from _size; e.g. width 200 with height 10
		// makes canvas and slider rects 200x10 and the collider colliderScale times (200, 10).
		set{
			_size.x = value;
			canvasRect.sizeDelta = new Vector2(value, canvasRect.sizeDelta.y);
			sliderRect.sizeDelta = canvasRect.sizeDelta;
			UpdateCollider();
		}
	}
	// Height of the slider's UI.
	const string heightPropertyName = "Height";
	const string heightPropertyDesc = "Sets the height of the slider.";
	[SuperTriggerProperty(heightPropertyName, heightPropertyDesc)]
	public float height{
		get{
			return canvasRect.sizeDelta.y;
		}
		// Mirrors the width setter on the y axis.
		set{
			_size.y = value;
			canvasRect.sizeDelta = new Vector2(canvasRect.sizeDelta.x, value);
			sliderRect.sizeDelta = canvasRect.sizeDelta;
			UpdateCollider();
		}
	}
	// The min value of the slider.
	const string minValuePropertyName = "Min Value";
	const string minValuePropertyDesc = "Sets the minimum value for the slider.";
	[SuperTriggerProperty(minValuePropertyName, minValuePropertyDesc)]
	public float minValue{
		get{return slider.minValue;}
		set{slider.minValue = value;}
	}
	// The max value of the slider.
	const string maxValuePropertyName = "Max Value";
	const string maxValuePropertyDesc = "Sets the maximum value for the slider.";
	[SuperTriggerProperty(maxValuePropertyName, maxValuePropertyDesc)]
	public float maxValue{
		get{return slider.maxValue;}
		set{slider.maxValue = value;}
	}
	// Current value of the slider.
	const string valuePropertyName = "Value";
	const string valuePropertyDesc = "Sets the value of the slider.";
	[SuperTriggerProperty(valuePropertyName, valuePropertyDesc)]
	public float value{
		get{return slider.value;}
		set{slider.value = value;}
	}
	// The direction of the slider.
	const string directionPropertyName = "Direction";
	const string directionPropertyDesc = "Sets the direction of the slider.";
	[SuperTriggerProperty(directionPropertyName, directionPropertyDesc)]
	public int direction{
		// Returns Unity's enum as an int: 0 LeftToRight, 1 RightToLeft, 2 BottomToTop, 3
		// TopToBottom, the same numbers the setter's cases use.
		get{return (int)slider.direction;}
		set{
			// Any value other than 1, 2 or 3, negatives included, falls to LeftToRight.
			switch(value)
			{
			case 1:
				// Passing true lets SetDirection flip the rect layout, so moving between
				// horizontal and vertical swaps the slider rect's width and height; that is why
				// sizes are reread below.
				slider.SetDirection(Slider.Direction.RightToLeft, true);
				break;
			case 2:
				slider.SetDirection(Slider.Direction.BottomToTop, true);
				break;
			case 3:
				slider.SetDirection(Slider.Direction.TopToBottom, true);
				break;
			default:
				slider.SetDirection(Slider.Direction.LeftToRight, true);
				break;
			}
			// Copies the flipped slider size back to canvasRect, sliderRect and _size; e.g. 160x10
			// becomes 10x160 when going from LeftToRight to BottomToTop.
			canvasRect.sizeDelta = new Vector2(slider.GetComponent<RectTransform>().sizeDelta.x, slider.GetComponent<RectTransform>().sizeDelta.y);
			sliderRect.sizeDelta = canvasRect.sizeDelta;
			_size = canvasRect.sizeDelta;
			// Sized straight from the rect, not through UpdateCollider, so colliderScale is not
			// applied here.
			col.size = new Vector3(sliderRect.sizeDelta.x, sliderRect.sizeDelta.y, col.size.z);
			// Turning the Slider off and on reruns its enable-time setup so the handle and fill
			// are laid out for the new direction.
			slider.enabled = false;
			slider.enabled = true;
		}
	}
	// Makes the slider step through integer values at an interval.
	const string doStepPropertyName = "Step";
	const string doStepPropertyDesc = "Makes the slider step through integer values at an interval.";
	[SuperTriggerProperty(doStepPropertyName, doStepPropertyDesc)]
	public bool doStep{
		get{return _step;}
		set{_step = value;}
	}
	// The interval at which the slider will step through.
	const string StepSizePropertyName = "Step Size";
	const string StepSizePropertyDesc = "Sets the interval at which the slider will step through.";
	[SuperTriggerProperty(StepSizePropertyName, StepSizePropertyDesc)]
	public int stepSize {
		get { return _stepSize; }
		// Values below 1 are stored as 1, so the division in OnValueChanged never divides by zero;
		// e.g. -3 stores 1.
		set { 
			_stepSize = value;
			if(_stepSize < 1)
			{
				_stepSize = 1;
			}
		}
	}
	// Makes the slider's handle invisible or visible.
	const string hideHandlePropertyName = "Hide Handle";
	const string hideHandlePropertyDesc = "Makes the handle invisible/visible.";	
	[SuperTriggerProperty(hideHandlePropertyName, hideHandlePropertyDesc)]
	public bool hideHandle{
		get{
			return _hideHandle;
		}
		set{
			_hideHandle = value;
			// Only alpha changes and RGB is kept; unhiding sets alpha to 1 even if the tint had a
			// lower alpha before.
			if(_hideHandle)
				handle.color = new Color(handle.color.r, handle.color.g, handle.color.b, 0);
			else
				handle.color = new Color(handle.color.r, handle.color.g, handle.color.b, 1);
		}
	}
	// The sprite of the slider's handle.
	const string handleSpritePropertyName = "Handle Sprite";
	const string handleSpritePropertyDesc = "Sets the sprite of the slider handle.";
	[SuperTriggerProperty(handleSpritePropertyName, handleSpritePropertyDesc)]
	public Sprite handleRect{
		get{return handle.sprite;}
		set{handle.sprite = value;}
	}
	// Width of the slider's handle.
	const string handleWidthPropertyName = "Handle Width";
	const string handleWidthPropertyDesc = "Sets the width of the slider.";
	[SuperTriggerProperty(handleWidthPropertyName, handleWidthPropertyDesc)]
	public float handleWidth{
		get{
			return slider.handleRect.sizeDelta.x;
		}
		set{
			slider.handleRect.sizeDelta = new Vector2(value, slider.handleRect.sizeDelta.y);
			handle.GetComponent<RectTransform>().sizeDelta = slider.handleRect.sizeDelta;
			// Directions 0 and 1 are horizontal, so the slide area is shrunk along x by the handle
			// width through a negative sizeDelta; e.g. handle width 20 gives sizeDelta.x -20.
			// Vertical directions leave the slide area alone here.
			if(direction < 2)
			{
				handleSlideArea.sizeDelta = new Vector2(slider.handleRect.sizeDelta.x * -1, handleSlideArea.sizeDelta.y);
			}
		}
	}
	// Height of the slider's handle.
	const string handleHeightPropertyName = "Handle Height";
	const string handleHeightPropertyDesc = "Sets the Height of the slider.";
	[SuperTriggerProperty(handleHeightPropertyName, handleHeightPropertyDesc)]
	public float handleHeight{
		get{
			return slider.handleRect.sizeDelta.y;
		}
		set{
			slider.handleRect.sizeDelta = new Vector2(slider.handleRect.sizeDelta.x, value);
			handle.GetComponent<RectTransform>().sizeDelta = slider.handleRect.sizeDelta;
			// Directions 2 and 3 are vertical, so the slide area is shrunk along y by the handle
			// height, the mirror of handleWidth.
			if(direction > 1)
			{
				handleSlideArea.sizeDelta = new Vector2(handleSlideArea.sizeDelta.x,  slider.handleRect.sizeDelta.y * -1);
			}
		}
	}
	// Sets the color that will tint the handle.
	const string handleNormalColorPropertyName = "Handle Normal Color";
	const string handleNormalColorPropertyDesc = "Sets the color that will tint the handle.";
	[SuperTriggerProperty(handleNormalColorPropertyName, handleNormalColorPropertyDesc)]
	public Color handleNormalColor{
		get{return slider.colors.normalColor;}
		set{
			// ColorBlock is a struct returned by value, so it is copied, edited and assigned back
			// whole; the two setters below follow the same pattern.
			ColorBlock temp = slider.colors;
			temp.normalColor = value;
			slider.colors = temp;
		}
	}
	// Sets the color that will tint the handle when it is highlighted.
	const string handleHighlightedColorPropertyName = "Handle Highlighted Color";
	const string handleHighlightedColorPropertyDesc = "Sets the color that will tint the handle when the slider is highlighted.";
	[SuperTriggerProperty(handleHighlightedColorPropertyName, handleHighlightedColorPropertyDesc)]
	public Color handleHighlightedColor{
		get{return slider.colors.highlightedColor;}
		set{
			ColorBlock temp = slider.colors;
			temp.highlightedColor = value;
			slider.colors = temp;
		}
	}
	// Sets the color that will tint the handle when it is pressed.
	const string handlePressedColorPropertyName = "Handle Pressed Color";
	const string handlePressedColorPropertyDesc = "Sets the color that will tint the handle when the slider is pressed.";
	[SuperTriggerProperty(handlePressedColorPropertyName, handlePressedColorPropertyDesc)]
	public Color handlePressedColor{
		get{return slider.colors.pressedColor;}
		set{
			ColorBlock temp = slider.colors;
			temp.pressedColor = value;
			slider.colors = temp;
		}
	}
	// Makes the slider's background invisible or visible.
	const string hideBackgroundPropertyName = "Hide Background";
	const string hideBackgroundPropertyDesc = "Makes the background invisible/visible.";
	[SuperTriggerProperty(hideBackgroundPropertyName, hideBackgroundPropertyDesc)]
	public bool hideBackground{
		get{
			return _hideBackground;
		}
		set{
			_hideBackground = value;
			// Same alpha-only toggle as hideHandle, applied to the background image.
			if(_hideBackground)
				background.color = new Color(background.color.r, background.color.g, background.color.b, 0);
			else
				background.color = new Color(background.color.r, background.color.g, background.color.b, 1);
		}
	}
	// The sprite of the slider's background.
	const string backgroundSpritePropertyName = "Background Sprite";
	const string backgroundSpritePropertyDesc = "Sets the sprite for the background of the slider.";	
	[SuperTriggerProperty(backgroundSpritePropertyName, backgroundSpritePropertyDesc)]
	public Sprite backgroundSprite{
		get{return background.sprite;}
		set{background.sprite = value;}
	}
	// Sets the color that will tint the slider's background.
	const string backgroundColorPropertyName = "Background Color";
	const string backgroundColorPropertyDesc = "Sets the color for the background of the slider.";
	[SuperTriggerProperty(backgroundColorPropertyName, backgroundColorPropertyDesc)]
	public Color backgroundColor{
		get{return background.color;}
		set{background.color = value;}
	}
	// Makes the slider's fill area visible or invisible.
	const string hideFillPropertyName = "Hide Fill";
	const string hideFillPropertyDesc = "Makes the fill area invisible/visible.";	
	[SuperTriggerProperty(hideFillPropertyName, hideFillPropertyDesc)]
	public bool hideFill{
		get{
			return _hideFill;
		}
		set{
			_hideFill = value;
			// Same alpha-only toggle, applied to the fill image.
			if(_hideFill)
				fill.color = new Color(fill.color.r, fill.color.g, fill.color.b, 0);
			else
				fill.color = new Color(fill.color.r, fill.color.g, fill.color.b, 1);
		}
	}
	// The sprite for the slider's fill area.
	const string fillSpritePropertyName = "Fill Sprite";
	const string fillSpritePropertyDesc = "Sets the sprite for the area that will be filled as the slider moves.";	
	[SuperTriggerProperty(fillSpritePropertyName, fillSpritePropertyDesc)]
	public Sprite fillSprite{
		get{return fill.sprite;}
		set{fill.sprite = value;}
	}
	// Sets the color that will tint the slider's fill area.
	const string fillColorPropertyName = "Fill Color";
	const string fillColorPropertyDesc = "Sets the color for the area that will be filled as the slider moves.";
	[SuperTriggerProperty(fillColorPropertyName, fillColorPropertyDesc)]
	public Color fillColor{
		get{return fill.color;}
		set{fill.color = value;}
	}
	#endregion

	#region ACTIONS
	// Goes to the value provided.
	const string toValueActionName = "Go To Value";
	const string toValueActionDesc = "Sets the slider to the value of the paramater.";
	const string toValueActionParam0 = "New Value";
	[SuperTriggerAction(toValueActionName, toValueActionDesc, toValueActionParam0)]
	public void ToValue(float value)
	{
		// The Unity Slider clamps the assigned value to its min and max.
		slider.value = value;
	}
	// Goes to the max value of the slider.
	const string toMaxValueActionName = "Go To Max Value";
	const string toMaxValueActionDesc = "Sets the slider to the max value.";
	[SuperTriggerAction(toMaxValueActionName, toMaxValueActionDesc)]
	public void ToMaxValue()
	{
		ToValue(slider.maxValue);
	}
	// Goes to the min value of the slider.
	const string toMinValueActionName = "Go To Min Value";
	const string toMinValueActionDesc = "Sets the slider to the min value.";
	[SuperTriggerAction(toMinValueActionName, toMinValueActionDesc)]
	public void ToMinValue()
	{
		ToValue(slider.minValue);
	}

	#endregion
#endregion
	#region INTERNAL
	public void OnValueChanged(){
		if(doStep){
			// Rounds to the nearest multiple of stepSize; e.g. step 5: 7.4 gives 1.48, rounded to
			// 1, giving 5, and 8 gives 1.6, rounded to 2, giving 10. Mathf.Round sends .5 to the
			// even number, so 7.5 gives 1.5, rounded to 2, giving 10. A result past the range,
			// such as 10 with max 9, is clamped to 9 by the Slider.
			float newValue = Mathf.Round(value / (stepSize)) * (stepSize);
			slider.value = newValue;
		}

		// Raised on every call, including when stepping is off or snapping left the value
		// unchanged.
		RaiseEvent(valueChangedInvoker);	
	}

	#region OVERRIDES
	// Use this for initialization
	void Start () {
		base.Start();
		// Only when the scene has no EventSystem, one is created with standalone and touch input
		// modules so the uGUI slider gets pointer input.
		if(FindObjectOfType<EventSystem>() == null)
		{
			var go = new GameObject("EventSystem", typeof(EventSystem));
			go.AddComponent<StandaloneInputModule>();
			go.AddComponent<TouchInputModule>();
		}
	}

	public override string name
	{
		// Returns the fixed text "Slider" whatever the GameObject is named.
		get{ return "Slider";}
	}
	public override void UpdateCollider ()
	{
		// Vector2.Scale multiplies per component and the Vector2 result sets the collider depth to
		// 0, unlike the direction setter, which keeps col.size.z; e.g. colliderScale (1, 2) with
		// _size (160, 10) gives (160, 20, 0).
		col.size = Vector2.Scale(colliderScale, _size);
	}
	public override BoxCollider GetMainCollider ()
	{
		return col;
	}
	public override Vector2 GetMainSize ()
	{
		// Returns the cached _size rather than reading the live rect.
		return _size;
	}	
	public override void OnRevert()
	{
	}
	public override void OnCluster()
	{
	}
	protected override void HideColliders_Child ()
	{
		// Both the physics collider and the canvas GraphicRaycaster follow touchability, so
		// neither input path reaches the slider when it is not touchable.
		col.enabled = touchableInHierarchy;
		canvasRect.GetComponent<GraphicRaycaster>().enabled = touchableInHierarchy;
	}

	protected override void HideMeshes ()
	{
		// Disables the Slider and all three images when hidden in the hierarchy, leaving their
		// colors as they are.
		slider.enabled = visibleInHierarchy;
		fill.enabled = visibleInHierarchy;
		handle.enabled = visibleInHierarchy;
		background.enabled = visibleInHierarchy;
		// In the editor outside play mode, background alpha is forced to 1 so it stays visible
		// while editing even if hideBackground cleared it.
		if(Application.isEditor && !Application.isPlaying)
		{
			background.color = new Color(background.color.r, background.color.g, background.color.b, 1);
		}
	}

	public override void Reset()
	{
		base.Reset();
		// After the base reset only the background regains full alpha; handle and fill alpha are
		// left as they were.
		background.color = new Color(background.color.r, background.color.g, background.color.b, 1);
	}
	#endregion
	#endregion
}
