/*
 * Places and turns the owning component so it sits against an edge or at the center of the
 * camera's visible extent, and places it again when the device turns. renewPosition turns the
 * cached screen and device orientation into a rotation of 0, 90, -90 or 180, remaps the anchors
 * and margins for that rotation, then writes position and rotation to myComponent. Start and OnAdd
 * run it once. Update runs it again only after an orientation change, while moveOnDeviceRotate is
 * set and outside the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// ANCHOR
//////////////////////////////////////////////////////////////////////

public class AnchorBehaviour : BaseBehaviour
{
    #region fields
    /// <summary>
    /// Anchors act as signed multipliers in renewPosition: 1 pushes the component to the positive
    /// edge of that axis, -1 to the opposite edge and 0 centers it.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int _verticalAnchor;
    [HideInInspector]
    [SerializeField]
    int _horizontalAnchor;
    /// <summary>
    /// Margins share the camera's units and are multiplied by the anchor too, so with a zero anchor
    /// they have no effect.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    float _verticalMargin;
    [HideInInspector]
    [SerializeField]
    float _horizontalMargin;
    [HideInInspector]
    [SerializeField]
    bool moveOnDeviceRotate;
    /// <summary>
    /// Anchors and margins after remapping for the current rotation; these, not the serialized
    /// fields, feed the position formula.
    /// </summary>
    private int verticalPosition;
    private int horizontalPosition = 0;
    /// <summary>
    /// Kept between calls: if the orientation pair matches no case in renewPosition, such as a
    /// face-up device, the previous rotation is reused.
    /// </summary>
    private float rot;
    private float appliedVerticalMargin;
    private float appliedHorizontalMargin;
    private DeviceOrientation lastDeviceOrientation;
    private ScreenOrientation lastScreenOrientation;
    #endregion
    #region properties
    public int verticalAnchor
    {
        get
        {
            return _verticalAnchor;
        }
        set
        {
            _verticalAnchor = value;
        }
    }

    public int horizontalAnchor
    {
        get
        {
            return _horizontalAnchor;
        }
        set
        {
            _horizontalAnchor = value;
        }
    }

    public bool flag
    {
        get
        {
            return moveOnDeviceRotate;
        }
        set
        {
            moveOnDeviceRotate = value;
        }
    }

    public float verticalMargin
    {
        get
        {
            return _verticalMargin;
        }
        set
        {
            _verticalMargin = value;
        }
    }

    public float horizontalMargin
    {
        get
        {
            return _horizontalMargin;
        }
        set
        {
            _horizontalMargin = value;
        }
    }
    #endregion
    #region monobehaviour events
    void Start()
    {
        lastDeviceOrientation = Input.deviceOrientation;
        // Seeding from the component keeps its current rotation when no orientation case applies.
        rot = myComponent.rotation;
        renewPosition();
    }
    void Update()
    {
        bool needPositionRoutineUpdate = lastDeviceOrientation != Input.deviceOrientation || lastScreenOrientation != Screen.orientation;
        // The cached orientations are refreshed only inside this branch, so a change seen while
        // moveOnDeviceRotate is off or in the editor stays pending and is applied on the first
        // frame the conditions allow.
        if (needPositionRoutineUpdate && moveOnDeviceRotate && !Application.isEditor)
        {
            lastDeviceOrientation = Input.deviceOrientation;
            lastScreenOrientation = Screen.orientation;
            renewPosition();
        }
    }
    #endregion
    #region static public methods

    public void renewPosition()
    {
        float x, y;
        
        // Visible world size: orthographic size 5 at aspect 0.5 gives 5 by 10.
        Vector2 cameraSize = new Vector2(AppController.mainCameraInUse.aspect * AppController.mainCameraInUse.orthographicSize * 2, AppController.mainCameraInUse.orthographicSize * 2);
        int myCamOrien = myComponent.isHPage ? 1 : 0;

        // Layout size for the component's page orientation; per axis, the smaller of it and the
        // camera size is the extent used for anchoring.
        UnityEngine.Vector2 cameraSpace = myCamOrien == 0 ? AppController.CameraVerticalSize : AppController.CameraHorizontalSize;
        // Rotation is 0 when autorotation allows the device's orientation and 180 when it refuses
        // it within the same family. It is 90 or -90 when the device and cached screen
        // orientations are in different families, with the sign chosen by the live screen
        // orientation.
        switch (lastScreenOrientation)
        {
            case ScreenOrientation.Portrait:
            case ScreenOrientation.PortraitUpsideDown:
                {
                    switch (lastDeviceOrientation)
                    {
                        case DeviceOrientation.Portrait:
                            {
                                rot = Screen.autorotateToPortrait ? 0 : 180;
                                break;
                            }
                        case DeviceOrientation.PortraitUpsideDown:
                            {
                                rot = Screen.autorotateToPortraitUpsideDown ? 0 : 180;
                                break;
                            }
                        case DeviceOrientation.LandscapeLeft:
                            {
                                rot = Screen.orientation == ScreenOrientation.Portrait ? -90 : 90;
                                break;
                            }
                        case DeviceOrientation.LandscapeRight:
                            {
                                rot = Screen.orientation == ScreenOrientation.Portrait ? 90 : -90;
                                break;
                            }
                    }
                    break;
                }
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
                {
                    switch (lastDeviceOrientation)
                    {
                        case DeviceOrientation.Portrait:
                            {
                                rot = Screen.orientation == ScreenOrientation.LandscapeLeft ? 90 : -90;
                                break;
                            }
                        case DeviceOrientation.PortraitUpsideDown:
                            {
                                rot = Screen.orientation == ScreenOrientation.LandscapeLeft ? -90 : 90;
                                break;
                            }
                        case DeviceOrientation.LandscapeLeft:
                            {
                                rot = Screen.autorotateToLandscapeLeft ? 0 : 180;
                                break;
                            }
                        case DeviceOrientation.LandscapeRight:
                            {
                                rot = Screen.autorotateToLandscapeRight ? 0 : 180;
                                break;
                            }
                    }
                    break;
                }
        }
        // Casting to int matches only exact values. At 90 a vertical anchor of 1 becomes
        // horizontal -1 and a horizontal anchor of 1 becomes vertical 1; at -90 the negation moves
        // to the vertical axis; at 180 both flip. Margins swap axes at 90 and -90.
        switch ((int)rot)
        {
            case 90:
                {
                    horizontalPosition = verticalAnchor * -1;
                    verticalPosition = horizontalAnchor;
                    appliedVerticalMargin = horizontalMargin;
                    appliedHorizontalMargin = verticalMargin;
                    break;
                }
            case -90:
                {
                    verticalPosition = horizontalAnchor * -1;
                    horizontalPosition = verticalAnchor;
                    appliedVerticalMargin = horizontalMargin;
                    appliedHorizontalMargin = verticalMargin;
                    break;
                }

            case 180:
                {
                    verticalPosition = verticalAnchor * -1;
                    horizontalPosition = horizontalAnchor * -1;
                    appliedVerticalMargin = verticalMargin;
                    appliedHorizontalMargin = horizontalMargin;
                    break;
                }
            case 0:
                {
                    horizontalPosition = horizontalAnchor;
                    verticalPosition = verticalAnchor;
                    appliedVerticalMargin = verticalMargin;
                    appliedHorizontalMargin = horizontalMargin;
                    break;
                }
        }
        // The offset is half the extent, minus half the component's main size, minus the margin,
        // all signed by the position. Extent 4, size 2, margin 0.5 and position 1 give 2 - 1 - 0.5
        // = 0.5; position -1 gives -0.5; position 0 gives 0.
        x = System.Math.Min(cameraSize.x, cameraSpace.x) * 0.5f * horizontalPosition - myComponent.GetMainSize().x * 0.5f * horizontalPosition - appliedHorizontalMargin * horizontalPosition;
        y = System.Math.Min(cameraSize.y, cameraSpace.y) * 0.5f * verticalPosition - myComponent.GetMainSize().y * 0.5f * verticalPosition - appliedVerticalMargin * verticalPosition;
        myComponent.position = new Vector2(x, y);
        myComponent.rotation = rot;
    }
    public string GetDescription()
    {
        return string.Empty;
    }
    #endregion

    #region override methods
    //override properties
    public override string name
    {
        get
        {
            return "Anchor";
        }
    }
    public override string description
    {
        get
        {
            return GetDescription();
        }
    }

    public override void OnAdd()
    {
        // Places the component as soon as this behaviour is attached, after the base hook.
        base.OnAdd();

        renewPosition();
    }
    /// <summary>
    /// Created empty on first read, so Anchor offers no trigger actions or events.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>();
            }
            return _actionsList;
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>();
            }
            return _eventsList;
        }
    }
    #endregion

}
