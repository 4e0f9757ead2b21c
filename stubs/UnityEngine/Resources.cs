// Stand-in for UnityEngine's Resources (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Assets by path (no extension, '/' separated, case ignored), from two sources:
    /// - objects the host registered with <see cref="Register"/> (e.g. prefab GameObjects; asking for
    ///   a component type returns that component of the registered GameObject);
    /// - the files of the folder given to <see cref="SetFolder"/>: text files (.txt .xml .json .bytes
    ///   .csv .po .html .htm .yaml .ini) become TextAsset, images (.png .jpg .jpeg .tga .bmp) Texture2D
    ///   (or a whole-texture Sprite when a Sprite is asked for), .ttf/.otf a Font.
    /// Registered objects win over files. The same file gives the same object on each load.
    /// </summary>
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".po", ".html", ".htm", ".yaml", ".ini" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp" };
        private static readonly string[] FontExtensions = { ".ttf", ".otf" };

        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.Ordinal);
        private static string s_Folder;

        // ---- host API

        /// <summary>Makes <paramref name="obj"/> loadable under <paramref name="path"/> (no extension, as Load is called).</summary>
        public static void Register(string path, Object obj)
        {
            if (path == null) throw new ArgumentNullException("path");
            s_Registered[Key(path)] = obj;
        }

        /// <summary>The folder that plays the part of the project's Resources folders (null for none).</summary>
        public static void SetFolder(string folder)
        {
            s_Folder = string.IsNullOrEmpty(folder) ? null : Path.GetFullPath(folder);
            s_Loaded.Clear();
        }

        /// <summary>Forgets registrations, the folder and what was loaded (for tests).</summary>
        public static void Clear()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
            s_Folder = null;
        }

        // ---- Unity API

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) throw new ArgumentNullException("path");
            Type type = systemTypeInstance ?? typeof(Object);
            string key = Key(path);

            Object registered;
            if (s_Registered.TryGetValue(key, out registered) && registered != null)
            {
                Object found = AsType(registered, type);
                if (found != null) return found;
            }
            return LoadFile(key, type);
        }

        /// <summary>Every live object of the type, active or not (scene objects and assets alike).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object[] all = EngineHost.FindObjects(typeof(T), true);
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        // ---- files

        private static Object LoadFile(string key, Type type)
        {
            if (s_Folder == null || !Directory.Exists(s_Folder)) return null;
            string baseName = Path.Combine(s_Folder, key.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(baseName);
            string stem = Path.GetFileName(baseName);
            if (!Directory.Exists(dir)) dir = FindDirectoryIgnoringCase(s_Folder, key);
            if (dir == null) return null;

            foreach (string file in CandidateFiles(dir, stem))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                Type made = Array.IndexOf(TextExtensions, ext) >= 0 ? typeof(TextAsset)
                          : Array.IndexOf(ImageExtensions, ext) >= 0 ? typeof(Texture2D)
                          : Array.IndexOf(FontExtensions, ext) >= 0 ? typeof(Font)
                          : null;
                if (made == null) continue;
                bool sprite = made == typeof(Texture2D) && type == typeof(Sprite);
                if (!sprite && !type.IsAssignableFrom(made)) continue;

                Object asset = LoadCached(file, made);
                if (asset == null) continue;
                if (!sprite) return asset;
                string spriteKey = file + "#Sprite";
                Object cachedSprite;
                if (s_Loaded.TryGetValue(spriteKey, out cachedSprite) && cachedSprite != null) return cachedSprite;
                Texture2D tex = (Texture2D)asset;
                Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                s_Loaded[spriteKey] = s;
                return s;
            }
            return null;
        }

        private static IEnumerable<string> CandidateFiles(string dir, string stem)
        {
            List<string> files = new List<string>();
            foreach (string f in Directory.GetFiles(dir))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase))
                    files.Add(f);
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        private static string FindDirectoryIgnoringCase(string root, string key)
        {
            string[] parts = key.Split('/');
            string dir = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string next = null;
                foreach (string d in Directory.GetDirectories(dir))
                    if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        next = d;
                        break;
                    }
                if (next == null) return null;
                dir = next;
            }
            return dir;
        }

        private static Object LoadCached(string file, Type made)
        {
            Object cached;
            if (s_Loaded.TryGetValue(file, out cached) && cached != null) return cached;
            Object asset = null;
            string name = Path.GetFileNameWithoutExtension(file);
            try
            {
                if (made == typeof(TextAsset))
                {
                    asset = new TextAsset(File.ReadAllBytes(file));
                }
                else if (made == typeof(Texture2D))
                {
                    Texture2D tex = new Texture2D(2, 2);
                    if (!tex.LoadImage(File.ReadAllBytes(file)))
                    {
                        Debug.LogError("Resources: could not decode image " + file);
                        return null;
                    }
                    asset = tex;
                }
                else if (made == typeof(Font))
                {
                    asset = new Font(name);
                }
            }
            catch (IOException e)
            {
                Debug.LogError("Resources: could not read " + file + ": " + e.Message);
                return null;
            }
            if (asset == null) return null;
            asset.name = name;
            s_Loaded[file] = asset;
            return asset;
        }

        private static Object AsType(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            GameObject go = o as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            Texture2D tex = o as Texture2D;
            if (tex != null && type == typeof(Sprite))
                return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            return null;
        }

        /// <summary>'/' separators, no leading or trailing slash (like Unity, the path has no extension).</summary>
        private static string Key(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }
    }
}
