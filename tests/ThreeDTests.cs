/*
 * Drives 3D, 360, VR-object, sprite, animation and particle components on an opened page frame by
 * frame with simulated touch, gyroscope and compass input, then checks transforms, renderer flags,
 * raised events and access codes. The helpers build each component's child tree and assign its
 * fields while the object is inactive, and activate it last, so the component's set-up sees a
 * complete prefab. The constructor starts recording exception log entries before the page opens,
 * and every test ends by asserting that list is empty. Dispose turns sensor support back off so
 * gyroscope tests do not leak into later tests.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// 3D view, 360/VR view, VR objects, sprite animation, animation and particles on the page
/// the start opened, seen and touched through its camera.
/// </summary>
public class ThreeDTests : EngineTest
{
    /// <summary>
    /// Exception log entries seen during the test; asserting it empty makes an exception caught
    /// inside a component still fail the test.
    /// </summary>
    private readonly List<string> exceptions;

    public ThreeDTests()
    {
        // Recording begins before OpenPage so exceptions thrown while the page opens are captured
        // as well.
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    public override void Dispose()
    {
        // Sensor support is set per test, so all three flags are cleared before the base teardown
        // and the next test starts with no sensors.
        SystemInfo.SetSensorSupport(false, false, false);
        base.Dispose();
    }

    /// <summary>
    /// Auto-rotation runs at 0.5 degrees a frame, a drag replaces it at 0.1 degree per page unit,
    /// and auto-rotation waits after the touch ends before it resumes.
    /// </summary>
    [Fact]
    public void DraggingAcrossThe3DViewTurnsTheModelAndAutoRotationResumesLater()
    {
        List<int> access = new List<int>();
        ThreeDViewComponent view = New3DView(false, access);
        Frames(3);
        // Access code 3 must have been reported within the first three frames after activation.
        Assert.Contains(3, access);
        // Layer 0 lies between the start's camera and the page, inside its clip planes.
        Vector3 seen = Camera.main.WorldToViewportPoint(view.imageView.transform.position);
        // Depth inside the near and far planes and x, y inside 0 to 1 mean the rendered picture is
        // actually in the main camera's view.
        Assert.InRange(seen.z, Camera.main.nearClipPlane, Camera.main.farClipPlane);
        Assert.InRange(seen.x, 0f, 1f);
        Assert.InRange(seen.y, 0f, 1f);
        float before = view.container3D.transform.localEulerAngles.y;
        Frames(2);
        // Two frames at 0.5 degrees give +1; Mathf.Repeat wraps the expected value the same way
        // Euler angles wrap, e.g. 359.5 + 1 becomes 0.5, and the last argument compares to two
        // decimals.
        Assert.Equal(Mathf.Repeat(before + 1f, 360f), view.container3D.transform.localEulerAngles.y, 2);   // 0.5 degrees a frame

        Vector3 p = Vector3.zero;
        Input.BeginTouch(0, PageToScreen(p));
        Frames(1);
        p.x += 40;
        Input.MoveTouch(0, PageToScreen(p));             // past the pan threshold: the drag begins
        Frames(1);
        // The angle is read after the threshold move, so the 40 units that start the drag are not
        // counted in the 5 degrees checked below.
        float atDrag = view.container3D.transform.localEulerAngles.y;
        for (int i = 0; i < 5; i++)
        {
            p.x += 10;
            Input.MoveTouch(0, PageToScreen(p));
            Frames(1);
        }
        // Moving right lowers the yaw: 5 moves of 10 units is 50 units, times 0.1 is 5 degrees, so
        // a start of 2 degrees is expected at 357.
        Assert.Equal(Mathf.Repeat(atDrag - 5f, 360f), view.container3D.transform.localEulerAngles.y, 2);  // 50 page units at 0.1 degree each
        Input.EndTouch(0);
        Frames(60);
        Assert.Equal(Mathf.Repeat(atDrag - 5f, 360f), view.container3D.transform.localEulerAngles.y, 2);  // waits 2 s
        Frames(70);
        // After 130 frames without touch the yaw has left the dragged value, so auto-rotation
        // resumed somewhere between the 60th and 130th frame.
        Assert.NotEqual(Mathf.Repeat(atDrag - 5f, 360f), view.container3D.transform.localEulerAngles.y, 2);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Mesh numbers count renderers from 1, so "Mesh #2" addresses threeDObjectRenderers[1], and
    /// each action raises its event synchronously.
    /// </summary>
    [Fact]
    public void MeshActionsHideAndShowTheirPartAndRaiseTheMatchingEvent()
    {
        // With parts 2 the model gets its own renderer plus one child Part2.
        ThreeDViewComponent view = New3DView(false, null, parts: 2);
        Frames(1);
        List<string> events = RecordEvents(view, "Hidden Mesh #2", "Shown Mesh #2");
        // GetComponentsInChildren lists the model's own renderer first, so index 1 is the Part2
        // child.
        Renderer second = view.threeDObjectRenderers[1];

        view.FireAction("Hide Mesh #2");
        Assert.False(second.enabled);
        view.FireAction("Show Mesh #2");
        Assert.True(second.enabled);
        // The events arrive in the order the actions fired, and no other listed event was raised.
        Assert.Equal(new[] { "Hidden Mesh #2", "Shown Mesh #2" }, events);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// With compass correction the yaw comes from the compass heading while the gyroscope still
    /// gives the tilt; the container takes the inverse of the device's look.
    /// </summary>
    [Fact]
    public void WithGyroscopeAndCompassTheModelTurnsAgainstTheDevice()
    {
        // Sensors are switched on before the view is built so its set-up finds a gyroscope.
        SystemInfo.SetSensorSupport(true, false, true);
        ThreeDViewComponent view = New3DView(true, null);
        view.tryToUseCompassCorrection = true;
        view.manualRotation = ThreeDViewComponent.Direction.BOTH;
        Frames(1);

        // Held upright facing north-east-ish (30 degrees) and tilted 20 degrees up.
        Input.SetGyro(PhoneAttitude(Quaternion.Euler(-20f, 30f, 0f)), Vector3.zero, Vector3.down, Vector3.zero);
        Input.SetCompass(30f, 30f, 5f, Vector3.forward);
        Frames(2);
        // The inverse rotation leaves the model standing still in the world while the phone turns
        // around it; 0.5 degrees allows for float error in the conversions.
        Assert.InRange(Quaternion.Angle(view.container3D.transform.localRotation, Quaternion.Inverse(Quaternion.Euler(-20f, 30f, 0f))), 0f, 0.5f);

        view.manualRotation = ThreeDViewComponent.Direction.HORIZONTAL;
        Input.SetCompass(90f, 90f, 5f, Vector3.right);
        Frames(1);
        // The gyroscope still reports a yaw of 30, yet the expected yaw is the compass's 90 with
        // the 20 degree tilt kept, so in HORIZONTAL mode the heading comes from the compass.
        Assert.InRange(Quaternion.Angle(view.container3D.transform.localRotation, Quaternion.Inverse(Quaternion.Euler(-20f, 90f, 0f))), 0f, 0.5f);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Without compass correction both tilt and yaw follow the gyroscope attitude alone.
    /// </summary>
    [Fact]
    public void WithGyroscopeButNoCompassCorrectionTheModelTurnsWithTheDevice()
    {
        SystemInfo.SetSensorSupport(true, false, true);
        ThreeDViewComponent view = New3DView(true, null);
        view.manualRotation = ThreeDViewComponent.Direction.BOTH;
        Frames(1);

        Input.SetGyro(PhoneAttitude(Quaternion.Euler(-20f, 30f, 0f)), Vector3.zero, Vector3.down, Vector3.zero);
        Frames(2);
        // Same attitude as in the compass test, and no compass reading is set here.
        Assert.InRange(Quaternion.Angle(view.container3D.transform.localRotation, Quaternion.Inverse(Quaternion.Euler(-20f, 30f, 0f))), 0f, 0.5f);

        // Turned 60 degrees to the right, the tilt kept.
        Input.SetGyro(PhoneAttitude(Quaternion.Euler(-20f, 90f, 0f)), Vector3.zero, Vector3.down, Vector3.zero);
        Frames(1);
        // The yaw of 90 now comes from the gyroscope itself, since the compass is not consulted.
        Assert.InRange(Quaternion.Angle(view.container3D.transform.localRotation, Quaternion.Inverse(Quaternion.Euler(-20f, 90f, 0f))), 0f, 0.5f);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// The camera neck takes the yaw and the camera the pitch; the pitch is clamped at 85 degrees,
    /// and a tap reaches the hotspot through the rendered picture.
    /// </summary>
    [Fact]
    public void Dragging360ViewTurnsTheViewStopsTiltingAt85DegreesAndTapsReachHotspots()
    {
        GameObject hotspot;
        ThreeSixtyViewComponent view = New360View(out hotspot);
        int activated = 0;
        // Counts activations of the hotspot button so the tap can be checked to arrive exactly
        // once.
        hotspot.GetComponent<SolnonexButtonBase>().Activate += (s, e) => activated++;
        List<int> access = new List<int>();
        view.onAccessComponentEvent += a => access.Add(a);
        Frames(1);
        // The 360 view reports access code 3 after one frame, like the 3D view.
        Assert.Contains(3, access);

        Vector3 p = Vector3.zero;
        Input.BeginTouch(0, PageToScreen(p));
        Frames(1);
        p.x += 40;
        Input.MoveTouch(0, PageToScreen(p));
        Frames(1);
        for (int i = 0; i < 5; i++)
        {
            p.x += 10;
            Input.MoveTouch(0, PageToScreen(p));
            Frames(1);
        }
        // Yaw 0 minus 5 degrees shows in Euler angles as 355, compared to two decimals.
        Assert.Equal(355f, view.cameraNeck.localEulerAngles.y, 2);    // 50 page units at 0.1 degree each
        for (int i = 0; i < 40; i++)                                 // 3 degrees a step, far past the limit
        {
            p.y += 30;
            Input.MoveTouch(0, PageToScreen(p));
            Frames(1);
        }
        // 40 steps of 3 degrees would reach 120, but the pitch stays at 85, compared to one
        // decimal.
        Assert.Equal(85f, view.camera3D.transform.localEulerAngles.x, 1);
        Input.EndTouch(0);
        Frames(1);

        view.camera3D.transform.localEulerAngles = Vector3.zero;     // look straight at the hotspot
        // StopRotation is called after the angle is set so the tap below sees the camera at zero.
        view.StopRotation();
        // The page centre maps to the middle of the picture, and the camera looking straight ahead
        // hits the hotspot 300 units before the neck.
        TapOnPage(Vector3.zero);
        Assert.Equal(1, activated);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// In VR mode a pointer is spawned under the 3D camera, the stereo rig takes over drawing, and
    /// aiming at a target raises enter; the touch follows when the pointer triggers it.
    /// </summary>
    [Fact]
    public void InVrModeThePointerAimsAtWhatTheViewFacesAndTouchesIt()
    {
        GameObject hotspot;
        ThreeSixtyViewComponent view = New360View(out hotspot);
        AddVrModePrefabs(view);
        GameObject target = Child(hotspot.transform.parent, "Target");     // a video button in the panorama
        // The target is kept inactive while the video is added so the video component's set-up
        // sees its size.
        target.SetActive(false);
        target.transform.localPosition = new Vector3(0, 0, 300);
        // Layer 0 converted to the real layer, the same as the hotspot, so the aim can hit it.
        target.layer = LayerManager.FromFakeToReal(0);
        VideoComponent video = AddFullscreenVideo(target, new Vector2(100, 100));
        target.SetActive(true);
        // Destroying the hotspot leaves the target as the only object in the line of sight.
        UnityEngine.Object.Destroy(hotspot);
        List<string> events = new List<string>();
        view.onAimEnterTargetEvent += (s, e) => events.Add("enter");
        view.onAimTouchTargetInvokerEvent += (s, e) => events.Add("touch");
        video.videoStartedEvent += (s, e) => events.Add("video");
        Frames(1);
        view.StopRotation();
        view.camera3D.transform.localEulerAngles = Vector3.zero;

        Camera camera = Camera.main;
        view.SetVRMode(true);
        // Thirty frames give the mode switch time to spawn the pointer and the aim time to reach
        // the target.
        Frames(30);
        VRModePointer pointer = view.camera3D.GetComponentInChildren<VRModePointer>();
        Assert.NotNull(pointer);
        Assert.False(camera.enabled);                              // the stereo rig draws now
        // Only enter so far: the touch waits on the pointer, so video and touch are still missing.
        Assert.Equal(new[] { "enter" }, events);
        // The animator's parameter table is private and read through Field; targetLocked must be
        // true while the aim rests on the target.
        Assert.True((bool)((Dictionary<string, object>)Field(pointer.animator, "parameters"))["targetLocked"]);

        pointer.TriggerObjectsTouch();                                  // the pointer's loading animation has run out
        // The video starts before the view's touch event, both after the single enter.
        Assert.Equal(new[] { "enter", "video", "touch" }, events);

        // Leaving VR mode through the canvas button runs the same path a user's click would.
        view.exitVRModeButton.onClick.Invoke();
        Frames(2);
        Assert.Null(view.camera3D.GetComponentInChildren<VRModePointer>());
        Assert.True(camera.enabled);
        // The overlay button canvas is hidden again after leaving VR mode.
        Assert.False(view.uiButtonCanvas.gameObject.activeSelf);
        Assert.NotNull(view.camera3D.targetTexture);                    // back to drawing into the page picture
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// With the gyroscope on, Start hangs the cardboard rig on the neck, and the rig camera becomes
    /// camera3D.
    /// </summary>
    [Fact]
    public void With360GyroscopeTheCardboardRigLooksWhereTheDeviceLooksUntilGyroIsDisabledAndEntersVrMode()
    {
        SystemInfo.SetSensorSupport(true, false, true);
        ThreeSixtyViewComponent view = New360ViewOnCardboard();
        Frames(1);
        Assert.Same(view.cameraNeck, CardboardManager.CardboardMainInstance.transform.parent);
        Assert.Same(CardboardManager.cardboardCamera, view.camera3D);
        // The far plane of 10000 is expected after the rig is set up.
        Assert.Equal(10000f, view.camera3D.farClipPlane);

        Input.SetGyro(PhoneAttitude(Quaternion.Euler(-20f, 30f, 0f)), Vector3.zero, Vector3.down, Vector3.zero);
        Frames(1);
        // Here the camera's world rotation equals the device look, not its inverse as for the 3D
        // model.
        Assert.InRange(Quaternion.Angle(view.camera3D.transform.rotation, Quaternion.Euler(-20f, 30f, 0f)), 0f, 0.5f);

        // Through the desktop cardboard (PlatformManagerFactory.GetCardboard on this platform).
        view.FireAction("Disable Gyro");
        Input.SetGyro(PhoneAttitude(Quaternion.Euler(0f, 90f, 0f)), Vector3.zero, Vector3.down, Vector3.zero);
        Frames(1);
        // With the gyroscope disabled the new attitude is ignored and the camera keeps the last
        // look.
        Assert.InRange(Quaternion.Angle(view.camera3D.transform.rotation, Quaternion.Euler(-20f, 30f, 0f)), 0f, 0.5f);
        view.FireAction("Enable Gyro");
        Frames(1);
        // Enabling the gyroscope makes the camera jump to the current attitude, not the one stored
        // before.
        Assert.InRange(Quaternion.Angle(view.camera3D.transform.rotation, Quaternion.Euler(0f, 90f, 0f)), 0f, 0.5f);

        Cardboard cardboard = CardboardManager.CardboardMainInstance.GetComponent<Cardboard>();
        Assert.False(cardboard.VRModeEnabled);
        view.SetVRMode(true);
        Frames(2);
        // SetVRMode takes effect on the rig's Cardboard component within two frames, both on and
        // off.
        Assert.True(cardboard.VRModeEnabled);
        view.SetVRMode(false);
        Frames(2);
        Assert.False(cardboard.VRModeEnabled);

        // The view unloaded with its page (Page.Unload destroys it) takes its rig along; a new view
        // gets a new rig, and the rig that is gone is asked nothing.
        UnityEngine.Object.Destroy(view.gameObject);
        Frames(1);
        view = New360ViewOnCardboard();
        Frames(1);
        view.SetVRMode(true);
        Frames(2);
        // The new rig's component is fetched again; the one held above belongs to the destroyed
        // rig.
        Assert.True(CardboardManager.CardboardMainInstance.GetComponent<Cardboard>().VRModeEnabled);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// A 2 x 2 sheet of 4 sprites over 1 second plays forward to the last frame, then reverse to
    /// the first, raising changedFrameEvent for each step and animationFinishedEvent at each end.
    /// </summary>
    [Fact]
    public void SpriteAnimationStepsThroughItsSheetOverFramesAndFinishesOnce()
    {
        GameObject go = OnPage("SpriteAnimation");
        SpriteAnimationComponent anim = go.AddComponent<SpriteAnimationComponent>();
        anim.mainImage = Quad(go.transform, "Image");
        // A 512 sheet cut into 256 sprites gives 2 columns and 2 rows, hence tiling 0.5 by 0.5.
        anim.sheetArray = new Texture[] { new Texture2D(512, 512) };    // 2 x 2 sprites of 256
        anim.sheetSize = new Vector2[] { new Vector2(512, 512) };
        anim.spriteNumber = 4;
        anim.duration = 1f;
        go.SetActive(true);
        List<int> frames = new List<int>();
        List<int> access = new List<int>();
        int finished = 0;
        anim.changedFrameEvent += (s, e) => frames.Add(anim.activeFrame);
        anim.animationFinishedEvent += (s, e) => finished++;
        anim.onAccessComponentEvent += a => access.Add(a);
        Frames(1);

        anim.FireAction("Play Animation");
        Frames(20);
        // After 20 frames one step has happened, from frame 1 to frame 2; frame 1 itself raised no
        // event.
        Assert.Equal(new[] { 2 }, frames);
        Assert.Equal(new Vector2(0.5f, 0.5f), anim.mainImage.tiling);
        // Frame 2 is column 1 of row 0: x is 1 times 0.5, and y is 0.5 because texture y counts
        // from the bottom, so the top row sits at 0.5.
        Assert.Equal(new Vector2(0.5f, 0.5f), anim.mainImage.offset);   // top right
        Frames(70);
        Assert.Equal(new[] { 2, 3, 4 }, frames);                        // the last of 4, none past it
        Assert.Equal(4, anim.activeFrame);
        // Frame 4 is column 1 of row 1, so x is 0.5 and y is 0 at the bottom.
        Assert.Equal(new Vector2(0.5f, 0f), anim.mainImage.offset);     // bottom right
        Assert.Equal(1, finished);
        // The animation stops itself at the end without a loop, so isPlaying is false.
        Assert.False(anim.isPlaying);
        Assert.Equal(new[] { 1, 2, 3 }, access.GetRange(0, 3));   // visited, playing, completed

        frames.Clear();
        anim.FireAction("Play Reverse");
        Frames(90);
        Assert.Equal(new[] { 3, 2, 1 }, frames);                        // back to the first, none before it
        Assert.Equal(1, anim.activeFrame);
        // The reverse run ends at frame 1 and raises the finished event a second time.
        Assert.Equal(2, finished);

        anim.JumpToFrame(2);                                            // a jump does not stop later play there
        frames.Clear();
        anim.FireAction("Play Reverse");
        Frames(90);
        Assert.Equal(new[] { 3, 2, 1 }, frames);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// With duration 0 each update advances one frame, and frames past the first sheet continue on
    /// the next sheet at its own top left.
    /// </summary>
    [Fact]
    public void ASpriteAnimationOfZeroDurationStepsAFrameEachUpdateAndASecondSheetStartsAtItsFirstColumn()
    {
        GameObject go = OnPage("SpriteAnimation");
        SpriteAnimationComponent anim = go.AddComponent<SpriteAnimationComponent>();
        anim.mainImage = Quad(go.transform, "Image");
        // 768 by 256 cut into 256 sprites holds 3 frames; 4 more come from the 2 x 2 sheet, 7 in
        // all.
        anim.sheetArray = new Texture[] { new Texture2D(768, 256), new Texture2D(512, 512) };   // 3 x 1, then 2 x 2
        anim.sheetSize = new Vector2[] { new Vector2(768, 256), new Vector2(512, 512) };
        anim.spriteNumber = 7;
        anim.duration = 0f;
        go.SetActive(true);
        List<int> frames = new List<int>();
        anim.changedFrameEvent += (s, e) => frames.Add(anim.activeFrame);
        Frames(1);

        anim.FireAction("Play Animation");
        Frames(3);
        // Three updates give frames 2, 3 and 4; frame 4 is the first sprite of the second sheet.
        Assert.Equal(new[] { 2, 3, 4 }, frames);
        Assert.Same(anim.sheetArray[1], anim.mainImage.texture);
        // The second sheet is now on the image, and frame 4 sits in its column 0, top row, so
        // offset (0, 0.5).
        Assert.Equal(new Vector2(0f, 0.5f), anim.mainImage.offset);     // the second sheet's top left
        Frames(1);
        // One more update gives frame 5, the second sheet's column 1 of the top row.
        Assert.Equal(new Vector2(0.5f, 0.5f), anim.mainImage.offset);   // its top right
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Swiping turns the object one view per fixed distance; the arrows jump to the next or
    /// previous key frame, wrapping round because the animation loops.
    /// </summary>
    [Fact]
    public void SwipingAVrObjectTurnsItFrameByFrameAndItsArrowsJumpBetweenKeyFrames()
    {
        GameObject go = OnPage("VRObject");
        go.AddComponent<BoxCollider>();
        VRObjectComponent vr = go.AddComponent<VRObjectComponent>();
        vr.spriteAnimation = Child<SpriteAnimationComponent>(go.transform, "Sprite");
        vr.spriteAnimation.mainImage = Quad(vr.spriteAnimation.transform, "Image");
        // 1024 by 512 cut into 256 views gives 4 columns and 2 rows, tiling 0.25 by 0.5.
        vr.spriteAnimation.sheetArray = new Texture[] { new Texture2D(1024, 512) };   // 4 x 2 views of 256
        vr.spriteAnimation.sheetSize = new Vector2[] { new Vector2(1024, 512) };
        vr.spriteAnimation.spriteNumber = 8;
        vr.spriteAnimation.loop = true;
        vr.spriteAnimation.viewSize = 1f;
        vr.arrowLeft = QuadButton(go.transform, "Left");
        vr.arrowRight = QuadButton(go.transform, "Right");
        // Key frames are numbered in list order, so frame 2 raises key frame #1 and frame 6 raises
        // #2.
        vr.keyFrameList = new List<int> { 2, 6 };
        go.SetActive(true);
        List<string> events = new List<string>();
        vr.eventsList["Reached Key Frame #1"] += (s, e) => events.Add("key 1");
        vr.eventsList["Reached Key Frame #2"] += (s, e) => events.Add("key 2");
        vr.changedFrameEvent += (s, e) => events.Add("frame " + vr.spriteAnimation.activeFrame);
        Frames(1);

        // The touch begins 80 page units above the page centre.
        Vector2 p = PageToScreen(new Vector3(0, 80, 0));
        Input.BeginTouch(0, p);
        Frames(1);
        for (int i = 0; i < 32; i++)                   // at speed 1 every 16th move turns one view
        {
            p.x += 5;
            Input.MoveTouch(0, p);
            Frames(1);
        }
        Input.EndTouch(0);
        Frames(1);
        // 32 moves of 5 units give two view steps, to frame 2 and frame 3, and reaching frame 2
        // raises key 1 after its frame event.
        Assert.Equal(new[] { "frame 2", "key 1", "frame 3" }, events);

        events.Clear();
        TapOnPage(vr.arrowRight);
        // From frame 3 the right arrow goes to the next key frame, 6, raising its frame event,
        // then key 2.
        Assert.Equal(new[] { "frame 6", "key 2" }, events);
        // Frame 6 is index 5: column 1, row 1, so x is 1 times 0.25 and y is 0 for the bottom row.
        Assert.Equal(new Vector2(0.25f, 0f), vr.spriteAnimation.mainImage.offset);   // second row, second view
        TapOnPage(vr.arrowRight);         // looping: back round to the first key frame
        TapOnPage(vr.arrowLeft);
        // Right from 6 wraps to key frame 2, and left from 2 wraps back to 6.
        Assert.Equal(new[] { "frame 6", "key 2", "frame 2", "key 1", "frame 6", "key 2" }, events);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Touching the model raises touchedEvent, the component passes its speed to the Animator, and
    /// a clip action writes the clip number into the animator's parameters.
    /// </summary>
    [Fact]
    public void TouchingAnAnimatedModelRaisesItsEventAndClipActionsDriveTheAnimator()
    {
        GameObject go = OnPage("Animation");
        AnimationComponent anim = go.AddComponent<AnimationComponent>();
        anim.container3D = Child(go.transform, "Container");
        GameObject model = Child(anim.container3D.transform, "Model");
        // Scaled by 100, the unit box collider becomes large enough for a tap at the page centre
        // to hit it.
        model.transform.localScale = new Vector3(100, 100, 100);
        model.AddComponent<BoxCollider>();
        Animator animator = model.AddComponent<Animator>();
        anim.theObject = model;
        anim.speed = 2f;
        go.SetActive(true);
        int touched = 0;
        anim.touchedEvent += (s, e) => touched++;
        Frames(1);
        // The speed set on the component reaches the Animator within the first frame.
        Assert.Equal(2f, animator.speed);

        TapOnPage(Vector3.zero);
        Assert.Equal(1, touched);

        anim.FireAction("Play Clip #3");
        // The number from the action name, 3, is stored under the parameter key clip.
        Assert.Equal(3, ((Dictionary<string, object>)Field(animator, "parameters"))["clip"]);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Play and stop reach the particle system on the object and the one on its child, each raising
    /// its own event once.
    /// </summary>
    [Fact]
    public void ParticleActionsPlayAndStopTheObjectsSystemsWithTheirChildren()
    {
        GameObject go = OnPage("Particle");
        ParticleComponent particle = go.AddComponent<ParticleComponent>();
        particle.container3D = Child(go.transform, "Container");
        GameObject fire = Child(particle.container3D.transform, "Fire");
        ParticleSystem flames = fire.AddComponent<ParticleSystem>();
        // Sparks is a child of Fire, so passing it shows the action reaches child systems too.
        ParticleSystem sparkSystem = Child<ParticleSystem>(fire.transform, "Sparks");
        particle.theObject = fire;
        go.SetActive(true);
        List<int> access = new List<int>();
        int played = 0, stopped = 0;
        particle.onAccessComponentEvent += a => access.Add(a);
        particle.particlePlayedEvent += (s, e) => played++;
        particle.particleStoppedEvent += (s, e) => stopped++;
        Frames(1);

        particle.FireAction("Play Particle Animation");
        Assert.True((bool)Field(flames, "playing"));
        Assert.True((bool)Field(sparkSystem, "playing"));
        Assert.Equal(1, played);
        // Playing also reports access code 3.
        Assert.Contains(3, access);

        particle.FireAction("Stop Particle Animation");
        Assert.False((bool)Field(flames, "playing"));
        Assert.False((bool)Field(sparkSystem, "playing"));
        // Stopping raises the stopped event once and leaves the played count alone.
        Assert.Equal(1, stopped);
        Assert.Empty(exceptions);
    }

    // ---- page set-up -------------------------------------------------------------------------

    /// <summary>The gyroscope attitude (right-handed device frame) of a phone whose back camera
    /// looks along the given Unity rotation.</summary>
    private static Quaternion PhoneAttitude(Quaternion look)
    {
        // Together these steps undo the common Unity gyro mapping Euler(90, 0, 0) * (x, y, -z,
        // -w): flipping z and w is its own inverse, and the -90 degree pre-rotation cancels the
        // 90, so mapping the result gives look back.
        Quaternion q = Quaternion.Euler(-90f, 0f, 0f) * look;
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    /// <summary>The 3D view prefab on the open page, in layer 0 as the editor places it
    /// (LayerManager: z -1500): the picture it renders to, and far off the page its camera, light,
    /// model container with the model (of the given parts) and the model's touch map.</summary>
    private static ThreeDViewComponent New3DView(bool gyroscope, List<int> access, int parts = 1)
    {
        GameObject go = OnPage("3DView");
        // At local z -1500 the picture lies between the main camera and the page, inside its clip
        // planes.
        go.transform.localPosition = new Vector3(0, 0, -1500);
        ThreeDViewComponent view = go.AddComponent<ThreeDViewComponent>();
        view.imageView = Quad(go.transform, "ImageView");
        view.imageView.gameObject.AddComponent<BoxCollider>();
        view.container3D = Child(go.transform, "Container3D");
        // The container and camera container share the same x offset of 10000, so the model is
        // rendered away from the page by its own camera.
        view.container3D.transform.localPosition = new Vector3(10000, 0, 0);
        GameObject model = Child(view.container3D.transform, "Model");
        model.AddComponent<MeshRenderer>();
        // The loop starts at 2 because the model itself is part 1, so parts 1 adds no children.
        for (int i = 2; i <= parts; i++) Child<MeshRenderer>(model.transform, "Part" + i);
        view.threeDObject = model;
        // Inactive renderers are included, so parts hidden in the prefab still get mesh numbers.
        view.threeDObjectRenderers = model.GetComponentsInChildren<Renderer>(true);
        TouchMapComponent map = Child<TouchMapComponent>(view.container3D.transform, "TouchMap");
        map.mainImage = Quad(map.transform, "Image_mainImage");
        map.mainImage.gameObject.AddComponent<BoxCollider>();
        view.cameraContainer = Child(go.transform, "CameraContainer");
        view.cameraContainer.transform.localPosition = new Vector3(10000, 0, 0);
        view.camera3D = new GameObject("Camera3D").AddComponent<Camera>();
        view.camera3D.transform.SetParent(view.cameraContainer.transform, false);
        // At local z -500 the camera looks along +z at the model's container 500 units away.
        view.camera3D.transform.localPosition = new Vector3(0, 0, -500);
        view.directionalLight = new GameObject("Light").AddComponent<Light>();
        view.directionalLight.transform.SetParent(go.transform, false);
        view.enableGyroscope = gyroscope;
        // Subscribed before SetActive, so codes raised while the view activates are recorded.
        if (access != null) view.onAccessComponentEvent += a => access.Add(a);
        go.SetActive(true);
        return view;
    }

    /// <summary>The 360 view prefab on the open page: its picture and, far off the page, the
    /// camera on its neck, the cube, touch maps, geometry and groups; plus a hotspot button in the
    /// panorama.</summary>
    private static ThreeSixtyViewComponent New360View(out GameObject hotspot, bool gyroscope = false)
    {
        GameObject go = OnPage("View360");
        ThreeSixtyViewComponent view = go.AddComponent<ThreeSixtyViewComponent>();
        view.imageView = Quad(go.transform, "ImageView");
        view.imageView.gameObject.AddComponent<BoxCollider>();
        GameObject rig = Child(go.transform, "Rig");
        // The rig sits at x 20000, away from the page, so only camera3D sees the panorama.
        rig.transform.localPosition = new Vector3(20000, 0, 0);
        view.cameraNeck = Child(rig.transform, "Neck").transform;
        view.camera3D = Child<Camera>(view.cameraNeck, "Camera3D");
        view.touchMaps = Child(rig.transform, "TouchMaps");
        view.cubeVR = Child(rig.transform, "Cube");
        foreach (string face in new[] { "Front", "Back", "Left", "Right", "Top", "Bottom" })
            Child<MeshRenderer>(view.cubeVR.transform, face);
        view.geometryContainer = Child(rig.transform, "Geometry");
        // One group is enough to give groupsCube an entry.
        view.groupsCube = new[] { Child<GroupComponent>(Child(rig.transform, "Groups").transform, "Group") };
        view.cardboardEventHandlerBase = go.AddComponent<CardboardEventHandlerBase>();
        hotspot = Child(rig.transform, "Hotspot");
        // 300 units ahead of the neck with a 100 by 100 face, the hotspot fills the centre of the
        // view when the camera looks straight ahead.
        hotspot.transform.localPosition = new Vector3(0, 0, 300);
        hotspot.transform.localScale = new Vector3(100, 100, 1);
        // The editor's layer 0 converted to the real layer the 360 camera draws and the aim
        // checks.
        hotspot.layer = LayerManager.FromFakeToReal(0);
        hotspot.AddComponent<BoxCollider>();
        hotspot.AddComponent<SolnonexButtonBase>();
        // Set before activation, since the view's Start decides from it whether to set the
        // cardboard rig.
        view.useGyro = gyroscope;
        go.SetActive(true);
        return view;
    }

    /// <summary>A 360 view using the gyroscope on the open page, with its VR mode prefabs; its
    /// Start sets the Cardboard rig on its neck.</summary>
    private static ThreeSixtyViewComponent New360ViewOnCardboard()
    {
        GameObject hotspot;
        ThreeSixtyViewComponent view = New360View(out hotspot, true);
        // The prefabs go in before the first frame, so Start and SetVRMode find them.
        AddVrModePrefabs(view);
        return view;
    }

    /// <summary>The view's VR mode prefabs: the canvas with its exit button, and the aim pointer.</summary>
    private static void AddVrModePrefabs(ThreeSixtyViewComponent view)
    {
        // Each prefab is built by a factory and taken back as the component type the view field
        // needs.
        view.vrCanvasPrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject canvas = new GameObject("VRCanvas", typeof(RectTransform), typeof(Canvas));
            GameObject button = UiChild(canvas.transform, "Exit");
            button.AddComponent<UnityEngine.UI.Image>();
            // The Button draws with the Image on the same object, and the Text child gives it a
            // label.
            button.AddComponent<UnityEngine.UI.Button>().image = button.GetComponent<UnityEngine.UI.Image>();
            new GameObject("Text", typeof(RectTransform)).AddComponent<UnityEngine.UI.Text>().transform.SetParent(button.transform, false);
            return canvas;
        }).GetComponent<RectTransform>();
        view.vrModePointerPrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject pointer = new GameObject("Pointer");
            VRModePointer p = pointer.AddComponent<VRModePointer>();
            // The animator holds the pointer's parameters, such as targetLocked; the two images
            // form the aim and its progress.
            p.animator = pointer.AddComponent<Animator>();
            p.aimBackgroundImage = new GameObject("Background", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
            p.aimBackgroundImage.transform.SetParent(pointer.transform, false);
            p.aimProgressImage = new GameObject("Progress", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
            p.aimProgressImage.transform.SetParent(pointer.transform, false);
            return pointer;
        }).GetComponent<VRModePointer>();
    }

    /// <summary>What the engine stand-in keeps (it exposes only what the project reads).</summary>
    private static object Field(object target, string name)
    {
        // Looks up a non-public instance field by exact name; if none exists GetField returns null
        // and the call throws NullReferenceException.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
