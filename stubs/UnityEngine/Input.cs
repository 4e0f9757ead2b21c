// Stand-in for UnityEngine's Input, Touch, TouchPhase, Gyroscope, Compass, LocationService, LocationInfo,
// LocationServiceStatus and IMECompositionMode (engine stand-in; see README).
//
// Feed API (public static, for the host or a test; nothing here reads real devices):
//   Touches (a touch stays until it is ended; at the end of each frame Began/Moved become Stationary
//   with zero delta and Ended/Canceled touches are removed):
//     Input.SetTouches(params Touch[] touches)            replace the whole touch list for this frame
//     Input.BeginTouch(int fingerId, Vector2 position)    add a touch in phase Began (tapCount 1)
//     Input.MoveTouch(int fingerId, Vector2 position)     phase Moved, deltaPosition from the last position
//     Input.EndTouch(int fingerId, bool canceled = false) phase Ended (or Canceled) for this frame
//   Mouse:
//     Input.SetMousePosition(Vector3 position)
//     Input.SetMouseButton(int button, bool pressed)      edges give GetMouseButtonDown/Up this frame
//     Input.SetMouseScrollDelta(Vector2 delta)            cleared at the end of the frame
//   Keys:
//     Input.SetKey(KeyCode key, bool pressed)             edges give GetKeyDown/Up this frame
//     Input.AddInputString(string text)                   Input.inputString for this frame
//   Sensors:
//     Input.SetAcceleration(Vector3 acceleration)
//     Input.SetDeviceOrientation(DeviceOrientation orientation)   also auto-rotates Screen (see Screen.cs)
//     Input.SetGyro(Quaternion attitude, Vector3 rotationRate, Vector3 gravity, Vector3 userAcceleration)
//     Input.SetCompass(float magneticHeading, float trueHeading, float headingAccuracy, Vector3 rawVector)
//     Input.SetLocationEnabledByUser(bool enabled)        (default false)
//     Input.SetLocation(float latitude, float longitude, float altitude, float horizontalAccuracy, float verticalAccuracy)
//       a started service turns Running once a location has been fed; Start() without user permission gives Failed
//   Input.Reset()                                      back to the initial state (between tests)
// Input.EndFrame() (internal) is called by EngineHost at the end of every frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2
    }

    public enum LocationServiceStatus
    {
        Stopped = 0,
        Initializing = 1,
        Running = 2,
        Failed = 3
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public float radius { get; set; }
        public float radiusVariance { get; set; }
    }

    public struct LocationInfo
    {
        internal float m_Latitude;
        internal float m_Longitude;
        internal float m_Altitude;
        internal float m_HorizontalAccuracy;
        internal float m_VerticalAccuracy;
        internal double m_Timestamp;

        public float latitude { get { return m_Latitude; } }
        public float longitude { get { return m_Longitude; } }
        public float altitude { get { return m_Altitude; } }
        public float horizontalAccuracy { get { return m_HorizontalAccuracy; } }
        public float verticalAccuracy { get { return m_VerticalAccuracy; } }
        public double timestamp { get { return m_Timestamp; } }
    }

    public class LocationService
    {
        internal bool m_EnabledByUser;
        internal bool m_HasData;
        internal LocationInfo m_LastData;
        internal LocationServiceStatus m_Status = LocationServiceStatus.Stopped;

        public bool isEnabledByUser { get { return m_EnabledByUser; } }
        public LocationServiceStatus status { get { return m_Status; } }

        public LocationInfo lastData { get { return m_LastData; } }

        public void Start() { Start(10f, 10f); }
        public void Start(float desiredAccuracyInMeters) { Start(desiredAccuracyInMeters, 10f); }

        /// <summary>
        /// Both distances are ignored here, while Unity passes them to the platform location
        /// service to set its accuracy and update distance; the status here depends only on the fed
        /// permission flag and on whether Input.SetLocation has run.
        /// </summary>
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            if (!m_EnabledByUser) m_Status = LocationServiceStatus.Failed;
            else m_Status = m_HasData ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;
        }

        public void Stop() { m_Status = LocationServiceStatus.Stopped; }
    }

    public class Gyroscope
    {
        internal Quaternion m_Attitude = Quaternion.identity;
        internal Vector3 m_RotationRate;
        internal Vector3 m_Gravity;
        internal Vector3 m_UserAcceleration;

        /// <summary>
        /// Both properties are only stored: readings come from Input.SetGyro whether or not enabled
        /// is true, and nothing is sampled on updateInterval, whereas in Unity they switch the
        /// gyroscope on and set how often it reports.
        /// </summary>
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 1f / 60f;
        public Quaternion attitude { get { return m_Attitude; } }
        public Vector3 rotationRate { get { return m_RotationRate; } }
        /// <summary>
        /// Returns the same fed value as rotationRate, unlike Unity, where the unbiased rate is
        /// drift-corrected and generally differs.
        /// </summary>
        public Vector3 rotationRateUnbiased { get { return m_RotationRate; } }
        public Vector3 gravity { get { return m_Gravity; } }
        public Vector3 userAcceleration { get { return m_UserAcceleration; } }
    }

    public class Compass
    {
        internal float m_MagneticHeading;
        internal float m_TrueHeading;
        internal float m_HeadingAccuracy;
        internal Vector3 m_RawVector;
        internal double m_Timestamp;

        /// <summary>
        /// Only stored; the heading fields change only through Input.SetCompass, while in Unity
        /// enabling the compass starts the sensor.
        /// </summary>
        public bool enabled { get; set; }
        public float magneticHeading { get { return m_MagneticHeading; } }
        public float trueHeading { get { return m_TrueHeading; } }
        public float headingAccuracy { get { return m_HeadingAccuracy; } }
        public Vector3 rawVector { get { return m_RawVector; } }
        public double timestamp { get { return m_Timestamp; } }
    }

    public static class Input
    {
        private const int MouseButtons = 7;

        private static readonly List<Touch> s_Touches = new List<Touch>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly StringBuilder s_InputString = new StringBuilder();
        private static Vector3 s_MousePosition;
        private static Vector2 s_MouseScrollDelta;
        private static Vector3 s_Acceleration;
        private static DeviceOrientation s_DeviceOrientation = DeviceOrientation.Unknown;
        private static Gyroscope s_Gyro = new Gyroscope();
        private static Compass s_Compass = new Compass();
        private static LocationService s_Location = new LocationService();
        private static Dictionary<string, KeyCode> s_KeyNames;

        /// <summary>
        /// Only stored: setting it to false does not cut the fed touches down to one, as Unity's
        /// setting does.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Always true, unlike Unity, which reports whether the device supports touch and gives
        /// false on most desktop machines.
        /// </summary>
        public static bool touchSupported { get { return true; } }
        /// <summary>
        /// Only stored; in Unity it switches the input method editor on or off, here it affects
        /// nothing.
        /// </summary>
        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;

        // ---- touches ----

        public static int touchCount { get { return s_Touches.Count; } }

        public static Touch[] touches { get { return s_Touches.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count)
                throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        public static void SetTouches(params Touch[] touches)
        {
            s_Touches.Clear();
            if (touches != null) s_Touches.AddRange(touches);
        }

        private static int FindTouch(int fingerId)
        {
            for (int i = 0; i < s_Touches.Count; i++)
            {
                if (s_Touches[i].fingerId == fingerId) return i;
            }
            return -1;
        }

        public static void BeginTouch(int fingerId, Vector2 position)
        {
            Touch t = new Touch();
            t.fingerId = fingerId;
            t.position = position;
            t.rawPosition = position;
            t.deltaPosition = Vector2.zero;
            t.deltaTime = 0f;
            t.tapCount = 1;
            t.phase = TouchPhase.Began;
            t.pressure = 1f;
            t.maximumPossiblePressure = 1f;
            int i = FindTouch(fingerId);
            if (i >= 0) s_Touches[i] = t;
            else s_Touches.Add(t);
        }

        public static void MoveTouch(int fingerId, Vector2 position)
        {
            int i = FindTouch(fingerId);
            if (i < 0)
            {
                BeginTouch(fingerId, position);
                return;
            }
            Touch t = s_Touches[i];
            t.deltaPosition = position - t.position;
            t.deltaTime = Time.deltaTime;
            t.position = position;
            t.rawPosition = position;
            if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved;
            s_Touches[i] = t;
        }

        public static void EndTouch(int fingerId, bool canceled = false)
        {
            int i = FindTouch(fingerId);
            if (i < 0) return;
            Touch t = s_Touches[i];
            t.phase = canceled ? TouchPhase.Canceled : TouchPhase.Ended;
            s_Touches[i] = t;
        }

        // ---- mouse ----

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return s_MouseScrollDelta; } }

        public static void SetMousePosition(Vector3 position) { s_MousePosition = position; }

        public static void SetMouseScrollDelta(Vector2 delta) { s_MouseScrollDelta = delta; }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (button < 0 || button >= MouseButtons) throw new ArgumentException("Invalid mouse button index: " + button);
            SetKey(KeyCode.Mouse0 + button, pressed);
        }

        public static bool GetMouseButton(int button) { return s_Held.Contains(MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return s_Down.Contains(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return s_Up.Contains(MouseKey(button)); }

        private static KeyCode MouseKey(int button)
        {
            if (button < 0 || button >= MouseButtons) throw new ArgumentException("Invalid mouse button index!");
            return KeyCode.Mouse0 + button;
        }

        // ---- keys ----

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                if (s_Held.Add(key)) s_Down.Add(key);
            }
            else
            {
                if (s_Held.Remove(key)) s_Up.Add(key);
            }
        }

        public static void AddInputString(string text) { s_InputString.Append(text); }

        public static string inputString { get { return s_InputString.ToString(); } }

        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return s_Held.Contains(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return s_Down.Contains(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return s_Up.Contains(KeyFromName(name)); }

        // Unity's key names: "a", "1", "up", "space", "left shift", "[1]", "f1", "mouse 0", ...
        private static KeyCode KeyFromName(string name)
        {
            // Only the names in this table resolve, so names Unity also accepts, such as the
            // joystick buttons, "caps lock" or "numlock", throw ArgumentException here; the table
            // is built once, on the first lookup.
            if (s_KeyNames == null)
            {
                var d = new Dictionary<string, KeyCode>(StringComparer.Ordinal);
                for (char c = 'a'; c <= 'z'; c++) d[c.ToString()] = KeyCode.A + (c - 'a');
                for (int i = 0; i <= 9; i++)
                {
                    d[i.ToString()] = KeyCode.Alpha0 + i;
                    d["[" + i + "]"] = KeyCode.Keypad0 + i;
                }
                for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + (i - 1);
                for (int i = 0; i < MouseButtons; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
                d["up"] = KeyCode.UpArrow; d["down"] = KeyCode.DownArrow;
                d["left"] = KeyCode.LeftArrow; d["right"] = KeyCode.RightArrow;
                d["space"] = KeyCode.Space; d["escape"] = KeyCode.Escape; d["return"] = KeyCode.Return;
                d["enter"] = KeyCode.KeypadEnter; d["backspace"] = KeyCode.Backspace; d["tab"] = KeyCode.Tab;
                d["delete"] = KeyCode.Delete; d["insert"] = KeyCode.Insert; d["home"] = KeyCode.Home;
                d["end"] = KeyCode.End; d["page up"] = KeyCode.PageUp; d["page down"] = KeyCode.PageDown;
                d["left shift"] = KeyCode.LeftShift; d["right shift"] = KeyCode.RightShift;
                d["left ctrl"] = KeyCode.LeftControl; d["right ctrl"] = KeyCode.RightControl;
                d["left alt"] = KeyCode.LeftAlt; d["right alt"] = KeyCode.RightAlt;
                d["left cmd"] = KeyCode.LeftCommand; d["right cmd"] = KeyCode.RightCommand;
                d["[.]"] = KeyCode.KeypadPeriod; d["[/]"] = KeyCode.KeypadDivide; d["[*]"] = KeyCode.KeypadMultiply;
                d["[-]"] = KeyCode.KeypadMinus; d["[+]"] = KeyCode.KeypadPlus; d["equals"] = KeyCode.KeypadEquals;
                d["-"] = KeyCode.Minus; d["="] = KeyCode.Equals; d[","] = KeyCode.Comma; d["."] = KeyCode.Period;
                d["/"] = KeyCode.Slash; d[";"] = KeyCode.Semicolon; d["'"] = KeyCode.Quote;
                d["["] = KeyCode.LeftBracket; d["]"] = KeyCode.RightBracket; d["\\"] = KeyCode.Backslash;
                d["`"] = KeyCode.BackQuote;
                s_KeyNames = d;
            }
            KeyCode key;
            if (name != null && s_KeyNames.TryGetValue(name, out key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // ---- sensors ----

        public static Vector3 acceleration { get { return s_Acceleration; } }
        public static DeviceOrientation deviceOrientation { get { return s_DeviceOrientation; } }
        public static Gyroscope gyro { get { return s_Gyro; } }
        public static Compass compass { get { return s_Compass; } }
        public static LocationService location { get { return s_Location; } }

        public static void SetAcceleration(Vector3 value) { s_Acceleration = value; }

        public static void SetDeviceOrientation(DeviceOrientation orientation)
        {
            s_DeviceOrientation = orientation;
            Screen.OnDeviceOrientation(orientation);
        }

        public static void SetGyro(Quaternion attitude, Vector3 rotationRate, Vector3 gravity, Vector3 userAcceleration)
        {
            s_Gyro.m_Attitude = attitude;
            s_Gyro.m_RotationRate = rotationRate;
            s_Gyro.m_Gravity = gravity;
            s_Gyro.m_UserAcceleration = userAcceleration;
        }

        private static double UnixNow()
        {
            return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static void SetCompass(float magneticHeading, float trueHeading, float headingAccuracy, Vector3 rawVector)
        {
            s_Compass.m_MagneticHeading = magneticHeading;
            s_Compass.m_TrueHeading = trueHeading;
            s_Compass.m_HeadingAccuracy = headingAccuracy;
            s_Compass.m_RawVector = rawVector;
            s_Compass.m_Timestamp = UnixNow();
        }

        public static void SetLocationEnabledByUser(bool enabled)
        {
            s_Location.m_EnabledByUser = enabled;
            if (!enabled && s_Location.m_Status != LocationServiceStatus.Stopped)
                s_Location.m_Status = LocationServiceStatus.Failed;
        }

        public static void SetLocation(float latitude, float longitude, float altitude, float horizontalAccuracy, float verticalAccuracy)
        {
            LocationInfo info = new LocationInfo();
            info.m_Latitude = latitude;
            info.m_Longitude = longitude;
            info.m_Altitude = altitude;
            info.m_HorizontalAccuracy = horizontalAccuracy;
            info.m_VerticalAccuracy = verticalAccuracy;
            info.m_Timestamp = UnixNow();
            s_Location.m_LastData = info;
            s_Location.m_HasData = true;
            if (s_Location.m_Status == LocationServiceStatus.Initializing)
                s_Location.m_Status = LocationServiceStatus.Running;
        }

        // ---- frame and reset ----

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_InputString.Clear();
            s_MouseScrollDelta = Vector2.zero;
            for (int i = s_Touches.Count - 1; i >= 0; i--)
            {
                Touch t = s_Touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    s_Touches.RemoveAt(i);
                    continue;
                }
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
        }

        public static void Reset()
        {
            s_Touches.Clear();
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_InputString.Clear();
            s_MousePosition = Vector3.zero;
            s_MouseScrollDelta = Vector2.zero;
            s_Acceleration = Vector3.zero;
            s_DeviceOrientation = DeviceOrientation.Unknown;
            s_Gyro = new Gyroscope();
            s_Compass = new Compass();
            s_Location = new LocationService();
            multiTouchEnabled = true;
            imeCompositionMode = IMECompositionMode.Auto;
        }
    }
}
