// Stand-in for UnityEngine's AudioClip and Microphone (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>A real sample buffer (interleaved floats); nothing is played.</summary>
    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        private AudioClip(string name, int lengthSamples, int channels, int frequency)
        {
            this.name = name;
            samples = Math.Max(0, lengthSamples);
            this.channels = Math.Max(1, channels);
            this.frequency = Math.Max(1, frequency);
            m_Data = new float[samples * this.channels];
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return (float)samples / frequency; }
        }

        /// <summary>The data is in memory from the start.</summary>
        public bool isReadyToPlay
        {
            get { return true; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("AudioClip.Create: length must be greater than zero");
            if (channels <= 0) throw new ArgumentException("AudioClip.Create: channels must be greater than zero");
            if (frequency <= 0) throw new ArgumentException("AudioClip.Create: frequency must be greater than zero");
            return new AudioClip(name, lengthSamples, channels, frequency);
        }

        /// <summary>Copies data.Length interleaved values from sample offsetSamples on, wrapping around like Unity.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (m_Data.Length == 0) return false;
            int start = (offsetSamples * channels) % m_Data.Length;
            if (start < 0) start += m_Data.Length;
            for (int i = 0; i < data.Length; i++)
                data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        /// <summary>Writes data from sample offsetSamples on, wrapping around like Unity.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (m_Data.Length == 0) return false;
            int start = (offsetSamples * channels) % m_Data.Length;
            if (start < 0) start += m_Data.Length;
            int n = Math.Min(data.Length, m_Data.Length);
            for (int i = 0; i < n; i++)
                m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }

        /// <summary>
        /// A clip from file bytes, named <paramref name="name"/>. WAV (RIFF PCM 8/16/24/32-bit, IEEE
        /// float 32-bit) is decoded; anything else gives a one-sample silent clip (no decoder here).
        /// </summary>
        internal static AudioClip FromFileBytes(byte[] data, string name)
        {
            AudioClip clip = TryDecodeWav(data, name);
            return clip ?? new AudioClip(name, 1, 1, 44100);
        }

        private static AudioClip TryDecodeWav(byte[] d, string name)
        {
            if (d == null || d.Length < 12) return null;
            if (Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return null;
            int format = 0, ch = 0, rate = 0, bits = 0;
            int pos = 12;
            while (pos + 8 <= d.Length)
            {
                string id = Encoding.ASCII.GetString(d, pos, 4);
                int size = BitConverter.ToInt32(d, pos + 4);
                int body = pos + 8;
                if (size < 0 || body + size > d.Length) size = d.Length - body;
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToInt16(d, body);
                    ch = BitConverter.ToInt16(d, body + 2);
                    rate = BitConverter.ToInt32(d, body + 4);
                    bits = BitConverter.ToInt16(d, body + 14);
                    if (format == 0xFFFE && size >= 26) format = BitConverter.ToInt16(d, body + 24);
                }
                else if (id == "data" && ch > 0 && rate > 0 && bits > 0)
                {
                    int bytesPer = bits / 8;
                    if (bytesPer == 0) return null;
                    int count = size / (bytesPer * ch);
                    AudioClip clip = new AudioClip(name, Math.Max(count, 1), ch, rate);
                    if (count == 0) return clip;
                    for (int i = 0; i < count * ch; i++)
                    {
                        int p = body + i * bytesPer;
                        float v;
                        if (format == 3 && bits == 32) v = BitConverter.ToSingle(d, p);
                        else if (bits == 8) v = (d[p] - 128) / 128f;
                        else if (bits == 16) v = BitConverter.ToInt16(d, p) / 32768f;
                        else if (bits == 24) v = ((d[p] << 8 | d[p + 1] << 16 | d[p + 2] << 24) >> 8) / 8388608f;
                        else if (bits == 32) v = BitConverter.ToInt32(d, p) / 2147483648f;
                        else return null;
                        clip.m_Data[i] = v;
                    }
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }
    }

    /// <summary>
    /// Recording devices fed by the host: <see cref="devices"/> is settable, and <see cref="Feed"/>
    /// writes samples into the clip of the running recording at the current position.
    /// </summary>
    public static class Microphone
    {
        private sealed class Recording
        {
            public AudioClip Clip;
            public bool Loop;
            public int Position;
        }

        private static readonly Dictionary<string, Recording> s_Recordings = new Dictionary<string, Recording>();

        /// <summary>Device names; the host may replace them. null in Start/End means the first (default) one.</summary>
        public static string[] devices { get; set; } = new[] { "Default Microphone" };

        private static string Key(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) ? string.Empty : deviceName;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (devices == null || devices.Length == 0)
            {
                Debug.LogError("Microphone.Start: no microphone device");
                return null;
            }
            if (lengthSec <= 0 || frequency <= 0)
            {
                Debug.LogError("Microphone.Start: length and frequency must be greater than zero");
                return null;
            }
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
            s_Recordings[Key(deviceName)] = new Recording { Clip = clip, Loop = loop };
            return clip;
        }

        public static void End(string deviceName)
        {
            s_Recordings.Remove(Key(deviceName));
        }

        public static bool IsRecording(string deviceName)
        {
            return s_Recordings.ContainsKey(Key(deviceName));
        }

        /// <summary>
        /// Host feed: appends mono samples to the recording of the default device (or of
        /// <paramref name="deviceName"/>). A non-looping recording stops when its clip is full, as in
        /// Unity; a looping one wraps around.
        /// </summary>
        public static void Feed(float[] samples, string deviceName = null)
        {
            Recording r;
            if (samples == null || !s_Recordings.TryGetValue(Key(deviceName), out r)) return;
            int size = r.Clip.samples;
            int i = 0;
            while (i < samples.Length)
            {
                int n = Math.Min(samples.Length - i, size - r.Position);
                float[] part = new float[n];
                Array.Copy(samples, i, part, 0, n);
                r.Clip.SetData(part, r.Position);
                r.Position += n;
                i += n;
                if (r.Position >= size)
                {
                    if (!r.Loop)
                    {
                        r.Position = size;
                        s_Recordings.Remove(Key(deviceName));
                        return;
                    }
                    r.Position = 0;
                }
            }
        }

        /// <summary>Stops every recording (for tests).</summary>
        public static void Reset()
        {
            s_Recordings.Clear();
        }
    }
}
