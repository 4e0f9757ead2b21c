// Stand-in for UnityEngine's AssetBundle and Caching (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Bundles are built by the authoring editor, which is not here, so the host says what each bundle
    /// holds: <c>AssetBundle.Register(pathOrUrl, assets...)</c>. A bundle is then found by its full path
    /// or URL (file:// URLs and plain paths are the same key), or else by its file name (when several
    /// registered bundles share the file name, the one whose path shares the most trailing folders).
    /// Loading returns the registered objects themselves (as Unity returns the prefab asset);
    /// Unload destroys the bundle object but never the registered assets, so a bundle can be loaded again.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private sealed class Entry
        {
            public string Key;
            public Object[] Assets;
        }

        private static readonly Dictionary<string, Entry> s_Registry = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        private readonly Object[] m_Assets;
        private bool m_Unloaded;

        private AssetBundle(string key, Object[] assets)
        {
            m_Assets = assets;
            name = Path.GetFileName(key);
        }

        // ---- host API

        /// <summary>Says what the bundle at this path or URL holds (replaces an earlier registration).</summary>
        public static void Register(string pathOrUrl, params Object[] assets)
        {
            if (string.IsNullOrEmpty(pathOrUrl)) throw new ArgumentException("AssetBundle.Register: empty path");
            string key = NormalizeKey(pathOrUrl);
            s_Registry[key] = new Entry { Key = key, Assets = assets ?? new Object[0] };
        }

        /// <summary>Forgets every registered bundle (for tests).</summary>
        public static void Clear()
        {
            s_Registry.Clear();
        }

        /// <summary>True when a bundle is registered for this path or URL.</summary>
        internal static bool IsRegistered(string pathOrUrl)
        {
            return Find(pathOrUrl) != null;
        }

        /// <summary>Registered under exactly this path or URL (no file-name match).</summary>
        internal static bool IsRegisteredAt(string pathOrUrl)
        {
            return !string.IsNullOrEmpty(pathOrUrl) && s_Registry.ContainsKey(NormalizeKey(pathOrUrl));
        }

        /// <summary>A new bundle object for the path or URL, or null when none is registered.</summary>
        internal static AssetBundle Open(string pathOrUrl)
        {
            Entry e = Find(pathOrUrl);
            return e == null ? null : new AssetBundle(e.Key, (Object[])e.Assets.Clone());
        }

        // ---- loading

        public Object mainAsset
        {
            get { return Alive() && m_Assets.Length > 0 ? m_Assets[0] : null; }
        }

        public bool Contains(string name)
        {
            if (!Alive()) return false;
            foreach (Object o in m_Assets)
                if (NameMatches(o, name)) return true;
            return false;
        }

        public Object LoadAsset(string name, Type type)
        {
            if (!Alive()) return null;
            if (name == null) throw new ArgumentNullException("name");
            foreach (Object o in m_Assets)
            {
                if (!NameMatches(o, name)) continue;
                Object found = AsType(o, type);
                if (found != null) return found;
            }
            return null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest(LoadAsset(name, typeof(T)));
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets(typeof(Object));
        }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> list = new List<Object>();
            if (!Alive()) return list.ToArray();
            foreach (Object o in m_Assets)
            {
                Object found = AsType(o, type);
                if (found != null) list.Add(found);
            }
            return list.ToArray();
        }

        /// <summary>Destroys this bundle object. The registered assets stay (they are the host's "files").</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Unloaded) return;
            m_Unloaded = true;
            DestroyImmediate(this);
        }

        private bool Alive()
        {
            if (m_Unloaded)
            {
                Debug.LogError("AssetBundle '" + name + "' has been unloaded");
                return false;
            }
            return true;
        }

        // ---- matching

        private static Object AsType(Object o, Type type)
        {
            if (o == null) return null;
            if (type == null || type.IsInstanceOfType(o)) return o;
            GameObject go = o as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        /// <summary>Asset names match without case, and also by the file name (no extension) of an asset path.</summary>
        private static bool NameMatches(Object o, string name)
        {
            if (o == null || name == null) return false;
            string n = o.name ?? string.Empty;
            if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) return true;
            string bare = Path.GetFileNameWithoutExtension(name.Replace('\\', '/'));
            return string.Equals(n, bare, StringComparison.OrdinalIgnoreCase);
        }

        private static Entry Find(string pathOrUrl)
        {
            if (string.IsNullOrEmpty(pathOrUrl)) return null;
            string key = NormalizeKey(pathOrUrl);
            Entry e;
            if (s_Registry.TryGetValue(key, out e)) return e;

            string[] wanted = key.Split('/');
            string fileName = wanted[wanted.Length - 1];
            Entry best = null;
            int bestScore = 0;
            foreach (Entry candidate in s_Registry.Values)
            {
                string[] have = candidate.Key.Split('/');
                if (!string.Equals(have[have.Length - 1], fileName, StringComparison.OrdinalIgnoreCase)) continue;
                int score = 1;
                while (score < have.Length && score < wanted.Length &&
                       string.Equals(have[have.Length - 1 - score], wanted[wanted.Length - 1 - score], StringComparison.OrdinalIgnoreCase))
                    score++;
                if (score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }
            return best;
        }

        /// <summary>
        /// One key for a path or URL: file:// URLs become plain paths (any number of slashes, %-escapes
        /// undone), backslashes become slashes, repeated slashes collapse, query strings are dropped.
        /// </summary>
        internal static string NormalizeKey(string pathOrUrl)
        {
            string s = pathOrUrl.Trim().Replace('\\', '/');
            string scheme = string.Empty;
            if (s.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                s = WWW.FileUrlToPath(s).Replace('\\', '/');
            }
            else
            {
                int sep = s.IndexOf("://", StringComparison.Ordinal);
                if (sep > 0)
                {
                    scheme = s.Substring(0, sep + 3).ToLowerInvariant();
                    s = s.Substring(sep + 3);
                    int q = s.IndexOfAny(new[] { '?', '#' });
                    if (q >= 0) s = s.Substring(0, q);
                }
            }
            while (s.Contains("//")) s = s.Replace("//", "/");
            return scheme + s;
        }
    }

    /// <summary>The downloaded-bundle cache: nothing is cached here, so cleaning always succeeds.</summary>
    public static class Caching
    {
        public static bool CleanCache()
        {
            return true;
        }
    }
}
