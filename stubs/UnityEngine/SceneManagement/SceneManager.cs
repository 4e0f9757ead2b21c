// Stand-in for UnityEngine.SceneManagement's SceneManager (engine stand-in; see README).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are builders registered by the host (EngineHost.RegisterScene); build indices follow
    /// the registration order. LoadScene queues the load; it happens at the start of the next frame
    /// (Single: the roots of the loaded scenes that are not DontDestroyOnLoad are destroyed first).
    /// Before any load there is one unnamed scene (name "", buildIndex -1) that the host fills.
    /// </summary>
    public class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public int BuildIndex;
            public bool Loaded;
        }

        private sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
        }

        private static readonly List<string> s_BuildNames = new List<string>();
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        private static SceneData s_Active;
        private static SceneData s_DontDestroy;
        private static SceneData s_Building;
        private static int s_NextHandle;

        static SceneManager()
        {
            ResetScenes();
        }

        // ---- Public API --------------------------------------------------------------------------

        public static int sceneCount
        {
            get { return s_Loaded.Count; }
        }

        public static int sceneCountInBuildSettings
        {
            get { return s_BuildNames.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_Active.Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            // Only an exact match on the scene name counts in this stub, whereas Unity also
            // accepts the scene's path as listed in the Build Settings.
            foreach (SceneData s in s_Loaded)
            {
                if (s.Name == name) return new Scene(s.Handle);
            }
            return default(Scene);
        }

        /// <summary>The index-th loaded scene (not the build index).</summary>
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count) throw new ArgumentException("Index out of range");
            return new Scene(s_Loaded[index].Handle);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneName == null || !s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            s_Pending.Add(new PendingLoad { Name = sceneName, Mode = mode });
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_BuildNames.Count)
            {
                Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            LoadScene(s_BuildNames[sceneBuildIndex], mode);
        }

        // ---- Engine internals --------------------------------------------------------------------

        /// <summary>True while a LoadScene waits for the next frame (Application.isLoadingLevel).</summary>
        internal static bool IsLoading
        {
            get { return s_Pending.Count > 0; }
        }

        /// <summary>Scene new GameObjects go into: the one being built, else the active one.</summary>
        internal static int TargetSceneHandle
        {
            get { return (s_Building ?? s_Active).Handle; }
        }

        internal static int DontDestroyOnLoadHandle
        {
            get
            {
                if (s_DontDestroy == null)
                    s_DontDestroy = new SceneData { Handle = ++s_NextHandle, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
                return s_DontDestroy.Handle;
            }
        }

        internal static SceneData GetData(int handle)
        {
            if (handle == 0) return null;
            if (s_DontDestroy != null && s_DontDestroy.Handle == handle) return s_DontDestroy;
            foreach (SceneData s in s_Loaded)
            {
                if (s.Handle == handle) return s;
            }
            return null;
        }

        internal static void Register(string name, Action build)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (!s_Builders.ContainsKey(name)) s_BuildNames.Add(name);
            s_Builders[name] = build;
        }

        internal static void ResetScenes()
        {
            s_BuildNames.Clear();
            s_Builders.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_DontDestroy = null;
            s_Building = null;
            s_Active = new SceneData { Handle = ++s_NextHandle, Name = string.Empty, BuildIndex = -1, Loaded = true };
            s_Loaded.Add(s_Active);
        }

        internal static void ProcessPendingLoads()
        {
            for (int guard = 0; guard < 100 && s_Pending.Count > 0; guard++)
            {
                PendingLoad p = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(p);
            }
        }

        private static void Load(PendingLoad p)
        {
            Action build;
            if (!s_Builders.TryGetValue(p.Name, out build)) return;

            if (p.Mode == LoadSceneMode.Single)
            {
                int keep = s_DontDestroy == null ? -1 : s_DontDestroy.Handle;
                foreach (GameObject g in EngineHost.LiveGameObjects())
                {
                    if ((object)g.transform.m_Parent == null && !g.m_IsAsset && g.m_SceneHandle != keep) EngineHost.DestroyNow(g);
                }
                foreach (SceneData s in s_Loaded) s.Loaded = false;
                s_Loaded.Clear();
            }

            SceneData data = new SceneData { Handle = ++s_NextHandle, Name = p.Name, BuildIndex = s_BuildNames.IndexOf(p.Name), Loaded = true };
            s_Loaded.Add(data);
            if (p.Mode == LoadSceneMode.Single)
            {
                s_Active = data;
                Time.LevelLoaded();
            }

            SceneData previous = s_Building;
            s_Building = data;
            try
            {
                if (build != null) build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Building = previous;
            }
        }
    }
}
