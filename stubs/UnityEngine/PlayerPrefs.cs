// Stand-in for the Unity engine: PlayerPrefs, a key/value store kept in PlayerPrefs.json under Application.persistentDataPath
// (read at first use, written by Save and when the application quits).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static readonly object s_lock = new object();
        static Dictionary<string, object> s_values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                return s_values;
            }
        }

        static void Set(string key, object value) { lock (s_lock) Values[key] = value; }
        static object Get(string key) { lock (s_lock) return Values.TryGetValue(key, out var v) ? v : null; }

        /// <summary>
        /// Numbers are stored as long and double, the types Newtonsoft gives JSON numbers when it
        /// reads the file back, so GetInt and GetFloat see the same types before and after a
        /// reload.
        /// </summary>
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is long l ? (int)l : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key) is double d ? (float)d : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
        public static bool HasKey(string key) => Get(key) != null;
        public static void DeleteKey(string key) { lock (s_lock) Values.Remove(key); }
        public static void DeleteAll() { lock (s_lock) Values.Clear(); }

        public static void Save()
        {
            lock (s_lock)
            {
                if (s_values == null) return;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_values, Formatting.Indented));
            }
        }
    }
}
