// Stand-in for Unity's UnityEngine.PlayerPrefs: a key/value store kept in persistentDataPath/PlayerPrefs.json,
// written on Save() and when the application quits.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity allows these calls only from the main thread. This stub takes a lock instead, so any
    /// thread may call them.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static bool s_Dirty;

        /// <summary>
        /// Unity uses a per-platform store, such as the registry on Windows or a plist on macOS,
        /// rather than a JSON file.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                    {
                        var raw = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                        if (raw != null)
                            foreach (var kv in raw)
                                s_Values[kv.Key] = kv.Value.t == "i" ? (object)Convert.ToInt32(kv.Value.v) : kv.Value.t == "f" ? (object)Convert.ToSingle(kv.Value.v) : kv.Value.v?.ToString() ?? "";
                    }
                }
                catch (Exception ex) { Debug.LogWarning("PlayerPrefs file unreadable: " + ex.Message); }
                return s_Values;
            }
        }

        sealed class Entry { public string t; public object v; }

        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; s_Dirty = true; } }
        static object Get(string key) { lock (s_Lock) return Values.TryGetValue(key, out var v) ? v : null; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key) is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) s_Dirty = true; } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); s_Dirty = true; } }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (!s_Dirty || s_Values == null) return;
                var raw = new Dictionary<string, Entry>();
                foreach (var kv in s_Values)
                    raw[kv.Key] = new Entry { t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s", v = kv.Value };
                var tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(raw, Formatting.Indented));
                File.Move(tmp, FilePath, true);
                s_Dirty = false;
            }
        }
    }
}
