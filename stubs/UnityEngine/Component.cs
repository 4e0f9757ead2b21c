// Stand-in for UnityEngine's Component (engine stand-in; see README).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        // Lifecycle bookkeeping (engine state; never copied by Instantiate).
        internal bool m_Awoken;
        internal bool m_OnEnableSent;
        internal bool m_Started;
        internal bool m_StartQueued;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return (object)m_GameObject == null ? null : m_GameObject.transform; }
        }

        public string tag
        {
            get { return (object)m_GameObject == null ? "Untagged" : m_GameObject.tag; }
            set { if ((object)m_GameObject != null) m_GameObject.tag = value; }
        }

        internal override string GetNameInternal()
        {
            return (object)m_GameObject == null ? base.GetNameInternal() : m_GameObject.name;
        }

        internal override void SetNameInternal(string value)
        {
            if ((object)m_GameObject == null) base.SetNameInternal(value);
            else m_GameObject.name = value;
        }

        /// <summary>Whether the component itself is switched on (Behaviour.enabled; always true for
        /// other components).</summary>
        internal virtual bool IsEnabledSelf
        {
            get { return true; }
        }

        /// <summary>Copies engine-held state for Instantiate (the fields of subclasses are copied
        /// by reflection).</summary>
        internal virtual void CopyEngineState(Component source)
        {
            hideFlags = source.hideFlags;
        }

        public bool CompareTag(string tag)
        {
            return (object)m_GameObject != null && m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return (object)m_GameObject == null ? default(T) : m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return (object)m_GameObject == null ? null : m_GameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return (object)m_GameObject == null ? new T[0] : m_GameObject.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return (object)m_GameObject == null ? new Component[0] : m_GameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (object)m_GameObject == null ? default(T) : m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return (object)m_GameObject == null ? null : m_GameObject.GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return (object)m_GameObject == null ? null : m_GameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return (object)m_GameObject == null ? new T[0] : m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return (object)m_GameObject == null ? new Component[0] : m_GameObject.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return (object)m_GameObject == null ? default(T) : m_GameObject.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return (object)m_GameObject == null ? null : m_GameObject.GetComponentInParent(type);
        }

        public void SendMessage(string methodName)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessage(methodName, value, options);
        }

        public void SendMessageUpwards(string methodName)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessageUpwards(methodName);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessageUpwards(methodName, value);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessageUpwards(methodName, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            if ((object)m_GameObject != null) m_GameObject.SendMessageUpwards(methodName, value, options);
        }

        public void BroadcastMessage(string methodName)
        {
            if ((object)m_GameObject != null) m_GameObject.BroadcastMessage(methodName);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            if ((object)m_GameObject != null) m_GameObject.BroadcastMessage(methodName, parameter);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            if ((object)m_GameObject != null) m_GameObject.BroadcastMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if ((object)m_GameObject != null) m_GameObject.BroadcastMessage(methodName, parameter, options);
        }
    }
}
