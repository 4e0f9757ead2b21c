// Stand-in for UnityEngine's SystemInfo, RuntimePlatform, SystemLanguage, NetworkReachability, Handheld,
// FullScreenMovieControlMode, FullScreenMovieScalingMode, TouchScreenKeyboard and TouchScreenKeyboardType
// (engine stand-in; see README).
//
// Feed API (public static, for the host or a test):
//   SystemInfo.SetDevice(string deviceUniqueIdentifier, string deviceModel)
//       defaults: a SHA-1 hex of the machine and user name, and "Unify Host"
//   SystemInfo.SetSensorSupport(bool gyroscope, bool locationService, bool accelerometer)   (defaults false, a desktop)
//   Handheld.lastMovie holds the path of the last PlayFullScreenMovie call (nothing is played).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class SystemInfo
    {
        private static string s_UniqueId = DefaultUniqueId();
        private static string s_Model = "Unify Host";
        private static bool s_Gyro;
        private static bool s_Location;
        private static bool s_Accelerometer;

        private static string DefaultUniqueId()
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static string deviceUniqueIdentifier { get { return s_UniqueId; } }
        public static string deviceModel { get { return s_Model; } }
        public static bool supportsGyroscope { get { return s_Gyro; } }
        public static bool supportsLocationService { get { return s_Location; } }
        public static bool supportsAccelerometer { get { return s_Accelerometer; } }

        public static void SetDevice(string deviceUniqueIdentifier, string deviceModel)
        {
            s_UniqueId = deviceUniqueIdentifier;
            s_Model = deviceModel;
        }

        public static void SetSensorSupport(bool gyroscope, bool locationService, bool accelerometer)
        {
            s_Gyro = gyroscope;
            s_Location = locationService;
            s_Accelerometer = accelerometer;
        }
    }

    public enum FullScreenMovieControlMode
    {
        Full = 0,
        Minimal = 1,
        CancelOnInput = 2,
        Hidden = 3
    }

    public enum FullScreenMovieScalingMode
    {
        None = 0,
        AspectFit = 1,
        AspectFill = 2,
        Fill = 3
    }

    public static class Handheld
    {
        public static string lastMovie { get; private set; }

        // Plain: nothing is played; the call returns at once as if the movie had ended.
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            lastMovie = path;
            return true;
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
        NintendoNetworkAccount = 8,
        Social = 9,
        Search = 10,
        DecimalPad = 11
    }

    // Plain: no keyboard is shown; the object keeps its text and active state.
    public class TouchScreenKeyboard
    {
        private bool m_Active;

        public static bool hideInput { get; set; }
        /// <summary>
        /// Always true in this stub, whereas Unity reports false on platforms without an on-screen
        /// keyboard, such as desktop players.
        /// </summary>
        public static bool isSupported { get { return true; } }

        public string text { get; set; }
        /// <summary>
        /// done and wasCanceled can be set from outside in this stub; in Unity both are read-only.
        /// </summary>
        public bool done { get; set; }
        public bool wasCanceled { get; set; }
        public TouchScreenKeyboardType type { get; private set; }

        public bool active
        {
            get { return m_Active; }
            set
            {
                m_Active = value;
                if (!value) done = true;
            }
        }

        public TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            // autocorrection, multiline, secure, alert and textPlaceholder are ignored in this
            // stub, while Unity uses them to configure the keyboard it shows.
            this.text = text ?? string.Empty;
            type = keyboardType;
            m_Active = true;
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return new TouchScreenKeyboard(text, keyboardType, autocorrection, multiline, secure, alert, textPlaceholder);
        }
    }
}
