// Stand-in for UnityEngine's AudioSource and AudioListener (engine stand-in; see README).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Plays nothing, but keeps time like a playing source: after Play, isPlaying stays true and
    /// time advances with Time.deltaTime (in Update) until it reaches clip.length, then the source
    /// stops (or wraps when loop is set). Pause keeps the position; Play after Pause resumes from it.
    /// </summary>
    public class AudioSource : Behaviour
    {
        AudioClip source;
        bool playing;
        float position;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public AudioClip clip
        {
            get { return source; }
            set
            {
                if (ReferenceEquals(source, value)) return;
                // A new clip stops the source and starts it over, as in Unity.
                source = value;
                playing = false;
                position = 0f;
            }
        }

        public bool isPlaying { get { return playing; } }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get { return position; }
            set
            {
                float length = source != null ? source.length : 0f;
                position = Mathf.Clamp(value, 0f, Math.Max(0f, length));
            }
        }

        public void Play()
        {
            if (source == null) return;
            if (source.length > 0f && position >= source.length) position = 0f;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        public void Pause()
        {
            playing = false;
        }

        void OnEnable()
        {
            if (playOnAwake && source != null) Play();
        }

        void OnDisable()
        {
            playing = false;
        }

        void Update()
        {
            if (!playing) return;
            float length = source != null ? source.length : 0f;
            position += Time.deltaTime;
            if (position < length) return;
            if (loop && length > 0f)
            {
                position %= length;
                return;
            }
            playing = false;
            position = 0f;
        }
    }

    public class AudioListener : Behaviour
    {
        static float masterVolume = 1f;

        /// <summary>Master volume, 0..1 (kept; nothing is heard).</summary>
        public static float volume
        {
            get { return masterVolume; }
            set { masterVolume = value; }
        }
    }
}
