using UnityEngine;
using System.Collections.Generic;

//Solnonex Touch Controller replicates the commands of TouchScript to make SolnonexButton
//work, while TouchScript's are not needed. Each type of layer (game, GUI,
//emergency) has its own replicated command, because this separates the system
//clearly

[AddComponentMenu("Scripts/New Touch System/Solnonex Touch Controller")]
public class SolnonexTouchController : MonoBehaviour
{
  //variables
  const string defaultName = "SolnonexTouchController";
  /// <summary>
  /// Set only by the first Awake. The static helpers go through this field, so a second controller
  /// logs an error and is never reached through them.
  /// </summary>
  static SolnonexTouchController instance = null;

  //critical for the app to run in Android and iOS when using unituio. By
  //default the app works with touch events and screen-pad
  public bool unituio = false;

  public string GuiLayer = "GUI";
  public string GameLayer = "Game";
  public string EmergencyLayer = "Emergency";

  /// <summary>
  /// One processor per layer. Each raycasts only against the physics layer named in its Layer
  /// field.
  /// </summary>
  protected SolnonexTouchProcessor GuiTouchProcessor = new SolnonexTouchProcessor();
  protected SolnonexTouchProcessor GameTouchProcessor = new SolnonexTouchProcessor();
  protected SolnonexTouchProcessor EmergencyTouchProcessor = new SolnonexTouchProcessor();

  //mouse emulation for a desktop version of the app
  Vector2 mouseDeltaPosition = new Vector2();
  Vector2 mousePosition = new Vector2();
  TouchPhase mousePhase;
  /// <summary>
  /// The mouse always uses id -1, so it never shares an id with a real finger, whose ids are
  /// non-negative.
  /// </summary>
  int mouseID = -1;

  //handles exceptions when Android's back button pressing is detected. Thus the
  //app can be paused without an exception of SolnonexButtonBase happening
  bool ignoreTouchsUntilNextFrame = false;

  //calculated deltaposition for android and iOS
  Dictionary<int, Vector2> positions = new Dictionary<int, Vector2>();

  //manages the cameras able to be touched. Cameras order begins in the first
  //index and ends in the last one
  [SerializeField]
  protected SolnonexTouchableCameraSettings[] TouchCameras;

  //various uses
  bool consume_touch_event = false; //provides a simple GUI hierarchy

  //to capture touches with unituio
  List<UnituioTouch> last_touches = new List<UnituioTouch>();



  /// <summary>
  /// Layer names are copied into the processors here only. Editing GuiLayer, GameLayer or
  /// EmergencyLayer after Awake does not reach the processors.
  /// </summary>
  void Awake()
  {
    //checks instance pseudo-singleton
    if (instance == null)
    {
      instance = this;
    }
    else
      UnifyDebugger.LogError("Error [SolnonexTouchController]: only one instance " +
        "of SolnonexTouchController is allowed at once.", this.gameObject);


    //enables multi-touch
    Input.multiTouchEnabled = true;


    //initializes values
    this.GuiTouchProcessor.Layer = this.GuiLayer;
    this.GameTouchProcessor.Layer = this.GameLayer;
    this.EmergencyTouchProcessor.Layer = this.EmergencyLayer;

    //checks cameras defined
    if (this.TouchCameras.Length == 0)
    {
      UnifyDebugger.LogWarning("Warning [SolnonexTouchController]: no cameras for touch" +
      " has been set. Using main camera with default settings.", this.gameObject);
      // Fallback: a single entry on Camera.main that touches all three layers. This needs a camera
      // tagged MainCamera, or the later camera.enabled checks have no camera to read.
      this.TouchCameras = new SolnonexTouchableCameraSettings[1];
      this.TouchCameras[0] = new SolnonexTouchableCameraSettings();
      this.TouchCameras[0].camera = Camera.main;
      this.TouchCameras[0].TouchesGuiLayer = true;
      this.TouchCameras[0].TouchesGameLayer = true;
      this.TouchCameras[0].TouchesEmergencyLayer = true;
    }

    //Cameras are ordered by their depth: minor depth index is the
    //far-most camera in the scene. This is done for translating 3D screen points
    //in 2D coordenates in a right manner
    ReorderCamerasByDepth(ref this.TouchCameras);



    //this section checks if two or more cameras touch the same layer. This
    //may lead to incorrect behavior when touching the screen, because touch
    //layer responds more than once to the same touch event
    int layergui = 0;
    int layergame = 0;
    int layeremergency = 0;
    // Counts how many cameras feed each layer. More than one per layer only logs a warning and
    // does not stop setup.
    for (int i = 0; i < this.TouchCameras.Length; i++)
    {
      if(this.TouchCameras[i].TouchesGuiLayer)
        layergui++;
      if(this.TouchCameras[i].TouchesGameLayer)
        layergame++;
      if(this.TouchCameras[i].TouchesEmergencyLayer)
        layeremergency++;
    }

    if(layergui > 1)
      UnifyDebugger.Log("Warning [SolnonexTouchController]: Two or more cameras " +
        "emit touch signals on the GUI layer. This may result in repeated or " +
          "spurious events.", this.gameObject);
    if(layergame > 1)
      UnifyDebugger.Log("Warning [SolnonexTouchController]: Two or more cameras " +
        "emit touch signals on the Game layer. This may result in repeated or " +
          "spurious events.", this.gameObject);
    if(layeremergency > 1)
      UnifyDebugger.Log("Warning [SolnonexTouchController]: Two or more cameras " +
        "emit touch signals on the Emergency layer. This may result in " +
        "repeated or spurious events.", this.gameObject);
  }



