// Stand-in for UnityEngine's Animator, AnimatorStateInfo, Animation, AnimationState and AnimationClip (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Plain Animator: no controller graph is evaluated. Parameters are kept and read back, Play
    /// switches the current state, and the state's time advances with Time.deltaTime * speed.
    /// </summary>
    public class Animator : Behaviour
    {
        // Replaced on every write (never mutated), so a cloned Animator keeps its own values.
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        int stateHash;
        float stateTime;

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) { SetParameter(name, value); }

        public bool GetBool(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is bool b && b;
        }

        public void SetInteger(string name, int value) { SetParameter(name, value); }

        public void SetTrigger(string name) { SetParameter(name, true); }

        public void Play(string stateName)
        {
            stateHash = StringToHash(stateName);
            stateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateHash, stateTime, 1f);
        }

        void Update()
        {
            stateTime += Time.deltaTime * speed;
        }

        void SetParameter(string name, object value)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>(parameters);
            copy[name] = value;
            parameters = copy;
        }

        /// <summary>A stable id for a state or parameter name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int hash;
        readonly float time;
        readonly float clipLength;

        internal AnimatorStateInfo(int hash, float time, float length)
        {
            this.hash = hash;
            this.time = time;
            clipLength = length;
        }

        public int shortNameHash { get { return hash; } }
        public float normalizedTime { get { return clipLength > 0f ? time / clipLength : 0f; } }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        internal AnimationClip stateClip;
        internal Animation owner;

        public string name { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public AnimationClip clip { get { return stateClip; } }
    }

    /// <summary>
    /// Plain legacy Animation: one state per clip, keeping speed and time; while playing, time
    /// advances with Time.deltaTime * speed and playing stops at the clip's length (when known).
    /// </summary>
    public class Animation : Behaviour
    {
        // Each state knows its Animation; a clone that finds its original's states copies them first.
        AnimationState[] states = new AnimationState[0];
        AnimationClip defaultClip;
        bool playing;

        public AnimationClip clip
        {
            get { return defaultClip; }
            set { defaultClip = value; }
        }

        public AnimationState this[string name]
        {
            get
            {
                OwnStates();
                foreach (AnimationState s in states)
                    if (s.name == name) return s;
                if (defaultClip != null && defaultClip.name == name) return StateFor(defaultClip);
                return null;
            }
        }

        public bool Play()
        {
            if (defaultClip == null) return false;
            StateFor(defaultClip);
            playing = true;
            return true;
        }

        public void Stop()
        {
            OwnStates();
            playing = false;
            foreach (AnimationState s in states) s.time = 0f;
        }

        void Update()
        {
            if (!playing || defaultClip == null) return;
            AnimationState s = StateFor(defaultClip);
            s.time += Time.deltaTime * s.speed;
            if (defaultClip.length > 0f && s.time >= defaultClip.length)
            {
                s.time = 0f;
                playing = false;
            }
        }

        void OwnStates()
        {
            if (states.Length == 0 || ReferenceEquals(states[0].owner, this)) return;
            AnimationState[] copy = new AnimationState[states.Length];
            for (int i = 0; i < states.Length; i++)
            {
                AnimationState s = states[i];
                copy[i] = new AnimationState { name = s.name, stateClip = s.stateClip, owner = this, speed = s.speed, time = s.time };
            }
            states = copy;
        }

        AnimationState StateFor(AnimationClip c)
        {
            OwnStates();
            foreach (AnimationState s in states)
                if (ReferenceEquals(s.stateClip, c)) return s;
            AnimationState created = new AnimationState { name = c.name, stateClip = c, owner = this };
            AnimationState[] copy = new AnimationState[states.Length + 1];
            Array.Copy(states, copy, states.Length);
            copy[states.Length] = created;
            states = copy;
            return created;
        }
    }
}
