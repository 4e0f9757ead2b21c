/*
 * Drives a touch slideshow: one large image is shown at a time, above a scrolling strip of
 * thumbnails, with one row of page markers and an optional description texture. Four parallel
 * lists (images, thumbnails, descriptions, markers) share one index, so item i in each list
 * belongs to the same slide. Every navigation path (arrows, swipes, thumbnail taps, the play
 * timer, trigger actions) sets nextIndex, often by moving the thumbnail scroll container first. It
 * then calls UpdateImage, UpdateDescription and UpdateMarker to bring the display in line with it.
 * Layout setters store their value and then rerun the matching layout routine
 * (UpdateThumbnailsArray, UpdateMarkersArray, UpdateMask) so the scene follows at once.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;
using TouchScript.Events;

/// <summary>
/// Every public property writes a serialized backing field and also pushes the value into the child
/// objects, so scene objects and stored values change together.
/// </summary>
public class SlideshowComponent : BaseComponent
{

    //##############//
    // Entry Points //
    //##############//

    /// <summary>
    /// Event ID invoked when the slideshow moves to the next page.
    /// </summary>
    public static readonly string evChangedToNext = "Changed to Next";

    /// <summary>
    /// Event ID invoked when the slideshow moves to the previous page.
    /// </summary>
    public static readonly string evChangedToPrevious = "Changed to Previous";

    /// <summary>
    /// Event ID invoked when the slideshow moves to the any page.
    /// </summary>
    public static readonly string evChangedToN= "Changed to N";

    /// <summary>
    /// Event ID invoked when the slideshow is reseted.
    /// </summary>
    public static readonly string evSlideshowReseted = "Slideshow Reseted";

    /// <summary>
    /// The name and description constants feed the SuperTriggerEvent attribute below; they are
    /// separate from the static event IDs used with RaiseEvent.
    /// </summary>
    private const string changedToNextEventName = "Changed to Next";
    private const string changedToNextEventDesc = "The selection changed to the next item.";
    /// <summary>
    /// Private delegate behind the public event; the custom add/remove accessors let RaiseEvent be
    /// handed the field itself, which the outside event cannot be.
    /// </summary>
    private EventHandler<EventArgs> changedToNextInvoker;
    [SuperTriggerEvent(changedToNextEventName, changedToNextEventDesc)]
    public event EventHandler<EventArgs> changedToNextEvent
    {
        add { changedToNextInvoker += value; }
        remove { changedToNextInvoker -= value; }
    }

    private const string changedToPreviousEventName = "Changed to Previous";
    private const string changedToPreviousEventDesc = "The selection changed to the previous item.";
    private EventHandler<EventArgs> changedToPreviousInvoker;
    [SuperTriggerEvent(changedToPreviousEventName, changedToPreviousEventDesc)]
    public event EventHandler<EventArgs> changedToPreviousEvent
    {
        add { changedToPreviousInvoker += value; }
        remove { changedToPreviousInvoker -= value; }
    }

    private const string changedToAnyEventName = "Changed to Any";
    private const string changedToAnyEventDesc = "The selection changed to a different item.";
    /// <summary>
    /// Invoked from UpdateImage, so any successful change of slide reaches these handlers, whatever
    /// caused it.
    /// </summary>
    private EventHandler<EventArgs> changedToAnyInvoker;
    [SuperTriggerEvent(changedToAnyEventName, changedToAnyEventDesc)]
    public event EventHandler<EventArgs> changedToAnyEvent
    {
        add { changedToAnyInvoker += value; }
        remove { changedToAnyInvoker -= value; }
    }

    private const string slideshowResetedEventName = "Slideshow Reseted";
    private const string slideshowResetedEventDesc = "The selection reseted to the first item.";
    /// <summary>
    /// Invoked only from ResetSlideshow, after the strip and the shown image are back at index 0.
    /// </summary>
    private EventHandler<EventArgs> slideshowResetedInvoker;
    [SuperTriggerEvent(slideshowResetedEventName, slideshowResetedEventDesc)]
    public event EventHandler<EventArgs> slideshowResetedEvent
    {
        add { slideshowResetedInvoker += value; }
        remove { slideshowResetedInvoker -= value; }
    }



    //############//
    // Properties //
    //############//

    private const string listImagesPropertyName = "List Images";
    private const string listImagesPropertyDesc = "Description for the <b>List Images</b> property.";
    [SuperTriggerProperty(listImagesPropertyName, listImagesPropertyDesc)]
    public List<ImageComponent> listImages
    {
        // Lazily creates the list, then rebuilds it from the children of the image scroll
        // container when it holds a null entry or is empty while the container has children. The
        // rebuilt order is the child order, which must match the thumbnail and marker lists.
        get
        {
            if (_listImages == null)
                _listImages = new List<ImageComponent>();
            if (_listImages.Contains(null) || (_listImages.Count == 0 && imageScrollContainer.transform.GetChildCount() > 0))
            {
                _listImages.Clear();
                // If a child has no ImageComponent, GetComponent adds null here, which makes the
                // next get rebuild again.
                for (int i = 0; i < imageScrollContainer.transform.GetChildCount(); i++)
                    _listImages.Add(imageScrollContainer.transform.GetChild(i).GetComponent<ImageComponent>());
            }
            return _listImages;
        }
        set
        {
            _listImages = value;
        }
    }

    private const string listThumbnailsPropertyName = "List Thumbnails";
    private const string listThumbnailsPropertyDesc = "Description for the <b>List Thumbnails</b> property.";
    [SuperTriggerProperty(listThumbnailsPropertyName, listThumbnailsPropertyDesc)]
    public List<Image3D> listThumbnails
    {
        get
        {
            // Same rebuild rule as listImages, but reading the thumbnail scroll container's
            // children as Image3D.
            if (_listThumbnails == null)
                _listThumbnails = new List<Image3D>();
            if (_listThumbnails.Contains(null) || (_listThumbnails.Count == 0 && thumbnailScrollContainer.transform.GetChildCount() > 0))
            {
                _listThumbnails.Clear();
                for (int i = 0; i < thumbnailScrollContainer.transform.GetChildCount(); i++)
                    _listThumbnails.Add(thumbnailScrollContainer.transform.GetChild(i).GetComponent<Image3D>());
            }
            return _listThumbnails;
        }
        set
        {
            _listThumbnails = value;
        }
    }

    private const string listDescriptionsPropertyName = "List Descriptions";
    private const string listDescriptionsPropertyDesc = "Description for the <b>List Descriptions</b> property.";
    [SuperTriggerProperty(listDescriptionsPropertyName, listDescriptionsPropertyDesc)]
    public List<Texture> listDescriptions
    {
        get
        {
            if (_listDescriptions == null)
                _listDescriptions = new List<Texture>();
            
            return _listDescriptions;
        }
    }

    private const string listMarkersPropertyName = "List Markers";
    private const string listMarkersPropertyDesc = "Description for the <b>List Markers</b> property.";
    [SuperTriggerProperty(listMarkersPropertyName, listMarkersPropertyDesc)]
    public List<Image3D> listMarkers
    {
        get
        {
            if (_listMarkers == null)
                _listMarkers = new List<Image3D>();
            // Same rebuild rule as listImages, reading the marker container's children.
            if (_listMarkers.Contains(null) || (_listMarkers.Count == 0 && containerMarker.transform.GetChildCount() > 0))
            {
                _listMarkers.Clear();
                for (int i = 0; i < containerMarker.transform.GetChildCount(); i++)
                    _listMarkers.Add(containerMarker.transform.GetChild(i).GetComponent<Image3D>());
            }
            return _listMarkers;
        }
        set
        {
            _listMarkers = value;
        }
    }

	private const string transitionEffectPropertyName = "Transition Effect";
	private const string transitionEffectPropertyDesc = "Description for the <b>Transition Effect</b> property.";
    /// <summary>
    /// Read by UpdateImage on each change; FADE has no case there, so it changes slides like NONE.
    /// </summary>
    public enum TransitionEffect { NONE, ZOOM, FADE, HORIZONTAL, VERTICAL }
    [HideInInspector]
    [SerializeField]
    private TransitionEffect _transitionEffect;
    [SuperTriggerProperty(transitionEffectPropertyName, transitionEffectPropertyDesc)]
    public TransitionEffect transitionEffect
    {
        get { return _transitionEffect; }
        // Only stored; the next call to UpdateImage uses it.
        set 
        { 
            _transitionEffect = value; 
        }
    }



    private const string swipeOrientationPropertyName = "Swipe Orientation";
    private const string swipeOrientationPropertyDesc = "Description for the <b>Swipe Orientation</b> property.";
    public enum SwipeOrientation { NONE, HORIZONTAL, VERTICAL }
    [HideInInspector]
    [SerializeField]
    private SwipeOrientation _swipeOrientation;
    [SuperTriggerProperty(swipeOrientationPropertyName, swipeOrientationPropertyDesc)]
    public SwipeOrientation swipeOrientation
    {
        get { return _swipeOrientation; }
        // Sets the flick direction on the gesture. NONE maps to Any here, but Start subscribes
        // OnSwipe only when the value is not NONE, and HideColliders_Child turns the swipe
        // collider off for NONE. A change made after Start therefore does not add or remove the
        // subscription.
        set
        {
            _swipeOrientation = value;
            switch (value)
            {
            case SwipeOrientation.HORIZONTAL:
                ((SimpleFlickGesture)swipeReceiver).Direction = SimpleFlickGesture.GestureDirection.Horizontal;
                break;
            case SwipeOrientation.VERTICAL:
                ((SimpleFlickGesture)swipeReceiver).Direction = SimpleFlickGesture.GestureDirection.Vertical;
                break;
            default:
                ((SimpleFlickGesture)swipeReceiver).Direction = SimpleFlickGesture.GestureDirection.Any;
                break;
            }
        }
    }

    private const string changeTimePropertyName = "Change Time";
    private const string changeTimePropertyDesc = "Description for the <b>Change Time</b> property.";
    [SerializeField]
    [HideInInspector]
    private float _changeTime = 1;
    [SuperTriggerProperty(changeTimePropertyName, changeTimePropertyDesc)]
    public float changeTime
    {
        get { return _changeTime; }
        // Clamped to at least one second; setting 0.5 stores 1. Update compares the time it builds
        // up from Time.deltaTime against this value.
        set { _changeTime = Mathf.Max(value, 1); }
    }

    private const string loopPropertyName = "Loop";
    private const string loopPropertyDesc = "Description for the <b>Loop</b> property.";
    [SerializeField]
    [HideInInspector]
    private bool _loop = true;
    [SuperTriggerProperty(loopPropertyName, loopPropertyDesc)]
    public bool loop { 
        get { return _loop; } 
        set { _loop = value; }
    }

    private const string imageBackgroundSizePropertyName = "Image Background Size";
    private const string imageBackgroundSizePropertyDesc = "Description for the <b>Image Background Size</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _imageBackgroundSize = new Vector2(400, 400);
    [SuperTriggerProperty(imageBackgroundSizePropertyName, imageBackgroundSizePropertyDesc)]
    public Vector2 imageBackgroundSize {
        get { return _imageBackgroundSize; }
        // Resizes the background Image3D and the image mask clip rect together.
        // UpdateThumbnailsArray reads this size for anchoring but reruns only when a thumbnail
        // setter calls it.
        set { _imageBackgroundSize = imageBackground.currentSize = value;  UpdateMask(); }
    }

    

    private const string imageBackgroundPositionPropertyName = "Image Background Position";
    private const string imageBackgroundPositionPropertyDesc = "Description for the <b>Image Background Position</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _imageBackgroundPosition = Vector2.zero;
    [SuperTriggerProperty(imageBackgroundPositionPropertyName, imageBackgroundPositionPropertyDesc)]
    public Vector2 imageBackgroundPosition
    {
        get { return _imageBackgroundPosition; }
        // Moves the whole image container; the chained assignment converts through Vector3, so the
        // container's z becomes 0.
        set { _imageBackgroundPosition = containerImage.transform.localPosition = value; }
    }

    private const string thumbnailBackgroundSizePropertyName = "Thumbnail Background Size";
    private const string thumbnailBackgroundSizePropertyDesc = "Description for the <b>Thumbnail Background Size</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _thumbnailBackgroundSize = new Vector2(400, 100);
    [SuperTriggerProperty(thumbnailBackgroundSizePropertyName, thumbnailBackgroundSizePropertyDesc)]
    public Vector2 thumbnailBackgroundSize
    {
        get { return _thumbnailBackgroundSize; }
        // thumbSize and thumbCount derive from this size, so the mask and the thumbnail layout are
        // both recomputed.
        set { _thumbnailBackgroundSize = thumbnailBackground.currentSize = value; UpdateMask(); UpdateThumbnailsArray(); }
    }

    private const string thumbnailPositionPropertyName = "Thumbnail Position";
    private const string thumbnailPositionPropertyDesc = "Description for the <b>Thumbnail Position</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _thumbnailPosition = Vector2.zero;
    [SuperTriggerProperty(thumbnailPositionPropertyName, thumbnailPositionPropertyDesc)]
    public Vector2 thumbnailPosition
    {
        get { return _thumbnailPosition; }
        set
        {
            // After placing the strip, it is pushed 10 units along negative local z to give it its
            // own depth layer. With an anchor other than FREE, UpdateThumbnailsArray later
            // overwrites this position.
            _thumbnailPosition = containerThumbnail.transform.localPosition = value;
            containerThumbnail.transform.Translate(0, 0, -10);
        }
    }

    
    private const string thumbnailOrientationPropertyName = "Thumbnail Orientation";
    private const string thumbnailOrientationPropertyDesc = "Description for the <b>Thumbnail Orientation</b> property.";
    public enum Orientation { HORIZONTAL, VERTICAL }
    [SerializeField]
    [HideInInspector]
    private Orientation _thumbnailOrientation;
    [SuperTriggerProperty(thumbnailOrientationPropertyName, thumbnailOrientationPropertyDesc)]
    public Orientation thumbnailOrientation
    {
        get { return _thumbnailOrientation; }
        set 
        { 
            _thumbnailOrientation = value;
            // Relayout comes before the mask update; both read the current orientation and sizes.
            UpdateThumbnailsArray();
            UpdateMask();
        }
    }

    /// <summary>
    /// Number of thumbnail slots that fit along the longer side of the strip. With a 400x100
    /// background and spacing 10, thumbSize is 80 and the count is ceil(400 / 90) = 5.
    /// HideColliders_Child uses it to decide which thumbnails are touchable.
    /// </summary>
    private int thumbCount
    {
        get
        {
            return Mathf.CeilToInt(Mathf.Max(thumbnailBackground.currentSize.x, thumbnailBackground.currentSize.y) / (thumbSize + thumbnailSpace));
        }
    }

    private const string markerAnchorPropertyName = "Marker Anchor";
    private const string markerAnchorPropertyDesc = "Description for the <b>Marker Anchor</b> property.";
    /// <summary>
    /// UpdateMarkersArray computes a position only for TOP and BOTTOM; FREE, LEFT and RIGHT all use
    /// markerPosition as given.
    /// </summary>
    public enum MarkerAnchor { FREE, TOP, BOTTOM, LEFT, RIGHT }
    [SerializeField]
    [HideInInspector]
    private MarkerAnchor _markerAnchor;
    [SuperTriggerProperty(markerAnchorPropertyName, markerAnchorPropertyDesc)]
    public MarkerAnchor markerAnchor
    {
        get { return _markerAnchor; }
        set 
        { 
            _markerAnchor = value; 
            UpdateMarkersArray();
        }
    }

    private const string thumbnailAnchorPropertyName = "Thumbnail Anchor";
    private const string thumbnailAnchorPropertyDesc = "Description for the <b>Thumbnail Anchor</b> property.";

    /// <summary>
    /// FREE leaves the strip where thumbnailPosition put it; the other values make
    /// UpdateThumbnailsArray place the strip against one edge of the image background.
    /// </summary>
    public enum ThumbPos { UNDER, OVER, LEFT, RIGHT, FREE };

    [HideInInspector]
    [SerializeField]
    private ThumbPos _thumbnailAnchor = ThumbPos.FREE;
    [SuperTriggerProperty(thumbnailAnchorPropertyName, thumbnailAnchorPropertyDesc)]
    public ThumbPos thumbnailAnchor
    {
        get { return _thumbnailAnchor; }
        set
        {
            _thumbnailAnchor = value;
            UpdateThumbnailsArray();
        }
    }

    private const string thumbnailSquarePropertyName = "Thumbnail Square";
    private const string thumbnailSquarePropertyDesc = "Description for the <b>Thumbnail Square</b> property.";
    [SerializeField]
    [HideInInspector]
    private bool _thumbnailSquare = true;
    [SuperTriggerProperty(thumbnailSquarePropertyName, thumbnailSquarePropertyDesc)]
    public bool thumbnailSquare
    {
        get { return _thumbnailSquare; }
        // Chooses between cropping each thumbnail to a square (true) and shrinking it to keep its
        // aspect (false) in UpdateThumbnailAspect.
        set { _thumbnailSquare = value; UpdateThumbnailsArray(); }
    }

    private const string thumbnailHiddenPropertyName = "Thumbnail Hidden";
    private const string thumbnailHiddenPropertyDesc = "Description for the <b>Thumbnail Hidden</b> property.";
    [HideInInspector]
    [SerializeField]
    private bool _thumbnailHidden = false;
    [SuperTriggerProperty(thumbnailHiddenPropertyName, thumbnailHiddenPropertyDesc)]
    public bool thumbnailHidden
    {
        get { return _thumbnailHidden; }
        set 
        { 
            _thumbnailHidden = value; 
            // Only mesh visibility changes here; thumbnail colliders follow this flag the next
            // time HideColliders_Child runs.
            HideMeshes();
        }
    }

    private const string markerOnTexturePropertyName = "Marker On Texture";
    private const string markerOnTexturePropertyDesc = "Description for the <b>Marker On Texture</b> property.";

    private const string markerOffTexturePropertyName = "Marker Off Texture";
    private const string markerOffTexturePropertyDesc = "Description for the <b>Marker Off Texture</b> property.";
    [HideInInspector]
    [SerializeField]
    private Texture[] _markersTexture = new Texture[2];
    [SuperTriggerProperty(markerOnTexturePropertyName, markerOnTexturePropertyDesc)]
    public Texture markerOnTexture
    {
        get { return _markersTexture[0]; }
        set { _markersTexture[0] = value; UpdateMarker(); }
    }
    [SuperTriggerProperty(markerOffTexturePropertyName, markerOffTexturePropertyDesc)]
    public Texture markerOffTexture
    {
        get { return _markersTexture[1]; }
        set { _markersTexture[1] = value; UpdateMarker(); }
    }


    private const string markerSizePropertyName = "Marker Size";
    private const string markerSizePropertyDesc = "Description for the <b>Marker Size</b> property.";

    private const string markerPositionPropertyName = "Marker Position";
    private const string markerPositionPropertyDesc = "Description for the <b>Marker Position</b> property.";

    [SerializeField]
    [HideInInspector]
    private Vector2 _markerSize = new Vector2(16, 16);
    [SuperTriggerProperty(markerSizePropertyName, markerSizePropertyDesc)]
    public Vector2 markerSize
    {
        get { return _markerSize; }
        // Markers are laid out edge to edge, so this size is both their drawn size and the step
        // between them.
        set { _markerSize = value; UpdateMarkersArray(); }
    }

    [HideInInspector]
    [SerializeField]
    private Vector2 _markerPosition = Vector2.zero;
    [SuperTriggerProperty(markerPositionPropertyName, markerPositionPropertyDesc)]
    public Vector2 markerPosition
    {
        get { return _markerPosition; }
        set { _markerPosition = value; UpdateMarkersArray(); }
    }

    private const string markerOrientationPropertyName = "Marker Orientation";
    private const string markerOrientationPropertyDesc = "Description for the <b>Marker Orientation</b> property.";
    [SerializeField]
    [HideInInspector]
    private Orientation _markerOrientation;
    [SuperTriggerProperty(markerOrientationPropertyName, markerOrientationPropertyDesc)]
    public Orientation markerOrientation
    {
        get { return _markerOrientation; }
        set { _markerOrientation = value; UpdateMarkersArray(); }
    }

    private const string markerHiddenPropertyName = "Marker Hidden";
    private const string markerHiddenPropertyDesc = "Description for the <b>Marker Hidden</b> property.";
    [SerializeField]
    [HideInInspector]
    private bool _markerHidden = false;
    [SuperTriggerProperty(markerHiddenPropertyName, markerHiddenPropertyDesc)]
    public bool markerHidden
    {
        get { return _markerHidden; }
        set { _markerHidden = value; HideMeshes(); }
    }

    private const string markerDistancePropertyName = "Marker Distance";
    private const string markerDistancePropertyDesc = "Description for the <b>Marker Distance</b> property.";
    [SerializeField]
    [HideInInspector]
    private float _markerDistance = 16;
    [SuperTriggerProperty(markerDistancePropertyName, markerDistancePropertyDesc)]
    public float markerDistance
    {
        get { return _markerDistance; }
        // Used only as the gap between the marker row and the thumbnail mask edge for TOP and
        // BOTTOM anchors, not as a gap between markers.
        set { _markerDistance = value; UpdateMarkersArray(); }
    }

    private const string arrowLeftTexturePropertyName = "Arrow Left Texture";
    private const string arrowLeftTexturePropertyDesc = "Description for the <b>Arrow Left Texture</b> property.";

    private const string arrowRightTexturePropertyName = "Arrow Right Texture";
    private const string arrowRightTexturePropertyDesc = "Description for the <b>Arrow Right Texture</b> property.";
    [HideInInspector]
    [SerializeField]
    private Texture[] _arrowsTexture = new Texture[2];
    [SuperTriggerProperty(arrowLeftTexturePropertyName, arrowLeftTexturePropertyDesc)]
    public Texture arrowLeftTexture
    {
        get { return _arrowsTexture[0]; }
        // Writes the texture straight onto the arrow object as well as the stored array.
        set { _arrowsTexture[0] = arrowLeft.texture = value; }
    }
    [SuperTriggerProperty(arrowRightTexturePropertyName, arrowRightTexturePropertyDesc)]
    public Texture arrowRightTexture
    {
        get { return _arrowsTexture[1]; }
        set { _arrowsTexture[1] = arrowRight.texture = value; }
    }

    private const string arrowLeftSizePropertyName = "Arrow Left Size";
    private const string arrowLeftSizePropertyDesc = "Description for the <b>Arrow Left Size</b> property.";

    private const string arrowRightSizePropertyName = "Arrow Right Size";
    private const string arrowRightSizePropertyDesc = "Description for the <b>Arrow Right Size</b> property.";
    [HideInInspector]
    [SerializeField]
    private Vector2[] _arrowsSize = new Vector2[] { new Vector2(64, 64), new Vector2(64, 64) };
    [SuperTriggerProperty(arrowLeftSizePropertyName, arrowLeftSizePropertyDesc)]
    public Vector2 arrowLeftSize
    {
        get { return _arrowsSize[0]; }
        set { _arrowsSize[0] = arrowLeft.currentSize = value; }
    }
    [SuperTriggerProperty(arrowRightSizePropertyName, arrowRightSizePropertyDesc)]
    public Vector2 arrowRightSize
    {
        get { return _arrowsSize[1]; }
        set { _arrowsSize[1] = arrowRight.currentSize = value; }
    }

    private const string arrowLeftPositionPropertyName = "Arrow Left Position";
    private const string arrowLeftPositionPropertyDesc = "Description for the <b>Arrow Left Position</b> property.";

    private const string arrowRightPositionPropertyName = "Arrow Right Position";
    private const string arrowRightPositionPropertyDesc = "Description for the <b>Arrow Right Position</b> property.";
    [HideInInspector]
    [SerializeField]
    private Vector2[] _arrowsPosition = new Vector2[] { Vector2.zero, Vector2.zero };
    [SuperTriggerProperty(arrowLeftPositionPropertyName, arrowLeftPositionPropertyDesc)]
    public Vector2 arrowLeftPosition
    {
        get { return _arrowsPosition[0]; }
        set
        {
            // Like the thumbnail strip, each arrow is offset 10 units along negative local z after
            // being placed.
            _arrowsPosition[0] = arrowLeft.transform.localPosition = value;
            arrowLeft.transform.Translate(0, 0, -10);
        }
    }
    [SuperTriggerProperty(arrowRightPositionPropertyName, arrowRightPositionPropertyDesc)]
    public Vector2 arrowRightPosition
    {
        get { return _arrowsPosition[1]; }
        set
        {
            _arrowsPosition[1] = arrowRight.transform.localPosition = value;
            arrowRight.transform.Translate(0, 0, -10);
        }
    }

    private const string arrowsOrientationPropertyName = "Arrows Orientation";
    private const string arrowsOrientationPropertyDesc = "Description for the <b>Arrows Orientation</b> property.";
    [HideInInspector]
    [SerializeField]
    private Orientation _arrowsOrientation;
    [SuperTriggerProperty(arrowsOrientationPropertyName, arrowsOrientationPropertyDesc)]
    public Orientation arrowsOrientation
    {
        get { return _arrowsOrientation; }
        set 
        { 
            _arrowsOrientation = value; 
            
            // Vertical rotates both arrows by -90 degrees about z. Which arrow means next or
            // previous does not change: the right arrow still calls NextImage.
            int angle = value == Orientation.HORIZONTAL ? 0 : -90;
            arrowLeft.transform.localEulerAngles = new Vector3(0, 0, angle);
            arrowRight.transform.localEulerAngles = new Vector3(0, 0, angle);
        }
    }

    private const string arrowsHiddenPropertyName = "Arrows Hidden";
    private const string arrowsHiddenPropertyDesc = "Description for the <b>Arrows Hidden</b> property.";
    [HideInInspector]
    [SerializeField]
    private bool _arrowsHidden = false;
    [SuperTriggerProperty(arrowsHiddenPropertyName, arrowsHiddenPropertyDesc)]
    public bool arrowsHidden
    {
        get { return _arrowsHidden; }
        set { _arrowsHidden = value; HideMeshes(); }
    }

    private const string maskSoftnessPropertyName = "Mask Softness";
    private const string maskSoftnessPropertyDesc = "Description for the <b>Mask Softness</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _maskSoftness = new Vector2(20, 20);
    [SuperTriggerProperty(maskSoftnessPropertyName, maskSoftnessPropertyDesc)]
    public Vector2 maskSoftness
    {
        get { return _maskSoftness; }
        // Softness reaches only the thumbnail mask; UpdateMask always gives the image mask a hard
        // edge.
        set { _maskSoftness = value; UpdateMask(); }
    }



    private const string thumbnailSpacePropertyName = "Thumbnail Space";
    private const string thumbnailSpacePropertyDesc = "Description for the <b>Thumbnail Space</b> property.";
    [HideInInspector]
    [SerializeField]
    private float _thumbnailSpace = 10;
    [SuperTriggerProperty(thumbnailSpacePropertyName, thumbnailSpacePropertyDesc)]
    public float thumbnailSpace
    {
        get { return _thumbnailSpace; }
        // Floored to a whole number, so 10.7 becomes 10 and -0.5 becomes -1. The spacing is
        // subtracted twice from the shorter side in thumbSize.
        set { _thumbnailSpace = Mathf.FloorToInt(value); UpdateThumbnailsArray(); }
    }

    private const string thumbnailAlphaPropertyName = "Thumbnail Alpha";
    private const string thumbnailAlphaPropertyDesc = "Description for the <b>Thumbnail Alpha</b> property.";
    [HideInInspector]
    [SerializeField]
    private float _thumbnailAlpha = 1.0f;
    [SuperTriggerProperty(thumbnailAlphaPropertyName, thumbnailAlphaPropertyDesc)]
    public float thumbnailAlpha
    {
        get { return _thumbnailAlpha; }
        // Applied to every thumbnail through SetTintAlpha during relayout.
        set { _thumbnailAlpha = value; UpdateThumbnailsArray(); }
    }
    
    private const string descriptionSizePropertyName = "DescriptionSize";
    private const string descriptionSizePropertyDesc = "Description for the <b>DescriptionSize</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _descriptionSize = new Vector2(300, 50);
    [SuperTriggerProperty(descriptionSizePropertyName, descriptionSizePropertyDesc)]
    public Vector2 descriptionSize
    {
        get { return _descriptionSize; }
        // Sizes the description object, then refreshes which description texture is shown.
        set { _descriptionSize = imageDescription.currentSize = value; UpdateDescription(); }
    }


    private const string descriptionPositionPropertyName = "Description Position";
    private const string descriptionPositionPropertyDesc = "Description for the <b>Description Position</b> property.";
    [SerializeField]
    [HideInInspector]
    private Vector2 _descriptionPosition = Vector2.zero;
    [SuperTriggerProperty(descriptionPositionPropertyName, descriptionPositionPropertyDesc)]
    public Vector2 descriptionPosition
    {
        get { return _descriptionPosition; }
        set
        {
            _descriptionPosition = imageDescription.transform.localPosition = value;
            // Offset 5 units along negative local z, half of the thumbnail and arrow offset.
            imageDescription.transform.Translate(0, 0, -5);
        }
    }

    private const string selectedItemPropertyName = "Selected Item";
    private const string selectedItemPropertyDesc = "Description for the <b>Selected Item</b> property.";
    [SuperTriggerProperty(selectedItemPropertyName, selectedItemPropertyDesc)]
    public int selectedItem { get; private set; }


    //###########//
    // Components//
    //###########//

    public Image3D imagePrefab;

    public Image3D imageBackground;

    public Image3D thumbnailBackground;

    public Image3D imageDescription;

    public Image3D arrowRight;

    public Image3D arrowLeft;

    public GameObject containerImage;

    public GameObject containerThumbnail;

    public GameObject containerMarker;



    /// <summary>
    /// Each access searches containerImage and its children, including inactive ones, and takes the
    /// first match. First throws InvalidOperationException when there is none. The same lookup is
    /// used for the masks and scroll containers below.
    /// </summary>
    TouchScript.Gestures.FlickGesture swipeReceiver
    {
        get { return containerImage.GetComponentsInChildren<FlickGesture>(true).First(); }
    }

    MaskWindow imageMask
    {
        get { return containerImage.GetComponentsInChildren<MaskWindow>(true).First(); }
    }

    MaskWindow thumbnailMask
    {
        get { return containerThumbnail.GetComponentsInChildren<MaskWindow>(true).First(); }
    }

    SolnonexScrollableContainer imageScrollContainer
    {
        get { return containerImage.GetComponentsInChildren<SolnonexScrollableContainer>(true).First(); }
    }

    SolnonexScrollableContainer thumbnailScrollContainer
    {
        get { return containerThumbnail.GetComponentsInChildren<SolnonexScrollableContainer>(true).First(); }
    }

    /// <summary>
    /// Square edge of one thumbnail: the shorter side of the strip minus the spacing on both sides.
    /// A 400x100 strip with spacing 10 gives 100 - 20 = 80.
    /// </summary>
    float thumbSize
    {
        get { return Mathf.Min(thumbnailBackground.currentSize.x, thumbnailBackground.currentSize.y) - 2 * thumbnailSpace; }
    }

    //#############//
    // Definitions //
    //#############//
    [SerializeField]
    private List<ImageComponent> _listImages;
    [SerializeField]
    private List<Image3D> _listThumbnails;
    [SerializeField]
    private List<Texture> _listDescriptions;
    [SerializeField]
    private List<Image3D> _listMarkers;
    /// <summary>
    /// Index that the update methods should show. Navigation sets it before calling UpdateImage,
    /// UpdateDescription and UpdateMarker.
    /// </summary>
    [HideInInspector]
    public int nextIndex = 0;
    /// <summary>
    /// Index shown before the current change. The slide transitions use it to find the outgoing
    /// image and the direction; UpdateImage sets it equal to nextIndex at the end.
    /// </summary>
    [HideInInspector]
    public int currentIndex = 0;

    /// <summary>
    /// Autoplay flag checked in Update; currentTime holds the seconds built up since the last
    /// automatic advance.
    /// </summary>
    private bool play = false;
    private float currentTime = 0;


    private const string startPlayActionName = "Start Play";
    private const string startPlayActionDesc = "Starts the slideshow animation.";
    [SuperTriggerAction(startPlayActionName, startPlayActionDesc)]
    public void StartPlay()
    {
        play = true;
    }

    private const string stopPlayActionName = "Stop Play";
    private const string stopPlayActionDesc = "Stops the slideshow animation.";
    [SuperTriggerAction(stopPlayActionName, stopPlayActionDesc)]
    public void StopPlay()
    {
        play = false;
    }

    private const string nextImageActionName = "Next Image";
    private const string nextImageActionDesc = "Selects the next image.";
    [SuperTriggerAction(nextImageActionName, nextImageActionDesc)]
    public void NextImage()
    {
        // The access event fires on every call, even when no move happens because the end is
        // reached and loop is off.
        TriggerAccessEvent((int)ComponentAcessDescription.COMPLETED);
        
        // When the container reports that it moved, its currentIndex becomes the new target.
        // Otherwise, with loop on, the strip jumps back to 0. With neither, nothing changes and no
        // event is raised.
        if (thumbnailScrollContainer.Next(false))
        {
            nextIndex = thumbnailScrollContainer.currentIndex;
            UpdateImage();
            UpdateDescription();
            UpdateMarker();
            // Each move is announced twice: once by the string event ID and once through the
            // private delegate.
            RaiseEvent(evChangedToNext);
            RaiseEvent(changedToNextInvoker);
        }
        else if (loop)
        {
            nextIndex = 0;
            thumbnailScrollContainer.MoveTo(nextIndex);
            UpdateImage();
            UpdateDescription();
            UpdateMarker();
            RaiseEvent(evChangedToNext);
            RaiseEvent(changedToNextInvoker);
        }
    }

    private const string previousImageActionName = "Previous Image";
    private const string previousImageActionDesc = "Selects to the previous image.";
    [SuperTriggerAction(previousImageActionName, previousImageActionDesc)]
    public void PreviousImage()
    {
        // Mirrors NextImage but wraps to the last index (Count - 1). It does not trigger the
        // access event.
        if (thumbnailScrollContainer.Previous(false))
        {
            nextIndex = thumbnailScrollContainer.currentIndex;
            UpdateImage();
            UpdateDescription();
            UpdateMarker();
            RaiseEvent(evChangedToPrevious);
            RaiseEvent(changedToPreviousInvoker);
        }
        else if (loop)
        {
            nextIndex = thumbnailScrollContainer.Count - 1;
            thumbnailScrollContainer.MoveTo(nextIndex);
            UpdateImage();
            UpdateDescription();
            UpdateMarker();
            RaiseEvent(evChangedToPrevious);
            RaiseEvent(changedToPreviousInvoker);
        }
    }

    private const string goToImageActionName = "Go To Image";
    private const string goToImageActionDesc = "Selects the specified image index (1..N).";
    private const string goToImageActionArg0 = "Image index";
    [SuperTriggerAction(goToImageActionName, goToImageActionDesc, goToImageActionArg0)]
    public void GoToImage(int index)
    {
        // The index arrives 1-based from the trigger system, so 1 maps to container index 0. The
        // thumbnail strip is moved, and the shown image, description and markers follow it.
        nextIndex = index - 1;
        // Out-of-range values are not clamped: an argument of 0 gives nextIndex -1, so UpdateImage
        // hides every image and returns before raising change events, and UpdateMarker shows every
        // marker as off.
        thumbnailScrollContainer.MoveTo(nextIndex); 
        UpdateImage();
        UpdateDescription();
        UpdateMarker();
    }

    private const string hideThumbnailsActionName = "Hide Thumbnails";
    private const string hideThumbnailsActionDesc = "Hides the thumbnail bar.";
    [SuperTriggerAction(hideThumbnailsActionName, hideThumbnailsActionDesc)]
    public void HideThumbnails()
    {
        // Goes through the property so HideMeshes runs; the Show, Hide and Marker actions below
        // work the same way.
        thumbnailHidden = true;
    }

    private const string showThumbnailsActionName = "Show Thumbnails";
    private const string showThumbnailsActionDesc = "Shows the thumbnail bar.";
    [SuperTriggerAction(showThumbnailsActionName, showThumbnailsActionDesc)]
    public void ShowThumbnails()
    {
        thumbnailHidden = false;
    }

    private const string hideMarkersActionName = "Hide Markers";
    private const string hideMarkersActionDesc = "Hides the marker bar.";
    [SuperTriggerAction(hideMarkersActionName, hideMarkersActionDesc)]
    public void HideMarkers()
    {
        markerHidden = true;
    }

    private const string showMarkersActionName = "Show Markers";
    private const string showMarkersActionDesc = "Shows the marker bar.";
    [SuperTriggerAction(showMarkersActionName, showMarkersActionDesc)]
    public void ShowMarkers()
    {
        markerHidden = false;
    }

    private const string resetSlideshowActionName = "Reset Slideshow";
    private const string resetSlideshowActionDesc = "Resets the slideshow animation.";
    [SuperTriggerAction(resetSlideshowActionName, resetSlideshowActionDesc)]
    public void ResetSlideshow()
    {
        // Returns the strip to the first item and refreshes the shown image, description and
        // markers. It then raises the reset events and not the next or previous ones.
        nextIndex = 0;
        thumbnailScrollContainer.MoveTo(nextIndex);
        UpdateImage();
        UpdateDescription();
        UpdateMarker();
        RaiseEvent(evSlideshowReseted);
        RaiseEvent(slideshowResetedInvoker);
    }





    //#############//
    // MonoBehaves //
    //#############//

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        // Order matters: the base setup runs first, then handlers are attached, then the first
        // item is shown. Only thumbnails present at this point get OnImageTouch; AddItem does not
        // attach it.
        base.Start();
        foreach (Image3D img in listThumbnails)
            img.gameObject.GetComponent<SolnonexButtonBase>().Activate += OnImageTouch;
        arrowRight.gameObject.GetComponent<SolnonexButtonBase>().Activate += OnArrowRightPress;
        arrowLeft.gameObject.GetComponent<SolnonexButtonBase>().Activate += OnArrowLeftPress;
        if(swipeOrientation != SwipeOrientation.NONE)
            swipeReceiver.StateChanged += OnSwipe;
        thumbnailScrollContainer.UserEvent += OnSnapFinished;
        // With both indices 0, HORIZONTAL and VERTICAL transitions return early in UpdateImage, so
        // the first item appears without a slide.
        currentIndex = nextIndex = 0;
        UpdateImage();
        UpdateDescription();
        UpdateMarker();
        currentTime = 0;
    }
    void Update()
    {
        if (play)
        {
            // The timer restarts at 0 after each advance, so any overshoot past changeTime is
            // dropped. It keeps running even when NextImage cannot move because loop is off.
            currentTime += Time.deltaTime;
            if (currentTime >= changeTime)
            {
                NextImage();
                currentTime = 0;
            }
        }
    }
    void OnArrowRightPress(object sender, System.EventArgs e)
    {
        NextImage();
    }
    void OnArrowLeftPress(object sender, System.EventArgs e)
    {
        PreviousImage();
    }
    void OnSwipe(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == TouchScript.Gestures.Gesture.GestureState.Recognized)
        {
            // The normalized flick is compared with the four unit axes: left or up advances, right
            // or down goes back. A vector that matches none of them changes nothing.
            Vector3 flick = ((SimpleFlickGesture)swipeReceiver).ScreenFlickVector.normalized;
            if (flick == Vector3.left || flick == Vector3.up)
                NextImage();
            else if (flick == Vector3.right || flick == Vector3.down)
                PreviousImage();
        }
    }
    void OnImageTouch(object sender, System.EventArgs e)
    {
        // The direct cast throws for a sender of another type; the null check handles only a null
        // sender.
        SolnonexButtonBase bsender = ((SolnonexButtonBase)sender);
        if (bsender == null)
            return;
        Image3D thumb = bsender.gameObject.GetComponent<Image3D>();
        // IndexOf returns -1 for a thumbnail that is not in the list, which then hides every image
        // in UpdateImage. Tapping the already selected thumbnail does nothing, and no next or
        // previous events are raised, only the change event from UpdateImage.
        int index = listThumbnails.IndexOf(thumb);
        if (index != nextIndex)
        {
            nextIndex = index;
            thumbnailScrollContainer.MoveTo(nextIndex);
            UpdateImage();
            UpdateDescription();
            UpdateMarker();
        }
    }
    void OnSnapFinished(object sender, UserEventArgs e)
    {
        // After the thumbnail strip settles at a new position, colliders are recomputed so only
        // the thumbnails in view can be tapped.
        if (e.type == UserEventType.Changed)
            HideColliders();
    }






    void OnDrawGizmos()
    {
        // Draws in the component's local space, so the boxes follow its transform. Marker outlines
        // are drawn only while markerHidden is true.
        Gizmos.matrix = transform.localToWorldMatrix;
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(imageDescription.transform.localPosition, descriptionSize);
        Gizmos.DrawWireCube(imageBackground.transform.localPosition, imageBackgroundSize);
        if (markerHidden)
        {
            foreach (Image3D image in listMarkers)
            {
                Gizmos.DrawWireCube(containerMarker.transform.localPosition + image.transform.localPosition, markerSize);
            }
        }

    }




    //########//
    // Custom //
    //########//



    public void SetImageBackgroundTexture(Texture texture, UserData imageData)
    {
        // Only passes the texture and its data to the background Image3D; size and mask are not
        // updated here.
        imageBackground.Init(texture, imageData);
    }

    public void SetThumbnailBackgroundTexture(Texture texture, UserData imageData)
    {
        thumbnailBackground.Init(texture, imageData);
    }

    /// <summary>
    /// Appends one slide to all four lists at the same index, with a null description, and makes it
    /// the shown item. It returns the new item's index, so the first item added returns 0.
    /// </summary>
    public int AddItem(ImageComponent simpleImage, Image3D thumbnail, Image3D marker)
    {
        listImages.Add(simpleImage);
        listThumbnails.Add(thumbnail);
        listDescriptions.Add(null);
        listMarkers.Add(marker);

        // The image is parented under the image scroll container at its origin, so a later rebuild
        // of listImages from children still finds it.
        simpleImage.isRestrict = true;
        simpleImage.touchableSelf = false;
        simpleImage.transform.parent = imageScrollContainer.transform;
        simpleImage.transform.localPosition = Vector3.zero;
        simpleImage.transform.localEulerAngles = Vector3.zero;
        simpleImage.OnInstantiate();
        // Selecting the new item makes UpdateImage show it; UpdateDescription is not called, so
        // the description object keeps its previous state.
        nextIndex = listImages.Count - 1;
        UpdateImage();

        // Thumbnails always use the strip's mask effect. Each one gets a collider, a scrollable
        // with threshold 10 that respects the mask window, and a button that fires only on a touch
        // that begins and ends without sliding.
        thumbnail.SetEffects(Image3D.EfxType.MASK);
        thumbnail.transform.parent = thumbnailScrollContainer.transform;
        thumbnail.transform.localPosition = Vector3.zero;
        thumbnail.transform.localEulerAngles = Vector3.zero;
        thumbnail.gameObject.AddComponent<BoxCollider>();
        thumbnail.gameObject.AddComponent<SolnonexScrollable>().threshold = 10;
        thumbnail.gameObject.GetComponent<SolnonexScrollable>().useMaskWindow = true;
        thumbnail.gameObject.AddComponent<SolnonexButtonBase>().Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEndWithoutSlide;
        // Relayout places the new thumbnail after the others and fits its aspect.
        UpdateThumbnailsArray();

        UserData markerData = new UserData();
        markerData.hasAlpha = true;
        // The marker starts as a 16x16 image with the off texture. UpdateMarkersArray then resizes
        // it to markerSize, and UpdateMarker paints it on because it is the selected item.
        markerData.width = 16;
        markerData.height = 16;
        marker.Init(markerOffTexture, markerData);
        // Grouped components clip markers with the first group's mask window; otherwise markers
        // use the fade effect.
        marker.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        if (isGrouped)
            marker.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
        marker.transform.parent = containerMarker.transform;
        marker.transform.localPosition = Vector3.zero;
        marker.transform.localEulerAngles = Vector3.zero;

        UpdateMarkersArray();
        UpdateMarker();
        return listImages.Count - 1;
    }

    public void RemoveItem(int index)
    {
        // The references are read before removal, so the objects can be destroyed after the lists
        // shrink. An out-of-range index throws from the list indexer before any list changes.
        ImageComponent img = listImages[index];
        Image3D thumb = listThumbnails[index];
        Image3D mark = listMarkers[index];
        listImages.RemoveAt(index);
        listThumbnails.RemoveAt(index);
        listDescriptions.RemoveAt(index);
        listMarkers.RemoveAt(index);

        // Each object is destroyed only if its entry is not null. nextIndex and currentIndex are
        // left as they are.
        if (img != null)
            DestroyImmediate(img.gameObject);
        if (thumb != null)
            DestroyImmediate(thumb.gameObject);
        if (mark != null)
            DestroyImmediate(mark.gameObject);
        UpdateThumbnailsArray();
        UpdateMarkersArray();
    }

    public void SetThumbnailTexture(int index, Texture texture, UserData imageData)
    {
        Image3D thumb = listThumbnails[index];
        // After the new texture is set, the aspect fit is rerun so the crop or size follows the
        // texture's originalSize.
        thumb.Init(texture, imageData);
        UpdateThumbnailAspect(thumb);
    }

    public void SetDescriptionTexture(int index, Texture description)
    {
        // Only stored; it appears the next time UpdateDescription runs for this index.
        listDescriptions[index] = description;
    }

    /// <summary>
    /// Fits one thumbnail into the thumbSize square. In square mode the texture is cropped through
    /// tiling and offset: a 200x100 texture gives ratio 2, then 0.5, so tiling.x 0.5 and offset.x
    /// 0.25 keep the centre half. Otherwise the quad shrinks: with thumbSize 80 the same texture
    /// becomes 80x40. A ratio of exactly 1 keeps full tiling at the full square.
    /// </summary>
    private void UpdateThumbnailAspect(Image3D thumbnail)
    {
        Vector2 newSize = new Vector2(thumbSize, thumbSize);
        Vector2 tiling = Vector2.one;
        Vector2 offset = Vector2.zero;
        float ratio;

        ratio = thumbnail.originalSize.x / thumbnail.originalSize.y;
        if (thumbnailSquare)
        {
            if (ratio < 1)
            {
                tiling.y = ratio;
                // The offset centres the cropped window: half of the part cut away is skipped on
                // each side.
                offset.y = (1 - ratio) / 2;
            }
            else if (ratio > 1)
            {
                ratio = thumbnail.originalSize.y / thumbnail.originalSize.x;
                tiling.x = ratio;
                offset.x = (1 - ratio) / 2;
            }
        }
        else
        {
            if (ratio < 1)
                newSize.x = newSize.y * ratio;
            else if (ratio > 1)
            {
                ratio = thumbnail.originalSize.y / thumbnail.originalSize.x;
                newSize.y = newSize.x * ratio;
            }
        }
        thumbnail.currentSize = newSize;
        thumbnail.tiling = tiling;
        thumbnail.offset = offset;
    }

    void UpdateImageArray()
    {
        
    }

    void UpdateThumbnailsArray()
    {
        // Anchored placement starts from the image background's position and moves the strip by
        // half of both sizes, so the two touch edge to edge. For UNDER, with the image at (0,0), a
        // 400x400 image and a 400x100 strip, the strip goes to y = -(200 + 50) = -250. FREE leaves
        // the strip where it is.
        Vector2 initPos = imageBackgroundPosition;
        switch (thumbnailAnchor)
        {
            case ThumbPos.LEFT:
                initPos.x -= imageBackgroundSize.x / 2 + thumbnailBackgroundSize.x / 2;
                containerThumbnail.transform.localPosition = initPos;
                break;
            case ThumbPos.RIGHT:
                initPos.x += imageBackgroundSize.x / 2 + thumbnailBackgroundSize.x / 2;
                containerThumbnail.transform.localPosition = initPos;
                break;
            case ThumbPos.OVER:
                initPos.y += imageBackgroundSize.y / 2 + thumbnailBackgroundSize.y / 2;
                containerThumbnail.transform.localPosition = initPos;
                break;
            case ThumbPos.UNDER:
                initPos.y -= imageBackgroundSize.y / 2 + thumbnailBackgroundSize.y / 2;
                containerThumbnail.transform.localPosition = initPos;
                break;
        }

        Vector2 currentPos = Vector2.zero;
        Vector2 deltaPos = Vector2.zero;
        thumbnailScrollContainer.inBetweenSpace = thumbnailSpace;
        // Centre of the first slot, measured from the strip centre. For a 400x100 strip with
        // spacing 10: -200 + 40 + 10 = -150. Later thumbnails follow every 90 units (-60, 30, 120,
        // ...). A vertical strip starts at +150 and goes down.
        float thumbStep = -Mathf.Max(thumbnailBackgroundSize.x, thumbnailBackgroundSize.y) / 2 + thumbSize / 2 + thumbnailSpace;
        float dist = thumbSize + thumbnailSpace;
        switch (thumbnailOrientation)
        {
            case Orientation.HORIZONTAL:
                currentPos.x = thumbStep;
                deltaPos.x = dist;
                break;
            case Orientation.VERTICAL:
                currentPos.y = -thumbStep;
                deltaPos.y = -dist;
                break;
        }
        foreach (Image3D thumb in listThumbnails)
        {
            UpdateThumbnailAspect(thumb);
            thumb.transform.localPosition = currentPos;
            currentPos += deltaPos;
            thumb.SetTintAlpha(thumbnailAlpha);
            // Each thumbnail's scrollable is limited to the strip's axis. GetComponent returns
            // null for a thumbnail without a SolnonexScrollable, which AddItem always adds.
            SolnonexScrollable scroll = thumb.GetComponent<SolnonexScrollable>();
            switch (thumbnailOrientation)
            {
                case Orientation.HORIZONTAL:
                    scroll.type = SolnonexScrollable.Type.ONLY_HORIZONTAL;
                    break;
                case Orientation.VERTICAL:
                    scroll.type = SolnonexScrollable.Type.ONLY_VERTICAL;
                    break;
            }
        }
        // Visibility is reapplied so newly placed thumbnails respect the hidden flags.
        HideMeshes();
    }

    void UpdateMarkersArray()
    {
        // Markers are first placed in a row starting at the container origin, going right
        // (horizontal) or down (vertical), one markerSize apart. The container itself is
        // positioned afterwards.
        Vector2 currentPos = Vector2.zero;
        Vector2 deltaPos = Vector2.zero;
        switch (markerOrientation)
        {
            case Orientation.HORIZONTAL:
                deltaPos.x = markerSize.x;
                break;
            case Orientation.VERTICAL:
                deltaPos.y = -markerSize.y;
                break;
        }
        foreach (Image3D marker in listMarkers)
        {
            marker.currentSize = markerSize;
            marker.transform.localPosition = currentPos;
            currentPos += deltaPos;
        }

        Vector2 anchorPos = markerPosition;
        switch (markerAnchor)
        {
            case MarkerAnchor.TOP:
                switch (markerOrientation)
                {
                    case Orientation.HORIZONTAL:
                        // Centres the row on the strip: five 16-wide markers shift the container
                        // left by 4 * 8 = 32, so markers sit from -32 to +32. The row sits above
                        // the mask by half its clip height, half a marker and markerDistance.
                        anchorPos.x = containerThumbnail.transform.localPosition.x - (listMarkers.Count - 1) * (markerSize.x / 2);
                        anchorPos.y = containerThumbnail.transform.localPosition.y + thumbnailMask.clipRange.height / 2 + markerSize.y / 2 + markerDistance;
                        break;
                    case Orientation.VERTICAL:
                        // For vertical markers, TOP places the column to the right of the strip's
                        // mask and BOTTOM to its left. The column is centred by shifting it up by
                        // half its length.
                        anchorPos.x = containerThumbnail.transform.localPosition.x + thumbnailMask.clipRange.width / 2 + markerSize.x / 2 + markerDistance;
                        anchorPos.y = containerThumbnail.transform.localPosition.y + (listMarkers.Count - 1) * (markerSize.y / 2);
                        break;
                }
                break;
            case MarkerAnchor.BOTTOM:
                switch (markerOrientation)
                {
                    case Orientation.HORIZONTAL:
                        anchorPos.x = containerThumbnail.transform.localPosition.x - (listMarkers.Count - 1) * (markerSize.x / 2);
                        anchorPos.y = containerThumbnail.transform.localPosition.y - thumbnailMask.clipRange.height / 2 - markerSize.y / 2 - markerDistance;
                        break;
                    case Orientation.VERTICAL:
                        anchorPos.x = containerThumbnail.transform.localPosition.x - thumbnailMask.clipRange.width / 2 - markerSize.x / 2 - markerDistance;
                        anchorPos.y = containerThumbnail.transform.localPosition.y + (listMarkers.Count - 1) * (markerSize.y / 2);
                        break;
                }
                break;
        }
        containerMarker.transform.localPosition = anchorPos;
        // The marker row is offset 2 units along negative local z, less than the strip and the
        // arrows.
        containerMarker.transform.Translate(0, 0, -2);
    }

    public void UpdateImage()
    {
        // Only the target image stays active, and every image is moved back to the origin, which
        // undoes any leftover slide offset. This runs before the range check, so an out-of-range
        // target leaves all images hidden.
        for (int i = 0; i < listImages.Count; i++)
        {
            listImages[i].gameObject.SetActive(i == nextIndex);
            listImages[i].transform.localPosition = Vector3.zero;
        }



        if (nextIndex < 0 || nextIndex >= listImages.Count)
            return;

        ImageComponent nextImg = listImages[nextIndex];

        float backgroundRatio, ratio, viewSize;
        // Scales the image to fit inside the background while keeping its aspect. With a 400x400
        // background (ratio 1) and an 800x400 image (ratio 2), width limits, so viewSize = 400 /
        // 800 = 0.5. A 400x800 image is limited by height instead: 400 / 800 = 0.5.
        backgroundRatio = imageBackgroundSize.x / imageBackgroundSize.y;
        ratio = nextImg.mainImage.originalSize.x / nextImg.mainImage.originalSize.y;
        if (ratio >= backgroundRatio)
            viewSize = imageBackgroundSize.x / nextImg.mainImage.originalSize.x;
        else
            viewSize = imageBackgroundSize.y / nextImg.mainImage.originalSize.y;
        nextImg.viewSize = viewSize;

        // Tweens run only in play mode; in the editor the change is immediate.
        if (Application.isPlaying)
        {
            Hashtable iTweenArgs;
            switch (transitionEffect)
            {
                case TransitionEffect.ZOOM:
                    iTweenArgs = new Hashtable();
                    // The new image grows from zero scale to its current scale over 0.1 seconds.
                    iTweenArgs.Add("scale", Vector3.zero);
                    iTweenArgs.Add("time", 0.1f);
                    iTweenArgs.Add("easetype", iTween.EaseType.linear);
                    iTweenArgs.Add("islocal", true);
                    iTween.ScaleFrom(nextImg.gameObject, iTweenArgs);
                    break;
                case TransitionEffect.HORIZONTAL:
                    {
                        // With no actual change, this returns before currentIndex, selectedItem
                        // and the change events are updated.
                        if (nextIndex == currentIndex)
                            return;
                        ImageComponent currentImg = listImages[currentIndex];
                        // The outgoing image is made active again so it can slide out. The next
                        // call to UpdateImage deactivates it.
                        currentImg.gameObject.SetActive(true);

                        iTweenArgs = new Hashtable();
                        iTweenArgs.Add("x", 0f);
                        iTweenArgs.Add("time", 0.1f);
                        iTweenArgs.Add("easetype", iTween.EaseType.linear);
                        iTweenArgs.Add("islocal", true);

                        // Moving forward, the new image slides in from one background width to the
                        // right while the old one leaves to the left; moving backward reverses
                        // both. The same table is reused by overwriting its x.
                        iTweenArgs["x"] = nextIndex > currentIndex ? +imageBackgroundSize.x : -imageBackgroundSize.x;
                        iTween.MoveFrom(nextImg.gameObject, iTweenArgs);
                        iTweenArgs["x"] = nextIndex > currentIndex ? -imageBackgroundSize.x : +imageBackgroundSize.x;
                        iTween.MoveTo(currentImg.gameObject, iTweenArgs);
                    }
                    break;
                case TransitionEffect.VERTICAL:
                    {
                        if (nextIndex == currentIndex)
                            return;
                        ImageComponent currentImg = listImages[currentIndex];
                        currentImg.gameObject.SetActive(true);

                        iTweenArgs = new Hashtable();
                        iTweenArgs.Add("y", 0f);
                        iTweenArgs.Add("time", 0.1f);
                        iTweenArgs.Add("easetype", iTween.EaseType.linear);
                        iTweenArgs.Add("islocal", true);

                        // Moving forward, the new image enters from below and the old one leaves
                        // upward, both by one background height.
                        iTweenArgs["y"] = nextIndex > currentIndex ? -imageBackgroundSize.y : +imageBackgroundSize.y;
                        iTween.MoveFrom(nextImg.gameObject, iTweenArgs);
                        iTweenArgs["y"] = nextIndex > currentIndex ? +imageBackgroundSize.y : -imageBackgroundSize.y;
                        iTween.MoveTo(currentImg.gameObject, iTweenArgs);
                    }
                    break;
            }
        }
        // Recorded after the transition, because the slide code needed the old currentIndex to
        // pick the outgoing image.
        currentIndex = nextIndex;
        selectedItem = nextIndex + 1;

        RaiseSlideshowSpecialEvent(evChangedToN, selectedItem);
        RaiseEvent(changedToAnyInvoker);
    }

    public void UpdateDescription()
    {
        // The range check uses listImages.Count, so listDescriptions must be at least that long. A
        // null description hides the description object, and any other value replaces its texture.
        if (nextIndex < 0 || nextIndex >= listImages.Count)
            return;

        Texture nextDescTex = listDescriptions[nextIndex];
        imageDescription.gameObject.SetActive(nextDescTex != null);
        if (nextDescTex != null)
        {
            imageDescription.texture = nextDescTex;
        }
    }

    public void UpdateMarker()
    {
        // Paints the selected marker with the on texture and all others with the off texture. An
        // index of -1 paints them all off.
        for (int i = 0; i < listMarkers.Count; i++)
        {
            listMarkers[i].texture = i == nextIndex ? markerOnTexture : markerOffTexture;
        }
    }

    void UpdateMask()
    {
        Rect mask;
        
        if (thumbnailMask != null)
        {
            // Keeps the thumbnail mask's x and y and resizes it to the strip background, with the
            // configured softness at its edges.
            mask = new Rect(thumbnailMask.clipRange);
            mask.width = thumbnailBackgroundSize.x;
            mask.height = thumbnailBackgroundSize.y;
            thumbnailMask.clipRange = mask;
            thumbnailMask.clipSoftness = maskSoftness;
        }

        if (imageMask != null)
        {
            // The image mask follows the image background size with zero softness, so slides are
            // cut off sharply at its edges.
            mask = new Rect(imageMask.clipRange);
            mask.width = imageBackgroundSize.x; ;
            mask.height = imageBackgroundSize.y;
            imageMask.clipRange = mask;
            imageMask.clipSoftness = Vector2.zero;
        }
    }

    void UpdateScrolls()
    {
        // Reapplies the scroll settings that AddItem gives each thumbnail (threshold 10, mask
        // window on).
        foreach (Image3D thumb in listThumbnails)
        {
            thumb.gameObject.GetComponent<SolnonexScrollable>().threshold = 10;
            thumb.gameObject.GetComponent<SolnonexScrollable>().useMaskWindow = true;
        }
    }





    //###################//
    // Interface Methods //
    //###################//

    public override void Reset()
    {
        base.Reset();
        // Both indices go to -1 before the relayout, so no item counts as shown until the next
        // navigation sets one.
        currentIndex = nextIndex = -1;
        UpdateImageArray();
        UpdateThumbnailsArray();
        UpdateMarkersArray();
        UpdateMask();
        
        UpdateScrolls();
        // When grouped, each fixed part is clipped by the first group's MaskWindow; otherwise it
        // uses the fade effect. Markers get the same rule below, while thumbnails always use the
        // mask effect of their own strip.
        arrowLeft.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        arrowRight.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        imageBackground.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        thumbnailBackground.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        imageDescription.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);

        if (isGrouped)
        {
            arrowLeft.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            arrowRight.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            imageBackground.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            thumbnailBackground.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            imageDescription.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
        }

        foreach (Image3D thumb in listThumbnails)
        {
            thumb.SetEffects(Image3D.EfxType.MASK);
        }

        foreach (Image3D mark in listMarkers)
        {
            mark.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
            if (isGrouped)
                mark.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
        }
    }

    public override string name
    {
        // The component reports the fixed name "Slideshow".
        get { return "Slideshow"; }
    }



    public override void OnInstantiate()
    {
        base.OnInstantiate();

        // Applies the same grouped or fade effect setup as Reset to the five fixed parts, then
        // resets each of them. It does not lay out the thumbnails or markers.
        arrowLeft.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        arrowRight.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        imageBackground.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        thumbnailBackground.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);
        imageDescription.SetEffects(isGrouped ? Image3D.EfxType.MASK : Image3D.EfxType.FADE);

        if (isGrouped)
        {
            arrowLeft.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            arrowRight.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            imageBackground.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            thumbnailBackground.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
            imageDescription.SetMaskWindow(GetFirstGroup().GetComponent<MaskWindow>());
        }

        arrowLeft.Reset();
        arrowRight.Reset();
        imageBackground.Reset();
        thumbnailBackground.Reset();
        imageDescription.Reset();
    }

    
    public override BoxCollider GetMainCollider()
    {
        // The slideshow has no single main collider; touch goes through the colliders of its
        // arrows, swipe receiver and thumbnails.
        return null;
    }

    public override void UpdateCollider()
    {
    }

    public override Vector2 GetMainSize()
    {
        // Sums the two backgrounds' sizes componentwise before scaling: 400x400 and 400x100 give
        // (800, 500) times scale.
        return Vector2.Scale(imageBackgroundSize + thumbnailBackgroundSize, scale);
    }

    public override void OnRevert()
    {
    }

    public override void OnCluster()
    {
    }

    protected override void HideColliders_Child()
    {
        // Arrows are touchable only when the hierarchy is touchable and the arrows are not hidden.
        // The swipe collider also needs a swipe orientation other than NONE.
        arrowLeft.GetComponent<Collider>().enabled = touchableInHierarchy && !arrowsHidden;
        arrowRight.GetComponent<Collider>().enabled = touchableInHierarchy&& !arrowsHidden;
        swipeReceiver.GetComponent<Collider>().enabled = touchableInHierarchy && swipeOrientation != SwipeOrientation.NONE;

        for (int i = 0; i < listImages.Count; i++)
        {
            // Only thumbnails inside the window [container index, container index + thumbCount)
            // keep a collider. With index 3 and thumbCount 5, items 3 to 7 are enabled. The loop
            // runs over listImages.Count, so the thumbnail list must be at least as long.
            bool visible = i >= thumbnailScrollContainer.currentIndex && i < thumbnailScrollContainer.currentIndex + thumbCount;
            listThumbnails[i].GetComponent<Collider>().enabled = touchableInHierarchy && !thumbnailHidden && visible;
        }
    }

    protected override void HideMeshes()
    {
        // The description follows only the hierarchy's visibility here; UpdateDescription shows or
        // hides its GameObject separately based on whether a texture exists.
        imageBackground.SetVisible(visibleInHierarchy);
        thumbnailBackground.SetVisible(visibleInHierarchy && !thumbnailHidden);
        imageDescription.SetVisible(visibleInHierarchy);
        arrowLeft.SetVisible(visibleInHierarchy && !arrowsHidden);
        arrowRight.SetVisible(visibleInHierarchy && !arrowsHidden);

        // One loop over the image count drives all three lists, so the thumbnail and marker lists
        // must be at least that long.
        for (int i = 0; i < listImages.Count; i++)
        {
            listImages[i].visibleSelf = visibleInHierarchy;
            listThumbnails[i].SetVisible(visibleInHierarchy && !thumbnailHidden);
            listMarkers[i].SetVisible(visibleInHierarchy && !markerHidden);
        }
    }

    override public Dictionary<string, System.Action> actionsList
    {
        get
        {
            // Built once and cached, copying the base class actions and adding the slideshow
            // actions under their trigger names. GoToImage takes an argument, so it cannot be
            // stored as a System.Action here.
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, System.Action>(base.actionsList);
                _actionsList.Add(startPlayActionName, StartPlay);
                _actionsList.Add(stopPlayActionName, StopPlay);
                _actionsList.Add(nextImageActionName, NextImage);
                _actionsList.Add(previousImageActionName, PreviousImage);
                _actionsList.Add(hideThumbnailsActionName, HideThumbnails);
                _actionsList.Add(showThumbnailsActionName, ShowThumbnails);
                _actionsList.Add(hideMarkersActionName, HideMarkers);
                _actionsList.Add(showMarkersActionName, ShowMarkers);
                _actionsList.Add(resetSlideshowActionName, ResetSlideshow);
            }
            return _actionsList;
        }
    }

    override public Dictionary<string, System.EventHandler<System.EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                // Built once from the base events; each slideshow event ID is registered with a
                // null handler, under the same strings that RaiseEvent receives.
                _eventsList = new Dictionary<string, System.EventHandler<System.EventArgs>>(base.eventsList);
                _eventsList.Add(evChangedToNext, null);
                _eventsList.Add(evChangedToPrevious, null);
                _eventsList.Add(evChangedToN, null);
                _eventsList.Add(evSlideshowReseted, null);
            }
            return _eventsList;
        }
    }
}