  /// <summary>
  /// Runs in LateUpdate, after every Update of this frame, so the buttons' per-frame timers have
  /// already advanced before new touches arrive.
  /// </summary>
  void LateUpdate()
  {
    // While paused, each frame sets the flag and then clears it and returns at once. Nothing is
    // dispatched, and no Ended is sent for a finger lifted during the pause.
    if (Time.timeScale <= 0)
      ignoreTouchsUntilNextFrame = true;

    if (this.ignoreTouchsUntilNextFrame)
    {
      ignoreTouchsUntilNextFrame = false;
      return;
    }




    Vector2 finger_position; //current finger's position
    Vector2 finger_delta_position; //current finger's delta position
    TouchPhase current_touch_phase; //current finger's state
    int finger_id; //touch's identifier




    // Every platform other than Android and iPhone takes this branch: mouse emulation, or, with
    // unituio, touches rebuilt from Input.
    if (Application.platform != RuntimePlatform.Android &&
    Application.platform != RuntimePlatform.IPhonePlayer)
    {
      //emulates touchs in Windows replacing screen touch with mouse use


      if (!this.unituio)
      {
        //obtains absolute position and relative position between current and
        //last frame and sets delta and mouse touch phase
        this.mouseDeltaPosition = new Vector2(Input.mousePosition.x,
          Input.mousePosition.y) - this.mousePosition;

        this.mousePosition = new Vector2(Input.mousePosition.x,
          Input.mousePosition.y);

        finger_id = this.mouseID;


        // Only the left button counts. With no button held the frame returns early, so hovering
        // never reaches any processor.
        if (Input.GetMouseButtonDown(0))
          this.mousePhase = TouchPhase.Began;
        else if (Input.GetMouseButtonUp(0))
          this.mousePhase = TouchPhase.Ended;
        else if (Input.GetMouseButton(0))
        {
          // A held button with no movement since the last frame is reported as Stationary.
          if (this.mouseDeltaPosition == Vector2.zero)
            this.mousePhase = TouchPhase.Stationary;
          else
            this.mousePhase = TouchPhase.Moved;
        }
        else
          return;

        finger_position = this.mousePosition; //returns absolute position
        finger_delta_position = this.mouseDeltaPosition; //returns relative position
        current_touch_phase = this.mousePhase; //returns touch state (began, ended, moved, etc)


        //resets controller state
        this.consume_touch_event = false;


        //traverses from near-most to far-most camera
        for (int i = 0; i < TouchCameras.Length; i++)
        {
          if (!this.TouchCameras[i].camera.enabled)
            continue;

          //GUI events are processed
          if (this.TouchCameras[i].TouchesGuiLayer)
          {
            // Once a processor has consumed the touch, later cameras get nothing, except that
            // Ended is passed as Canceled so they can drop any pressed state.
            if (!this.consume_touch_event)
              this.GuiTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, current_touch_phase,
                TouchCameras[i].camera);
            else if (current_touch_phase == TouchPhase.Ended)
              this.GuiTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, TouchPhase.Canceled,
                TouchCameras[i].camera);
          }

          //2D events are processed
          if (this.TouchCameras[i].TouchesGameLayer)
          {
            if (!this.consume_touch_event)
              this.GameTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, current_touch_phase,
                TouchCameras[i].camera);
            else if (current_touch_phase == TouchPhase.Ended)
              this.GameTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, TouchPhase.Canceled,
                TouchCameras[i].camera);
          }

