// Stand-in for UnityEngine.SceneManagement's Scene and LoadSceneMode (engine stand-in; see README).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>A handle to a loaded scene (default(Scene) is not valid: name null, buildIndex -1).</summary>
    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal int handle
        {
            get { return m_Handle; }
        }

        public string name
        {
            get
            {
                SceneManager.SceneData data = SceneManager.GetData(m_Handle);
                return data == null ? null : data.Name;
            }
        }

        public int buildIndex
        {
            get
            {
                SceneManager.SceneData data = SceneManager.GetData(m_Handle);
                return data == null ? -1 : data.BuildIndex;
            }
        }

        public bool isLoaded
        {
            get
            {
                SceneManager.SceneData data = SceneManager.GetData(m_Handle);
                return data != null && data.Loaded;
            }
        }

        public bool IsValid()
        {
            return SceneManager.GetData(m_Handle) != null;
        }

        /// <summary>The scene's live root GameObjects, in creation order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            // No check for an invalid or unloaded scene is made in this stub, unlike Unity, which
            // throws ArgumentException for either.
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject g in EngineHost.LiveGameObjects())
            {
                if ((object)g.transform.m_Parent == null && !g.m_IsAsset && g.m_SceneHandle == m_Handle) roots.Add(g);
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }
}
