// Stand-in for the Vuforia AR engine's CameraDevice (plain; see README).
namespace Vuforia
{
    /// <summary>
    /// The AR camera: keeps its direction, video mode, focus mode and whether it is open and
    /// running, with Vuforia's rules (Init once before Deinit, Start only after Init). No frames
    /// are captured.
    /// </summary>
    public class CameraDevice
    {
        public enum CameraDeviceMode
        {
            MODE_DEFAULT = -1,
            MODE_OPTIMIZE_SPEED = -2,
            MODE_OPTIMIZE_QUALITY = -3
        }

        public enum CameraDirection
        {
            CAMERA_DEFAULT,
            CAMERA_BACK,
            CAMERA_FRONT
        }

        public enum FocusMode
        {
            FOCUS_MODE_NORMAL = 0,
            FOCUS_MODE_CONTINUOUSAUTO = 2
        }

        private static CameraDevice instance;

        private bool initialized;
        private bool running;
        private CameraDirection direction = CameraDirection.CAMERA_DEFAULT;
        private CameraDeviceMode videoMode = CameraDeviceMode.MODE_DEFAULT;
        private FocusMode focusMode = FocusMode.FOCUS_MODE_NORMAL;

        public static CameraDevice Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CameraDevice();
                }
                return instance;
            }
        }

        public bool Init(CameraDirection cameraDirection)
        {
            if (initialized)
            {
                return false;
            }
            initialized = true;
            direction = cameraDirection;
            videoMode = CameraDeviceMode.MODE_DEFAULT;
            return true;
        }

        public bool Deinit()
        {
            if (!initialized)
            {
                return false;
            }
            running = false;
            initialized = false;
            return true;
        }

        public bool Start()
        {
            if (!initialized || running)
            {
                return false;
            }
            running = true;
            return true;
        }

        public bool Stop()
        {
            if (!running)
            {
                return false;
            }
            running = false;
            return true;
        }

        public bool SelectVideoMode(CameraDeviceMode mode)
        {
            if (!initialized)
            {
                return false;
            }
            videoMode = mode;
            return true;
        }

        public bool GetSelectedVideoMode(out CameraDeviceMode mode)
        {
            mode = videoMode;
            return initialized;
        }

        public CameraDirection GetCameraDirection()
        {
            return direction;
        }

        public bool SetFocusMode(FocusMode mode)
        {
            if (!initialized)
            {
                return false;
            }
            // Any mode is accepted once the camera is initialized, whereas Vuforia returns false
            // for a focus mode the device does not support (callers fall back on that false).
            focusMode = mode;
            return true;
        }
    }
}
