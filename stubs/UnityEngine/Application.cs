// Stand-in for UnityEngine's Application and UserAuthorization (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2,
    }

    /// <summary>
    /// The running application. What a player would get from its install the host sets:
    /// SetPaths (folders; default under ./UnifyData), SetPlatform (default WindowsPlayer, the
    /// project's desktop branch), SetInfo (product, company, bundle id), SetSystemLanguage,
    /// SetInternetReachability, SetUserAuthorization. OpenURL only records the URL in
    /// <see cref="LastOpenedURL"/> and logs it; Quit asks the engine loop to stop.
    /// </summary>
    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath;
        private static string s_StreamingAssetsPath;
        private static string s_PersistentDataPath;
        private static string s_TemporaryCachePath;
        private static RuntimePlatform s_Platform = RuntimePlatform.WindowsPlayer;
        private static SystemLanguage? s_SystemLanguage;
        private static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        private static UserAuthorization s_Granted = UserAuthorization.WebCam | UserAuthorization.Microphone;

        /// <summary>Every URL given to OpenURL, oldest first (no browser is opened).</summary>
        public static readonly List<string> LastOpenedURL = new List<string>();

        public static event LogCallback logMessageReceived;

        private Application()
        {
        }

        // ---- host API

        /// <summary>
        /// Sets the four folders (made absolute, '/' separated like Unity; persistent and cache folders
        /// are created). Null or empty keeps a default: ./UnifyData/Data, &lt;dataPath&gt;/StreamingAssets,
        /// ./UnifyData/Persistent, ./UnifyData/Temp. PlayerPrefs reloads from the new persistent folder.
        /// </summary>
        public static void SetPaths(string dataPath, string streamingAssetsPath, string persistentDataPath, string temporaryCachePath)
        {
            string root = Path.Combine(Directory.GetCurrentDirectory(), "UnifyData");
            s_DataPath = Full(string.IsNullOrEmpty(dataPath) ? Path.Combine(root, "Data") : dataPath);
            s_StreamingAssetsPath = Full(string.IsNullOrEmpty(streamingAssetsPath) ? Path.Combine(s_DataPath, "StreamingAssets") : streamingAssetsPath);
            s_PersistentDataPath = Full(string.IsNullOrEmpty(persistentDataPath) ? Path.Combine(root, "Persistent") : persistentDataPath);
            s_TemporaryCachePath = Full(string.IsNullOrEmpty(temporaryCachePath) ? Path.Combine(root, "Temp") : temporaryCachePath);
            Directory.CreateDirectory(s_PersistentDataPath);
            Directory.CreateDirectory(s_TemporaryCachePath);
        }

        private static string Full(string path)
        {
            return Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');
        }

        private static void EnsurePaths()
        {
            if (s_DataPath == null) SetPaths(null, null, null, null);
        }

        public static void SetPlatform(RuntimePlatform value)
        {
            s_Platform = value;
        }

        public static void SetInfo(string productName, string companyName, string bundleIdentifier)
        {
            Application.productName = productName;
            Application.companyName = companyName;
            Application.bundleIdentifier = bundleIdentifier;
        }

        public static void SetSystemLanguage(SystemLanguage value)
        {
            s_SystemLanguage = value;
        }

        public static void SetInternetReachability(NetworkReachability value)
        {
            s_Reachability = value;
        }

        /// <summary>What the user grants (default: everything).</summary>
        public static void SetUserAuthorization(UserAuthorization granted)
        {
            s_Granted = granted;
        }

        // ---- Unity API

        public static string dataPath
        {
            get { EnsurePaths(); return s_DataPath; }
        }

        public static string streamingAssetsPath
        {
            get { EnsurePaths(); return s_StreamingAssetsPath; }
        }

        public static string persistentDataPath
        {
            get { EnsurePaths(); return s_PersistentDataPath; }
        }

        public static string temporaryCachePath
        {
            get { EnsurePaths(); return s_TemporaryCachePath; }
        }

        public static RuntimePlatform platform
        {
            get { return s_Platform; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isWebPlayer
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return s_Platform == RuntimePlatform.Android || s_Platform == RuntimePlatform.IPhonePlayer; }
        }

        public static string productName { get; private set; } = "Unify";
        public static string companyName { get; private set; } = "Unify";
        public static string bundleIdentifier { get; private set; } = "com.unify.player";

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability
        {
            get { return s_Reachability; }
        }

        /// <summary>The host's choice, else the current UI culture's language (English when unknown).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                if (s_SystemLanguage.HasValue) return s_SystemLanguage.Value;
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "pt": return SystemLanguage.Portuguese;
                    case "es": return SystemLanguage.Spanish;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "it": return SystemLanguage.Italian;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return new AsyncOperation();
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return (s_Granted & mode) == mode;
        }

        public static void OpenURL(string url)
        {
            LastOpenedURL.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Runs script in the hosting web page; there is none on this player, so nothing happens.</summary>
        public static void ExternalEval(string script)
        {
        }

        public static void Quit()
        {
            EngineHost.RequestQuit();
        }

        // ---- levels (forwarded to SceneManager)

        public static void LoadLevel(string name)
        {
            SceneManager.LoadScene(name);
        }

        public static void LoadLevel(int index)
        {
            SceneManager.LoadScene(index);
        }

        public static void LoadLevelAdditive(int index)
        {
            SceneManager.LoadScene(index, LoadSceneMode.Additive);
        }

        public static string loadedLevelName
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        public static int loadedLevel
        {
            get { return SceneManager.GetActiveScene().buildIndex; }
        }

        public static int levelCount
        {
            get { return SceneManager.sceneCountInBuildSettings; }
        }

        /// <summary>True from a successful LoadLevel until the load happens (the next frame).</summary>
        public static bool isLoadingLevel
        {
            get { return SceneManager.IsLoading; }
        }

        // ---- log

        /// <summary>Called by Debug for every message.</summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }
}
