// Stand-in for UnityEngine's Screen, ScreenOrientation, DeviceOrientation and SleepTimeout (engine stand-in; see README).
//
// Feed API (public static, for the host or a test):
//   Screen.SetSize(int width, int height)   screen size in pixels (default 1024 x 768, landscape)
//   Screen.SetDpi(float dpi)                (default 96)
//   Screen.Reset()                       back to the defaults (between tests)
// Setting Screen.orientation to a fixed orientation swaps width and height when the aspect does not
// match it. With ScreenOrientation.AutoRotation, Input.SetDeviceOrientation rotates the screen to the
// device orientation when the matching autorotateTo* flag is on. Reading Screen.orientation always
// gives the current fixed orientation.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        private static int s_Width = 1024;
        private static int s_Height = 768;
        private static float s_Dpi = 96f;
        private static ScreenOrientation s_Orientation = ScreenOrientation.LandscapeLeft;
        private static bool s_AutoRotation;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get { return s_Dpi; } }

        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetSize(int width, int height)
        {
            s_Width = width;
            s_Height = height;
            bool portrait = height > width;
            if (portrait && IsLandscape(s_Orientation)) s_Orientation = ScreenOrientation.Portrait;
            else if (!portrait && width != height && !IsLandscape(s_Orientation)) s_Orientation = ScreenOrientation.LandscapeLeft;
        }

        public static void SetDpi(float dpi) { s_Dpi = dpi; }

        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set
            {
                if (value == ScreenOrientation.AutoRotation)
                {
                    s_AutoRotation = true;
                    DeviceOrientation device = Input.deviceOrientation;
                    if (device >= DeviceOrientation.Portrait && device <= DeviceOrientation.LandscapeRight)
                        OnDeviceOrientation(device);
                    return;
                }
                if (value == ScreenOrientation.Unknown) return;
                s_AutoRotation = false;
                Rotate(value);
            }
        }

        private static bool IsLandscape(ScreenOrientation o)
        {
            return o == ScreenOrientation.LandscapeLeft || o == ScreenOrientation.LandscapeRight;
        }

        private static void Rotate(ScreenOrientation value)
        {
            bool wantLandscape = IsLandscape(value);
            bool isLandscape = s_Width >= s_Height;
            if (wantLandscape != isLandscape && s_Width != s_Height)
            {
                int t = s_Width;
                s_Width = s_Height;
                s_Height = t;
            }
            s_Orientation = value;
        }

        internal static void OnDeviceOrientation(DeviceOrientation device)
        {
            if (!s_AutoRotation) return;
            switch (device)
            {
                case DeviceOrientation.Portrait:
                    if (autorotateToPortrait) Rotate(ScreenOrientation.Portrait);
                    break;
                case DeviceOrientation.PortraitUpsideDown:
                    if (autorotateToPortraitUpsideDown) Rotate(ScreenOrientation.PortraitUpsideDown);
                    break;
                case DeviceOrientation.LandscapeLeft:
                    if (autorotateToLandscapeLeft) Rotate(ScreenOrientation.LandscapeLeft);
                    break;
                case DeviceOrientation.LandscapeRight:
                    if (autorotateToLandscapeRight) Rotate(ScreenOrientation.LandscapeRight);
                    break;
            }
        }

        public static void Reset()
        {
            s_Width = 1024;
            s_Height = 768;
            s_Dpi = 96f;
            s_Orientation = ScreenOrientation.LandscapeLeft;
            s_AutoRotation = false;
            autorotateToPortrait = true;
            autorotateToPortraitUpsideDown = true;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
