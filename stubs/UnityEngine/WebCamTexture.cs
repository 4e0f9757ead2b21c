// Stand-in for UnityEngine's WebCamTexture and WebCamDevice (engine stand-in; see README).
using System;

namespace UnityEngine
{
    /// <summary>A camera device. The host builds them for <see cref="WebCamTexture.devices"/>.</summary>
    public struct WebCamDevice
    {
        private readonly string m_Name;

        public WebCamDevice(string name)
        {
            m_Name = name;
        }

        public string name
        {
            get { return m_Name; }
        }
    }

    /// <summary>
    /// Camera image fed by the host: <see cref="devices"/> is settable (empty by default: no camera),
    /// and <see cref="SetFrame"/> delivers a frame (bottom-up rows, like GetPixels32). A delivered frame
    /// shows as didUpdateThisFrame during the first frame in which it is asked for. Until the first
    /// frame the size is 16x16, as in Unity.
    /// </summary>
    public class WebCamTexture : Texture
    {
        /// <summary>The host's camera devices.</summary>
        public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];

        private Color32[] m_Pixels = new Color32[16 * 16];
        private int m_Width = 16;
        private int m_Height = 16;
        private bool m_NewFrame;
        private int m_ReportedFrame = int.MinValue;

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle { get; set; }
        public bool videoVerticallyMirrored { get; set; }

        public WebCamTexture()
        {
            deviceName = devices != null && devices.Length > 0 ? devices[0].name : string.Empty;
        }

        public override int width
        {
            get { return m_Width; }
            set { }
        }

        public override int height
        {
            get { return m_Height; }
            set { }
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public bool didUpdateThisFrame
        {
            get
            {
                if (m_NewFrame && isPlaying)
                {
                    m_NewFrame = false;
                    m_ReportedFrame = Time.frameCount;
                }
                return m_ReportedFrame == Time.frameCount;
            }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        /// <summary>Host feed: a new camera frame (ignored while the texture is not playing).</summary>
        public void SetFrame(Color32[] pixels, int width, int height)
        {
            if (pixels == null) throw new ArgumentNullException("pixels");
            if (width <= 0 || height <= 0 || pixels.Length < width * height)
                throw new ArgumentException("WebCamTexture.SetFrame: " + pixels.Length + " pixels for " + width + "x" + height);
            if (!isPlaying) return;
            m_Pixels = new Color32[width * height];
            Array.Copy(pixels, m_Pixels, m_Pixels.Length);
            m_Width = width;
            m_Height = height;
            m_NewFrame = true;
        }
    }
}
