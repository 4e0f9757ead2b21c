// Stand-in for UnityEngine's Behaviour and MonoBehaviour (engine stand-in; see README).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        /// <summary>Switching it sends OnEnable/OnDisable when the GameObject is active.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_Destroyed) EngineHost.UpdateComponentState(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_OnEnableSent && !m_Destroyed; }
        }

        internal override bool IsEnabledSelf
        {
            get { return m_Enabled; }
        }

        internal override void CopyEngineState(Component source)
        {
            base.CopyEngineState(source);
            Behaviour b = source as Behaviour;
            if ((object)b != null) m_Enabled = b.m_Enabled;
        }
    }

    /// <summary>
    /// Scripts. The engine loop (EngineHost) finds Awake, OnEnable, Start, Update, LateUpdate,
    /// FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus and
    /// OnApplicationQuit by reflection, at any access level.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- Coroutines ----------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutine.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try
            {
                routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
                return null;
            }
            if (routine == null) return null;
            return Coroutine.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            Coroutine.StopWhere(c => c.m_Owner == this && ReferenceEquals(c.m_Routine, routine));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null || routine.m_Owner != this) return;
            routine.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            Coroutine.StopWhere(c => c.m_Owner == this && c.m_MethodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Coroutine.StopWhere(c => c.m_Owner == this);
        }

        // ---- Invoke --------------------------------------------------------------------------

        public void Invoke(string methodName, float time)
        {
            EngineHost.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // A rate of zero or less calls the method once.
            EngineHost.AddInvoke(this, methodName, time, repeatRate > 0f ? repeatRate : -1f);
        }

        public void CancelInvoke()
        {
            EngineHost.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            EngineHost.CancelInvokes(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineHost.IsInvoking(this, methodName);
        }

        public bool IsInvoking()
        {
            return EngineHost.IsInvoking(this, null);
        }
    }
}