          //emergency layer events are processed
          if (this.TouchCameras[i].TouchesEmergencyLayer)
          {
            if (!this.consume_touch_event)
              this.EmergencyTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, current_touch_phase,
                TouchCameras[i].camera);
            else if (current_touch_phase == TouchPhase.Ended)
              this.EmergencyTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, TouchPhase.Canceled,
                TouchCameras[i].camera);
          }
        }
      }
      else
      {
        // Rebuilt every frame. Phases are checked against last_touches so that each id starts with
        // Began and finishes with Ended.
        List<UnituioTouch> touches = new List<UnituioTouch>();
        for (int i = 0; i < Input.touchCount; i++)
        {
          Touch current_touch = Input.GetTouch(i);
          UnituioTouch my_unituio_touch = new UnituioTouch();

          my_unituio_touch.Position = new Vector2(0.0f,0.0f);
          my_unituio_touch.DeltaPosition = new Vector2(0.0f,0.0f);
          my_unituio_touch.Phase = current_touch.phase;
          my_unituio_touch.FingerId = current_touch.fingerId;

          // Canceled is treated as Ended, so each touch has only one way to finish.
          if(my_unituio_touch.Phase == UnityEngine.TouchPhase.Canceled)
            my_unituio_touch.Phase = UnityEngine.TouchPhase.Ended;

          // A Began for an id that is already tracked becomes Moved, so a button never gets two
          // begins for one finger.
          if(my_unituio_touch.Phase == UnityEngine.TouchPhase.Began &&
          UnituioAuxTouchListCountains(this.last_touches, current_touch.fingerId))
            my_unituio_touch.Phase = UnityEngine.TouchPhase.Moved;

          // An id not seen last frame is promoted to Began whatever phase it reports.
          if(!UnituioAuxTouchListCountains(this.last_touches, current_touch.fingerId) &&
          my_unituio_touch.Phase != UnityEngine.TouchPhase.Began)
            my_unituio_touch.Phase = UnityEngine.TouchPhase.Began;

          Vector2 finger_current_position = current_touch.position;
          Vector2 finger_last_position = finger_current_position;
          for (int k = 0; k < this.last_touches.Count; k++)
            if (this.last_touches[k].FingerId == current_touch.fingerId)
              finger_last_position = this.last_touches[k].Position;
          my_unituio_touch.Position = finger_current_position;

          if (my_unituio_touch.Phase != TouchPhase.Began)
            my_unituio_touch.DeltaPosition = finger_current_position - finger_last_position;
          else
            my_unituio_touch.DeltaPosition = new Vector2(0.0f,0.0f);

          touches.Add(my_unituio_touch);

        }

        // An id tracked last frame but missing now gets a synthetic Ended at its last stored
        // position, so its button is released.
        for(int counter = 0; counter < last_touches.Count; counter++)
        {
          if (!UnituioAuxTouchListCountains(touches, last_touches[counter].FingerId))
          {
            UnituioTouch pending_ended_touch = last_touches[counter];
            pending_ended_touch.Phase = UnityEngine.TouchPhase.Ended;
            touches.Add(pending_ended_touch);
          }
        }




        // The consume flag is reset per touch, so one finger consuming does not block the other
        // fingers in the same frame.
        for (int i = 0; i < touches.Count; i++)
        {
          //resets controller state
          this.consume_touch_event = false;
          //traverses from near-most to far-most camera
          for (int j = 0; j < TouchCameras.Length; j++)
          {
            if (!this.TouchCameras[j].camera.enabled)
              continue;

            //GUI events are processed
            if (this.TouchCameras[j].TouchesGuiLayer)
            {
              if (!this.consume_touch_event)
                  this.GuiTouchProcessor.ProcessTouch(
                  touches[i].FingerId,
                  touches[i].Position,
                  touches[i].DeltaPosition,
                  touches[i].Phase,
                  TouchCameras[j].camera);
              else
              {
                UnituioTouch my_touch = touches[i];
                if(my_touch.Phase == UnityEngine.TouchPhase.Ended)
                  this.GuiTouchProcessor.ProcessTouch(
                  touches[i].FingerId,
                  touches[i].Position,
                  touches[i].DeltaPosition,
                  TouchPhase.Canceled,
                  TouchCameras[j].camera);
              }
            }

            //2D events are processed
            if (this.TouchCameras[j].TouchesGameLayer)
            {
              if (!this.consume_touch_event)
                this.GameTouchProcessor.ProcessTouch(
                touches[i].FingerId,
                touches[i].Position,
                touches[i].DeltaPosition,
                touches[i].Phase,
                TouchCameras[j].camera);
              else
              {
                UnituioTouch my_touch = touches[i];
                if(my_touch.Phase == UnityEngine.TouchPhase.Ended)
                  this.GameTouchProcessor.ProcessTouch(
                  touches[i].FingerId,
                  touches[i].Position,
                  touches[i].DeltaPosition,
                  TouchPhase.Canceled,
                  TouchCameras[j].camera);
              }
            }

            //emergency layer events are processed
            if (this.TouchCameras[j].TouchesEmergencyLayer)
            {
              if (!this.consume_touch_event)
                this.EmergencyTouchProcessor.ProcessTouch(
                touches[i].FingerId,
                touches[i].Position,
                touches[i].DeltaPosition,
                touches[i].Phase,
                TouchCameras[j].camera);
              else
              {
                UnituioTouch my_touch = touches[i];
                if(my_touch.Phase == UnityEngine.TouchPhase.Ended)
                  this.EmergencyTouchProcessor.ProcessTouch(
                  touches[i].FingerId,
                  touches[i].Position,
                  touches[i].DeltaPosition,
                  TouchPhase.Canceled,
                  TouchCameras[j].camera);
              }
            }
          }
        }
        // Only touches still alive are carried over; ended ones are forgotten here.
        last_touches.Clear();
        for(int counter = 0; counter < touches.Count; counter++)
        {
          UnituioTouch ut = touches[counter];
          if(ut.Phase != TouchPhase.Ended)
            if(touches[counter].Phase != TouchPhase.Canceled)
              this.last_touches.Add(touches[counter]);
        }
      }
    }
    else
    {
      //when is iOS and Android device


      for (int my_touch_index = 0; my_touch_index < Input.touchCount; my_touch_index++)
      {
        //initializes current touch structure
        Touch current_touch = Input.GetTouch(my_touch_index);

        finger_id = current_touch.fingerId;

        current_touch_phase = current_touch.phase;
        // Canceled is mapped to Ended for dispatch, but the raw phase is still used below to
        // decide when to drop the stored position.
        if (current_touch_phase == TouchPhase.Canceled)
          current_touch_phase = TouchPhase.Ended;

        finger_position = current_touch.position;
        // Delta is measured against the position stored last frame. The first time an id is seen
        // its delta is zero, e.g. a finger at (100,50) then (104,47) gives (4,-3) on the second
        // frame.
        if(positions.ContainsKey(finger_id))
          finger_delta_position = current_touch.position - positions[finger_id];
        else
        {
          finger_delta_position = Vector2.zero;
          positions.Add(finger_id, finger_delta_position);
        }

        // The entry is removed when the finger ends, so a reused finger id starts again with a
        // zero delta.
        if (current_touch.phase != TouchPhase.Ended && current_touch.phase != TouchPhase.Canceled)
          positions[finger_id] = finger_position;
        else
          positions.Remove(finger_id);



        //resets controller state
        this.consume_touch_event = false;


        //traverses from near-most to far-most camera
        for (int i = 0; i < TouchCameras.Length; i++)
        {
          if (!this.TouchCameras[i].camera.enabled)
            continue;


          //GUI events are processed
          if (this.TouchCameras[i].TouchesGuiLayer)
          {
            if (!this.consume_touch_event)
              this.GuiTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, current_touch_phase,
                TouchCameras[i].camera);
            else if (current_touch_phase == TouchPhase.Ended)
              this.GuiTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, TouchPhase.Canceled,
                TouchCameras[i].camera);
          }

          //2D events are processed
          if (this.TouchCameras[i].TouchesGameLayer)
          {
            if (!this.consume_touch_event)
              this.GameTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, current_touch_phase,
                TouchCameras[i].camera);
            else if (current_touch_phase == TouchPhase.Ended)
              this.GameTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, TouchPhase.Canceled,
                TouchCameras[i].camera);
          }

          //emergency layer events are processed
          if (this.TouchCameras[i].TouchesEmergencyLayer)
          {
            if (!this.consume_touch_event)
              this.EmergencyTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, current_touch_phase,
                TouchCameras[i].camera);
            else if (current_touch_phase == TouchPhase.Ended)
              this.EmergencyTouchProcessor.ProcessTouch(
                finger_id,
                finger_position, finger_delta_position, TouchPhase.Canceled,
                TouchCameras[i].camera);
          }
        }
      }
    }
  }



  /// <summary>
  /// Consumes the touch event to avoid concurrence in further GUI layers
  /// </summary>
  public void consumeTouchEvent()
  {
    // Stays set until LateUpdate resets it for the next touch, so it suppresses only the cameras
    // still left for this touch.
    this.consume_touch_event = true;
  }

  /// <summary>
  /// Validates that the instance has been created in scene and consumes the
  /// touch event in SolnonexTouchController
  /// </summary>
  public static void ConsumeTouchEvent()
  {
    // validateInstance only logs an error. With no instance, the next line still dereferences null
    // and throws.
    validateInstance();
    instance.consumeTouchEvent();
  }

  /// <summary>
  /// Returns whether or not the current touch event processes have already been
  /// consumed
  /// </summary>
  public bool touchEventConsumed()
  {
    return this.consume_touch_event;
  }

  /// <summary>
  /// Validates that the instance has been created in scene and returns whether
  /// or not the current touch event processes have already been consumed
  /// </summary>
  public static bool TouchEventConsumed()
  {
    validateInstance();
    return instance.touchEventConsumed();
  }

  /// <summary>
  /// Ensures that an instance is created in scene. This function is compulsory
  /// when using SolnonexTouchController's static functions
  /// </summary>
  public static void validateInstance()
  {
    if (instance == null)
      UnifyDebugger.LogError("Error [SolnonexTouchController]: no SolnonexTouchController " +
        "instance created in scene.");
  }


  /// <summary>
  /// Reorders the cameras by their depth. Leaving near-most cameras first
  /// </summary>
  /// <param name="cameras">list of cameras to reorder</param>
  protected void ReorderCamerasByDepth(ref SolnonexTouchableCameraSettings[] cameras)
  {
    // Returning 1 when camera1 has the smaller depth sorts by descending depth, so the
    // highest-depth camera (drawn last, on top) comes first. Array.Sort is unstable, so cameras
    // with equal depth have no fixed order.
    System.Array.Sort(cameras,
      delegate (SolnonexTouchableCameraSettings camera1, SolnonexTouchableCameraSettings camera2)
      {
        if (camera1.camera.depth < camera2.camera.depth)
          return 1;
        else if (camera1.camera.depth > camera2.camera.depth)
          return -1;

        return 0;
      }
    );
  }


  //auxiliar method


  //for unituio
  struct UnituioTouch
  {
    /// <summary>
    /// A value type. Changing a phase on a copy does not alter the list entry, so edited copies
    /// must be added back.
    /// </summary>
    public TouchPhase Phase;
    public Vector2 Position;
    public Vector2 DeltaPosition;
    public int FingerId;
  }

  //for unituio
  bool UnituioAuxTouchListCountains(List<UnituioTouch> list, int FingerId)
  {
    // Linear scan by finger id. The lists hold one entry per active finger, so this stays short.
    for(int i = 0; i < list.Count; i++)
    {
      if(list[i].FingerId == FingerId)
        return true;
    }
    return false;
  }
}

/// <summary>
/// Solnonex touchable camera settings. Cameras marked as determined layer will emit
/// touch signals to reach SolnonexTouchController
/// </summary>
[System.Serializable]
public class SolnonexTouchableCameraSettings
{
  public Camera camera;
  public bool TouchesGuiLayer;
  public bool TouchesGameLayer;
  public bool TouchesEmergencyLayer;
}
