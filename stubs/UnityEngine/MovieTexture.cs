// Stand-in for UnityEngine's MovieTexture (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Plain: nothing is decoded or drawn, and there is no sound (audioClip is null). A movie keeps
    /// time like a playing source: after Play, isPlaying stays true until duration seconds of
    /// Time.time have passed, then it stops (or wraps when loop is set); Pause keeps the position
    /// and Play resumes from it. WWW.movie gives one for the file it read; its duration is the one
    /// the host gave that file's base name with <see cref="SetDuration"/> (0 when none: it ends at
    /// once).
    /// </summary>
    public sealed class MovieTexture : Texture
    {
        private static readonly Dictionary<string, float> s_Durations = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        private bool m_Playing;
        private float m_Position;
        private float m_StartTime;

        private MovieTexture(float duration)
        {
            this.duration = duration;
        }

        /// <summary>Host feed: the length in seconds of the movie in any file of this base name
        /// ("intro" or "intro.ogv" both name intro.lumiere, intro.ogv...).</summary>
        public static void SetDuration(string fileName, float seconds)
        {
            s_Durations[Path.GetFileNameWithoutExtension(fileName)] = seconds;
        }

        internal static MovieTexture FromFile(string fileName)
        {
            float seconds;
            s_Durations.TryGetValue(Path.GetFileNameWithoutExtension(fileName), out seconds);
            MovieTexture movie = new MovieTexture(Math.Max(0f, seconds));
            movie.name = fileName;
            return movie;
        }

        public float duration { get; private set; }

        public bool loop { get; set; }

        public bool isReadyToPlay
        {
            get { return true; }
        }

        public AudioClip audioClip
        {
            get { return null; }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        public void Play()
        {
            Advance();
            if (m_Playing)
                return;
            m_StartTime = Time.time - m_Position;
            m_Playing = true;
        }

        public void Pause()
        {
            Advance();
            if (!m_Playing)
                return;
            m_Position = Time.time - m_StartTime;
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Position = 0f;
        }

        private void Advance()
        {
            if (!m_Playing)
                return;
            float elapsed = Time.time - m_StartTime;
            if (elapsed < duration)
                return;
            if (loop && duration > 0f)
            {
                m_StartTime += duration * Mathf.Floor(elapsed / duration);
                return;
            }
            m_Playing = false;
            m_Position = 0f;
        }
    }
}
