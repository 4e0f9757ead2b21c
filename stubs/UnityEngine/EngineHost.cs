// The engine stand-in's host API and frame loop (no Unity counterpart; engine stand-in; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Drives the engine stand-in. A host (the example, a test) builds objects, then calls Step or
    /// Run. One frame (Step):
    ///   time advances; pending scene loads; Start for components enabled since the last frame;
    ///   FixedUpdate (0..n times, fixed step); Update; due Invoke/InvokeRepeating; coroutines
    ///   (null, WaitForSeconds, Coroutine, AsyncOperation, CustomYieldInstruction/WWW); LateUpdate;
    ///   due Destroy calls (OnDisable, OnDestroy, children too); WaitForEndOfFrame coroutines;
    ///   Input.EndFrame; OnApplicationQuit once, after Application.Quit was called.
    /// Awake and OnEnable run at once when a component is added to, or its GameObject becomes,
    /// active. An exception thrown by a script message or coroutine is logged with
    /// Debug.LogException and the frame goes on.
    /// </summary>
    public static class EngineHost
    {
        private sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
            public MethodInfo OnApplicationPause, OnApplicationFocus, OnApplicationQuit;
            public bool HasFrameMessage;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
            public long Seq;
            public bool Cancelled;
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public float Due;
        }

        private static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        private static readonly Dictionary<string, MethodInfo> s_NamedMethods = new Dictionary<string, MethodInfo>();

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static bool s_GameObjectsDirty;
        private static readonly List<Component> s_FrameComponents = new List<Component>();
        private static bool s_FrameComponentsDirty;
        private static readonly List<Component> s_PendingStart = new List<Component>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<PendingDestroy> s_PendingDestroy = new List<PendingDestroy>();
        private static readonly List<WeakReference<Object>> s_OtherObjects = new List<WeakReference<Object>>();
        private static readonly object s_OtherLock = new object();

        private static long s_InvokeSeq;
        private static bool s_QuitRequested;
        private static bool s_QuitSent;
        private static bool s_InStep;

        /// <summary>True while a BuildPrefab builder runs: GameObjects made then are prefab assets.</summary>
        internal static bool BuildingPrefab { get; private set; }

        // ==== Public host API =====================================================================

        /// <summary>Set by Application.Quit; Run stops, and OnApplicationQuit is sent once.</summary>
        public static bool QuitRequested
        {
            get { return s_QuitRequested; }
        }

        /// <summary>Runs one frame of deltaTime seconds (unscaled; Time.timeScale applies).</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            if (s_InStep) throw new InvalidOperationException("EngineHost.Step called from inside a frame.");
            s_InStep = true;
            try
            {
                Time.Advance(deltaTime);
                SceneManager.ProcessPendingLoads();
                RunPendingStarts();
                RunFixedUpdates();
                RunFrameMessage(m => m.Update);
                RunInvokes();
                Coroutine.RunPass(false);
                RunFrameMessage(m => m.LateUpdate);
                ProcessDestroys();
                Coroutine.RunPass(true);
                Compact();
                Input.EndFrame();
                if (s_QuitRequested && !s_QuitSent) SendApplicationQuit();
            }
            finally
            {
                s_InStep = false;
            }
        }

        /// <summary>Steps frames until Application.Quit is called or maxFrames frames have run;
        /// returns the number of frames run.</summary>
        public static int Run(int maxFrames, float deltaTime = 1f / 60f)
        {
            int frames = 0;
            while (frames < maxFrames && !s_QuitRequested)
            {
                Step(deltaTime);
                frames++;
            }
            if (s_QuitRequested && !s_QuitSent) SendApplicationQuit();
            return frames;
        }

        /// <summary>Registers a scene the code can load by name (SceneManager.LoadScene /
        /// Application.LoadLevel). Build indices follow the registration order (0, 1, ...). Loading
        /// it (next frame) destroys the roots of the loaded scenes that are not DontDestroyOnLoad,
        /// then runs build, whose new GameObjects go into the new scene. To start like a player
        /// does, register the first scene and call SceneManager.LoadScene(0) before the first Step
        /// (it then has build index 0, as Application.loadedLevel expects).</summary>
        public static void RegisterScene(string name, Action build)
        {
            SceneManager.Register(name, build);
        }

        /// <summary>Sends OnApplicationPause(paused) to the components of active GameObjects.</summary>
        public static void Pause(bool paused)
        {
            Broadcast(m => m.OnApplicationPause, new object[] { paused });
        }

        /// <summary>Sends OnApplicationFocus(hasFocus) to the components of active GameObjects.</summary>
        public static void Focus(bool hasFocus)
        {
            Broadcast(m => m.OnApplicationFocus, new object[] { hasFocus });
        }

        /// <summary>
        /// Builds a prefab: GameObjects created while build runs are assets, not scene objects
        /// (no messages, not found by Find/FindObjectsOfType, kept across scene loads); Instantiate
        /// makes live copies of them. Create children under the prefab root before adding their
        /// components. Returns what build returns.
        /// </summary>
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            bool previous = BuildingPrefab;
            BuildingPrefab = true;
            try
            {
                return build();
            }
            finally
            {
                BuildingPrefab = previous;
            }
        }

        /// <summary>Destroys every GameObject (OnDisable/OnDestroy are sent), forgets scenes,
        /// coroutines, invokes and pending destroys, sets Time back to 0 and clears QuitRequested.
        /// For use between tests. Objects that an OnDisable or OnDestroy creates on the way (a
        /// singleton's Instance getter) are destroyed too.</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 4 && s_GameObjects.Exists(g => !g.m_Destroyed); pass++)
            {
                foreach (GameObject g in s_GameObjects.ToArray())
                {
                    if (!g.m_Destroyed && (object)g.transform != null && (object)g.transform.m_Parent == null) DestroyGameObjectNow(g);
                }
            }
            s_GameObjects.Clear();
            s_FrameComponents.Clear();
            s_PendingStart.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            lock (s_OtherLock) s_OtherObjects.Clear();
            Coroutine.ClearAll();
            SceneManager.ResetScenes();
            Time.Reset();
            s_QuitRequested = false;
            s_QuitSent = false;
            BuildingPrefab = false;
            Input.Reset();
            Screen.Reset();
        }

        // ==== Internal API for other engine types =================================================

        internal static void RequestQuit()
        {
            s_QuitRequested = true;
        }

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is Transform) return;
            if (GetMessages(c.GetType()).HasFrameMessage) s_FrameComponents.Add(c);
        }

        internal static void TrackObject(Object o)
        {
            lock (s_OtherLock)
            {
                if (s_OtherObjects.Count > 1024 && (s_OtherObjects.Count & 1023) == 0)
                    s_OtherObjects.RemoveAll(w => { Object t; return !w.TryGetTarget(out t) || t.m_Destroyed; });
                s_OtherObjects.Add(new WeakReference<Object>(o));
            }
        }

        /// <summary>Live GameObjects in creation order (destroyed ones skipped).</summary>
        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            if (s_GameObjectsDirty)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_GameObjectsDirty = false;
            }
            foreach (GameObject g in s_GameObjects.ToArray())
            {
                if (!g.m_Destroyed) yield return g;
            }
        }

        /// <summary>Objects of a type: components and GameObjects of active scene objects
        /// (includeInactive: inactive ones too; prefab assets never), other live Objects.</summary>
        internal static Object[] FindObjects(Type type, bool includeInactive)
        {
            List<Object> result = new List<Object>();
            if (type == null) return result.ToArray();
            bool wantsGameObjects = type.IsAssignableFrom(typeof(GameObject));
            bool wantsComponents = typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component));
            if (wantsGameObjects || wantsComponents)
            {
                foreach (GameObject g in LiveGameObjects())
                {
                    if (g.IsAssetTree) continue;
                    if (!includeInactive && !g.IsRunning) continue;
                    if (wantsGameObjects) result.Add(g);
                    if (!wantsComponents) continue;
                    foreach (Component c in g.m_Components)
                    {
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
                    }
                }
            }
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
            {
                lock (s_OtherLock)
                {
                    foreach (WeakReference<Object> w in s_OtherObjects)
                    {
                        Object o;
                        if (w.TryGetTarget(out o) && !o.m_Destroyed && type.IsInstanceOfType(o)) result.Add(o);
                    }
                }
            }
            return result.ToArray();
        }

        // ---- Lifecycle ---------------------------------------------------------------------------

        private static Messages GetMessages(Type type)
        {
            lock (s_Messages)
            {
                Messages m;
                if (s_Messages.TryGetValue(type, out m)) return m;
                m = new Messages();
                Type[] none = Type.EmptyTypes;
                Type[] oneBool = new[] { typeof(bool) };
                m.Awake = FindMessage(type, "Awake", none);
                m.OnEnable = FindMessage(type, "OnEnable", none);
                m.Start = FindMessage(type, "Start", none);
                m.Update = FindMessage(type, "Update", none);
                m.LateUpdate = FindMessage(type, "LateUpdate", none);
                m.FixedUpdate = FindMessage(type, "FixedUpdate", none);
                m.OnDisable = FindMessage(type, "OnDisable", none);
                m.OnDestroy = FindMessage(type, "OnDestroy", none);
                m.OnApplicationPause = FindMessage(type, "OnApplicationPause", oneBool);
                m.OnApplicationFocus = FindMessage(type, "OnApplicationFocus", oneBool);
                m.OnApplicationQuit = FindMessage(type, "OnApplicationQuit", none);
                m.HasFrameMessage = m.Update != null || m.LateUpdate != null || m.FixedUpdate != null;
                s_Messages[type] = m;
                return m;
            }
        }

        private static MethodInfo FindMessage(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        private static void Call(Component c, MethodInfo method, object[] args = null)
        {
            if (method == null) return;
            try
            {
                object result = method.Invoke(c, args);
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour mb = c as MonoBehaviour;
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Update included; Unity does this for Start but reports an error when Update,
                // LateUpdate or FixedUpdate is written as a coroutine.
                if (routine != null && (object)mb != null && !mb.m_Destroyed) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
            }
            catch (Exception e)
            {
                Debug.LogException(e, c);
            }
        }

        /// <summary>Brings a component's messages in line with its state: Awake once its GameObject
        /// is active; OnEnable/OnDisable as it becomes active-and-enabled or stops being so;
        /// coroutines stop when the GameObject goes inactive.</summary>
        internal static void UpdateComponentState(Component c)
        {
            if (c.m_Destroyed || c is Transform) return;
            GameObject go = c.m_GameObject;
            if ((object)go == null) return;
            Messages m = GetMessages(c.GetType());

            bool running = go.IsRunning;
            if (running && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, m.Awake);
                if (c.m_Destroyed) return;
                running = go.IsRunning;
            }

            bool shouldEnable = running && c.IsEnabledSelf;
            if (shouldEnable && !c.m_OnEnableSent)
            {
                c.m_OnEnableSent = true;
                if (!c.m_Started && !c.m_StartQueued)
                {
                    c.m_StartQueued = true;
                    s_PendingStart.Add(c);
                }
                Call(c, m.OnEnable);
            }
            else if (!shouldEnable && c.m_OnEnableSent)
            {
                c.m_OnEnableSent = false;
                Call(c, m.OnDisable);
            }

            if (!go.IsRunning && c is MonoBehaviour) Coroutine.StopAllOf((MonoBehaviour)c);
        }

        /// <summary>Re-evaluates every component of go and its children after an activation or
        /// parent change.</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if ((object)go == null || go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray()) UpdateComponentState(c);
            Transform t = go.transform;
            if ((object)t == null) return;
            foreach (Transform child in t.m_Children.ToArray())
            {
                if (!child.m_Destroyed) RefreshActivation(child.m_GameObject);
            }
        }

        private static void RunPendingStarts()
        {
            for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
            {
                Component[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (Component c in batch)
                {
                    c.m_StartQueued = false;
                    if (c.m_Destroyed || c.m_Started || !c.m_OnEnableSent) continue;
                    c.m_Started = true;
                    Call(c, GetMessages(c.GetType()).Start);
                }
            }
        }

        private static void Compact()
        {
            if (s_GameObjectsDirty)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_GameObjectsDirty = false;
            }
            if (s_FrameComponentsDirty)
            {
                s_FrameComponents.RemoveAll(c => c.m_Destroyed);
                s_FrameComponentsDirty = false;
            }
        }

        private static Component[] FrameComponents()
        {
            if (s_FrameComponentsDirty)
            {
                s_FrameComponents.RemoveAll(c => c.m_Destroyed);
                s_FrameComponentsDirty = false;
            }
            return s_FrameComponents.ToArray();
        }

        private static void RunFrameMessage(Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in FrameComponents())
            {
                if (c.m_Destroyed || !c.m_Started || !c.m_OnEnableSent) continue;
                MethodInfo method = pick(GetMessages(c.GetType()));
                if (method != null) Call(c, method);
            }
        }

        private static void RunFixedUpdates()
        {
            float step = Time.fixedDeltaTime;
            int guard = 0;
            while (Time.fixedTime + step <= Time.time + 1e-6f && guard++ < 50)
            {
                Time.fixedTime += step;
                RunFrameMessage(m => m.FixedUpdate);
            }
            // At most 50 FixedUpdate calls run in one frame. Past that, fixedTime jumps to
            // Time.time and the rest of the backlog is dropped. Unity instead limits how much time
            // a frame catches up through Time.maximumDeltaTime.
            if (guard >= 50) Time.fixedTime = Time.time;
        }

        private static void Broadcast(Func<Messages, MethodInfo> pick, object[] args)
        {
            foreach (GameObject g in LiveGameObjects())
            {
                if (!g.IsRunning) continue;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed || c is Transform) continue;
                    MethodInfo method = pick(GetMessages(c.GetType()));
                    if (method != null) Call(c, method, args);
                }
            }
        }

        private static void SendApplicationQuit()
        {
            s_QuitSent = true;
            Broadcast(m => m.OnApplicationQuit, null);
        }

        // ---- SendMessage -------------------------------------------------------------------------

        /// <summary>Finds an instance method by name: with one parameter that takes value, else with
        /// none (any access level, base classes included).</summary>
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string key = type.AssemblyQualifiedName + "|" + name + "|" + (value == null ? "" : value.GetType().FullName);
            lock (s_NamedMethods)
            {
                MethodInfo cached;
                if (s_NamedMethods.TryGetValue(key, out cached)) return cached;
                MethodInfo noArgs = null;
                MethodInfo oneArg = null;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.ContainsGenericParameters) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0 && noArgs == null) noArgs = m;
                        else if (ps.Length == 1 && oneArg == null)
                        {
                            Type pt = ps[0].ParameterType;
                            if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
                                oneArg = m;
                        }
                    }
                    if (noArgs != null || oneArg != null) break;
                }
                MethodInfo found = value == null ? (noArgs ?? oneArg) : (oneArg ?? noArgs);
                s_NamedMethods[key] = found;
                return found;
            }
        }

        /// <summary>Calls methodName on every MonoBehaviour of an active GameObject; true if one had it.</summary>
        internal static bool DeliverMessage(GameObject go, string methodName, object value)
        {
            if ((object)go == null || go.m_Destroyed || !go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = FindMethod(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                Call(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            return received;
        }

        // ---- Invoke ------------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay, float repeat)
        {
            s_Invokes.Add(new InvokeEntry
            {
                Owner = owner,
                Method = methodName,
                Due = Time.time + (delay < 0f ? 0f : delay),
                Repeat = repeat,
                Seq = ++s_InvokeSeq
            });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeEntry e in s_Invokes)
            {
                if (ReferenceEquals(e.Owner, owner) && (methodName == null || e.Method == methodName)) e.Cancelled = true;
            }
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeEntry e in s_Invokes)
            {
                if (!e.Cancelled && ReferenceEquals(e.Owner, owner) && (methodName == null || e.Method == methodName)) return true;
            }
            return false;
        }

        private static void RunInvokes()
        {
            List<InvokeEntry> due = s_Invokes.FindAll(e => !e.Cancelled && Time.time >= e.Due);
            due.Sort((x, y) => x.Due != y.Due ? x.Due.CompareTo(y.Due) : x.Seq.CompareTo(y.Seq));
            foreach (InvokeEntry e in due)
            {
                if (e.Cancelled) continue;
                if (e.Owner.m_Destroyed)
                {
                    e.Cancelled = true;
                    continue;
                }
                if (Time.time < e.Due) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else e.Cancelled = true;

                MethodInfo m = FindMethod(e.Owner.GetType(), e.Method, null);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    e.Cancelled = true;
                    continue;
                }
                Call(e.Owner, m);
            }
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        // ---- Destroy -----------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            float due = Time.time + (delay > 0f ? delay : 0f);
            foreach (PendingDestroy p in s_PendingDestroy)
            {
                if (ReferenceEquals(p.Target, obj))
                {
                    if (due < p.Due) p.Due = due;
                    return;
                }
            }
            s_PendingDestroy.Add(new PendingDestroy { Target = obj, Due = due });
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 20; guard++)
            {
                List<PendingDestroy> due = s_PendingDestroy.FindAll(p => p.Due <= Time.time);
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.Due <= Time.time);
                foreach (PendingDestroy p in due)
                {
                    if (!p.Target.m_Destroyed) DestroyNow(p.Target);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObjectNow(go);
                return;
            }
            Component c = obj as Component;
            if ((object)c != null)
            {
                DestroyComponentNow(c);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void CollectSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (!child.m_Destroyed) CollectSubtree(child.m_GameObject, list);
            }
        }

        private static void DestroyGameObjectNow(GameObject go)
        {
            if (go.m_Destroyed || go.m_BeingDestroyed) return;
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(go, subtree);
            foreach (GameObject g in subtree) g.m_BeingDestroyed = true;

            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c.m_OnEnableSent)
                    {
                        c.m_OnEnableSent = false;
                        Call(c, GetMessages(c.GetType()).OnDisable);
                    }
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null)
                    {
                        Coroutine.StopAllOf(mb);
                        CancelInvokes(mb, null);
                    }
                }
            }
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && c.m_Awoken) Call(c, GetMessages(c.GetType()).OnDestroy);
                }
            }

            Transform t = go.transform;
            if ((object)t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null)
                    {
                        Coroutine.StopAllOf(mb);
                        CancelInvokes(mb, null);
                    }
                }
                g.m_Destroyed = true;
            }
            s_GameObjectsDirty = true;
            s_FrameComponentsDirty = true;
        }

        private static void DestroyComponentNow(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            Messages m = GetMessages(c.GetType());
            if (c.m_OnEnableSent)
            {
                c.m_OnEnableSent = false;
                Call(c, m.OnDisable);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                Coroutine.StopAllOf(mb);
                CancelInvokes(mb, null);
            }
            if (c.m_Awoken) Call(c, m.OnDestroy);
            if ((object)c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
            s_FrameComponentsDirty = true;
        }
    }
}
