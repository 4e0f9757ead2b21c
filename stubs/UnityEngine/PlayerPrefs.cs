// Stand-in for UnityEngine's PlayerPrefs (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Typed key/value store kept in &lt;Application.persistentDataPath&gt;/PlayerPrefs.json. Read on first
    /// use (and again when the persistent folder changes), written on each change and on Save. As in
    /// Unity, a getter of another type than the stored value's returns the default.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath
        {
            // The stub keeps the values in a JSON file under Application.persistentDataPath,
            // unlike Unity, which uses a store that depends on the platform, such as the registry
            // on Windows or a plist on macOS.
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_Values = Read(path);
                    s_LoadedFrom = path;
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return key != null && Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key != null && Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Dictionary<string, object> values = Values;
            string path = s_LoadedFrom;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            using (FileStream fs = new FileStream(temp, FileMode.Create, FileAccess.Write))
            using (Utf8JsonWriter w = new Utf8JsonWriter(fs, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                foreach (KeyValuePair<string, object> kv in values)
                {
                    w.WriteStartObject(kv.Key);
                    if (kv.Value is int)
                    {
                        w.WriteString("type", "int");
                        w.WriteNumber("value", (int)kv.Value);
                    }
                    else if (kv.Value is float)
                    {
                        w.WriteString("type", "float");
                        w.WriteString("value", ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        w.WriteString("type", "string");
                        w.WriteString("value", (string)kv.Value);
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
            File.Move(temp, path, true);
        }

        private static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            Values[key] = value;
            // Each change rewrites the whole file at once. Unity instead keeps changes in memory
            // and writes them to disk on Save or when the application quits.
            Save();
        }

        private static Dictionary<string, object> Read(string path)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(path)))
                {
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        string type = p.Value.GetProperty("type").GetString();
                        JsonElement v = p.Value.GetProperty("value");
                        if (type == "int") values[p.Name] = v.GetInt32();
                        else if (type == "float") values[p.Name] = float.Parse(v.GetString(), CultureInfo.InvariantCulture);
                        else values[p.Name] = v.GetString();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + " (" + ex.Message + "); starting empty");
                values.Clear();
            }
            return values;
        }
    }
}
