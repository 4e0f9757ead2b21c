// Stand-in for UnityEngine's GameObject, SendMessageOptions and PrimitiveType (engine stand-in; see README).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal int m_Layer;
        internal int m_SceneHandle;
        internal bool m_IsAsset;
        internal bool m_BeingDestroyed;
        private string m_GoName;

        public GameObject(string name)
        {
            Init(name, false);
        }

        public GameObject(string name, params Type[] components)
        {
            Init(name, false);
            if (components == null) return;
            foreach (Type t in components)
            {
                if (t != null) AddComponent(t);
            }
        }

        /// <summary>Engine-made object (Instantiate): transform only, no messages.</summary>
        internal GameObject(string name, bool rectTransform, bool engineMade)
        {
            Init(name, rectTransform);
        }

        private void Init(string name, bool rectTransform)
        {
            m_GoName = name ?? string.Empty;
            m_SceneHandle = SceneManager.TargetSceneHandle;
            m_IsAsset = EngineHost.BuildingPrefab;
            Transform t = rectTransform ? new RectTransform() : new Transform();
            t.EnsureRegistered();
            AttachComponent(t);
            EngineHost.RegisterGameObject(this);
        }

        internal override string GetNameInternal() { return m_GoName ?? string.Empty; }
        internal override void SetNameInternal(string value) { m_GoName = value ?? string.Empty; }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineHost.RegisterComponent(c);
        }

        // ---- State ---------------------------------------------------------------------------

        public Transform transform
        {
            get { return m_Components.Count > 0 ? m_Components[0] as Transform : null; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reads as inactive in this stub, unlike Unity, which throws a
                // MissingReferenceException when a destroyed GameObject is used.
                if (m_Destroyed) return false;
                for (Transform t = transform; (object)t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                }
                return true;
            }
        }

        /// <summary>Active in a scene (not a prefab asset, not being destroyed): gets messages.</summary>
        internal bool IsRunning
        {
            get
            {
                if (m_Destroyed || m_BeingDestroyed) return false;
                Transform t = transform;
                Transform root = t;
                for (; (object)t != null; t = t.m_Parent)
                {
                    GameObject g = t.m_GameObject;
                    if (!g.m_ActiveSelf || g.m_BeingDestroyed) return false;
                    root = t;
                }
                return !root.m_GameObject.m_IsAsset;
            }
        }

        internal bool IsAssetTree
        {
            get
            {
                Transform t = transform;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject.m_IsAsset;
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this returns without a word in this stub, unlike Unity, which
            // throws a MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineHost.RefreshActivation(this);
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken as a tag in this stub, and null or empty becomes "Untagged";
            // Unity throws for a tag that is not defined in the project.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        public Scene scene
        {
            get
            {
                Transform t = transform;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                GameObject root = t.m_GameObject;
                if (root.m_IsAsset) return default(Scene);
                return new Scene(root.m_SceneHandle);
            }
        }

        // ---- Components ----------------------------------------------------------------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // On a destroyed object this returns null without an error in this stub, unlike Unity,
            // which throws a MissingReferenceException.
            if (m_Destroyed) return null;
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + (componentType == null ? "null" : componentType.Name) + "' is not a concrete Component type.");
                return null;
            }

            if (componentType == typeof(Transform))
            {
                Debug.LogError("Can't add component 'Transform' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                Transform current = transform;
                if (current is RectTransform)
                {
                    Debug.LogError("Can't add component 'RectTransform' to " + name + " because such a component is already added to the game object!");
                    return null;
                }
                return ReplaceTransformWithRect();
            }

            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)a;
                EnsureRequired(rc.m_Type0);
                EnsureRequired(rc.m_Type1);
                EnsureRequired(rc.m_Type2);
            }

            Component c = (Component)ObjectCloner.CreateInstance(componentType);
            ObjectCloner.InitSerializedFields(c);
            c.EnsureRegistered();
            AttachComponent(c);
            EngineHost.UpdateComponentState(c);
            return c;
        }

        private void EnsureRequired(Type t)
        {
            if (t == null) return;
            if (t == typeof(Transform)) return;
            if (GetComponent(t) != null) return;
            if (t.IsAbstract || t.IsInterface) return;
            AddComponent(t);
        }

        /// <summary>A GameObject that gets a RectTransform loses its Transform (values, parent,
        /// children and sibling place are kept).</summary>
        private RectTransform ReplaceTransformWithRect()
        {
            Transform old = transform;
            RectTransform rt = new RectTransform();
            rt.EnsureRegistered();
            rt.m_GameObject = this;
            rt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = rt;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.localPosition = old.m_LocalPosition;
            rt.hasChanged = true;
            m_Components[0] = rt;
            old.m_Destroyed = true;
            EngineHost.RegisterComponent(rt);
            return rt;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (m_Components[i] is T && !m_Components[i].m_Destroyed) return (T)(object)m_Components[i];
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            for (int i = 0; i < m_Components.Count; i++)
            {
                Component c = m_Components[i];
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectOwn(typeof(T), result);
            return result.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            CollectOwn(type, result);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = FindInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInChildren(Type type)
        {
            return FindInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return FindInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(typeof(T), includeInactive, result);
            return result.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            Component c = GetComponentInParent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                GameObject g = t.m_GameObject;
                if (!g.activeInHierarchy) continue;
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        private void CollectOwn<T>(Type type, List<T> result)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                Component c = m_Components[i];
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add((T)(object)c);
            }
        }

        private Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component own = GetComponent(type);
            if (own != null) return own;
            foreach (Transform child in transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject g = child.m_GameObject;
                if (!includeInactive && !g.m_ActiveSelf) continue;
                Component c = g.FindInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        private void CollectInChildren<T>(Type type, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            CollectOwn(type, result);
            foreach (Transform child in transform.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                GameObject g = child.m_GameObject;
                if (!includeInactive && !g.m_ActiveSelf) continue;
                g.CollectInChildren(type, includeInactive, result);
            }
        }

        // ---- Messages ------------------------------------------------------------------------

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = EngineHost.DeliverMessage(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName)
        {
            SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            SendMessageUpwards(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                if (EngineHost.DeliverMessage(t.m_GameObject, methodName, value)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = Broadcast(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        private bool Broadcast(string methodName, object parameter)
        {
            bool received = EngineHost.DeliverMessage(this, methodName, parameter);
            foreach (Transform child in transform.m_Children.ToArray())
            {
                if (!child.m_Destroyed && child.m_GameObject.Broadcast(methodName, parameter)) received = true;
            }
            return received;
        }

        // ---- Static finders ------------------------------------------------------------------

        /// <summary>Finds an active GameObject by name, or by path ("a/b/c"; a leading '/' means a
        /// root object).</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject g in EngineHost.LiveGameObjects())
                {
                    if (g.GetNameInternal() == name && g.IsRunning) return g;
                }
                return null;
            }

            bool rootOnly = name.StartsWith("/");
            string path = rootOnly ? name.Substring(1) : name;
            string[] parts = path.Split('/');
            foreach (GameObject g in EngineHost.LiveGameObjects())
            {
                if (!g.IsRunning || g.GetNameInternal() != parts[0]) continue;
                if (rootOnly && (object)g.transform.m_Parent != null) continue;
                Transform found = parts.Length == 1 ? g.transform : g.transform.Find(path.Substring(parts[0].Length + 1));
                if ((object)found != null && found.m_GameObject.IsRunning) return found.m_GameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// A tag that is not defined just finds nothing (null) in this stub; Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in EngineHost.LiveGameObjects())
            {
                if (g.m_Tag == tag && g.IsRunning) return g;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject g in EngineHost.LiveGameObjects())
            {
                if (g.m_Tag == tag && g.IsRunning) result.Add(g);
            }
            return result.ToArray();
        }

        /// <summary>A GameObject with a MeshFilter, a MeshRenderer and a collider like the one Unity
        /// gives the primitive (meshes are not generated: rendering is plain).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Capsule and Cylinder: the stand-in has no CapsuleCollider; a MeshCollider (its bounds) stands in.
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }
}
