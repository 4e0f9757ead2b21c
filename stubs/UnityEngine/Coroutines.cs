// Stand-in for UnityEngine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitUntil, WaitWhile, CustomYieldInstruction (engine stand-in; see README).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Yielded from a coroutine: polled once a frame (MoveNext returns keepWaiting).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_Predicate(); }
        }
    }

    /// <summary>
    /// A running coroutine. The frame loop resumes it: after Update for null, WaitForSeconds (game
    /// time), a Coroutine (when it has finished), an AsyncOperation (when isDone); at the end of
    /// the frame for WaitForEndOfFrame. A yielded IEnumerator (CustomYieldInstruction, WWW, a nested
    /// routine) runs inside this coroutine at once and is polled each frame until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            OtherCoroutine,
            Async
        }

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private Wait m_Wait;
        private int m_WaitFrame;
        private float m_WaitUntil;
        private Coroutine m_WaitCoroutine;
        private AsyncOperation m_WaitAsync;
        private bool m_Running;
        internal bool m_Done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if ((object)owner.m_GameObject == null || !owner.m_GameObject.IsRunning || owner.m_Destroyed)
            {
                string n = (object)owner.m_GameObject == null ? owner.GetType().Name : owner.m_GameObject.name;
                Debug.LogError("Coroutine couldn't be started because the the game object '" + n + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            s_Running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (!c.m_Done && match(c)) c.Stop();
            }
        }

        internal static void StopAllOf(MonoBehaviour owner)
        {
            StopWhere(c => ReferenceEquals(c.m_Owner, owner));
        }

        internal static void ClearAll()
        {
            foreach (Coroutine c in s_Running) c.Stop();
            s_Running.Clear();
        }

        /// <summary>Resumes the coroutines whose wait is over (endOfFrame: those waiting for the end
        /// of the frame; otherwise all the others).</summary>
        internal static void RunPass(bool endOfFrame)
        {
            Coroutine[] snapshot = s_Running.ToArray();
            int frame = Time.frameCount;
            foreach (Coroutine c in snapshot)
            {
                if (c.m_Done || c.m_Running) continue;
                if (c.m_Owner.m_Destroyed || (object)c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.IsRunning)
                {
                    c.Stop();
                    continue;
                }
                bool resume;
                switch (c.m_Wait)
                {
                    case Wait.EndOfFrame:
                        resume = endOfFrame;
                        break;
                    case Wait.NextFrame:
                        resume = !endOfFrame && frame > c.m_WaitFrame;
                        break;
                    case Wait.Seconds:
                        resume = !endOfFrame && frame > c.m_WaitFrame && Time.time >= c.m_WaitUntil;
                        break;
                    case Wait.OtherCoroutine:
                        resume = !endOfFrame && c.m_WaitCoroutine.m_Done;
                        break;
                    case Wait.Async:
                        resume = !endOfFrame && frame > c.m_WaitFrame && c.m_WaitAsync.isDone;
                        break;
                    default:
                        resume = false;
                        break;
                }
                if (resume) c.Advance();
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        private void Advance()
        {
            m_Running = true;
            try
            {
                while (!m_Done)
                {
                    if (m_Stack.Count == 0)
                    {
                        m_Done = true;
                        break;
                    }
                    IEnumerator top = m_Stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, m_Owner);
                        Stop();
                        break;
                    }
                    if (m_Done) break;
                    if (!moved)
                    {
                        m_Stack.Pop();
                        continue;
                    }

                    object yielded = top.Current;
                    m_WaitFrame = Time.frameCount;
                    if (yielded == null)
                    {
                        m_Wait = Wait.NextFrame;
                        return;
                    }
                    WaitForSeconds seconds = yielded as WaitForSeconds;
                    if (seconds != null)
                    {
                        m_Wait = Wait.Seconds;
                        m_WaitUntil = Time.time + seconds.m_Seconds;
                        return;
                    }
                    if (yielded is WaitForEndOfFrame)
                    {
                        m_Wait = Wait.EndOfFrame;
                        return;
                    }
                    Coroutine other = yielded as Coroutine;
                    if (other != null)
                    {
                        if (other.m_Done) continue;
                        m_Wait = Wait.OtherCoroutine;
                        m_WaitCoroutine = other;
                        return;
                    }
                    AsyncOperation op = yielded as AsyncOperation;
                    if (op != null)
                    {
                        m_Wait = Wait.Async;
                        m_WaitAsync = op;
                        return;
                    }
                    IEnumerator nested = yielded as IEnumerator;
                    if (nested != null)
                    {
                        m_Stack.Push(nested);
                        continue;
                    }
                    m_Wait = Wait.NextFrame;
                    return;
                }
            }
            finally
            {
                m_Running = false;
            }
            if (m_Done) ResumeWaiters();
        }

        /// <summary>Coroutines yielding this one go on in the same frame it ends.</summary>
        private void ResumeWaiters()
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (!c.m_Done && !c.m_Running && c.m_Wait == Wait.OtherCoroutine && ReferenceEquals(c.m_WaitCoroutine, this))
                {
                    if (c.m_Owner.m_Destroyed || (object)c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.IsRunning) continue;
                    c.Advance();
                }
            }
        }
    }
}
