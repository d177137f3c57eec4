// Stand-in for the Unity engine's PlayerPrefs: kept in memory, read lazily from and saved to
// PlayerPrefs.json under Application.persistentDataPath (Save, and on quit, write it).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values are kept in a PlayerPrefs.json file under Application.persistentDataPath here,
        /// unlike Unity, which keeps them in a platform store such as the Windows registry.
        /// </summary>
        static Dictionary<string, object> _values;
        static string _file;

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                _file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                try
                {
                    if (File.Exists(_file))
                        foreach (var p in JObject.Parse(File.ReadAllText(_file)).Properties())
                            _values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                                : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.ToString();
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + _file + ": " + e.Message); }
                return _values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            var o = new JObject();
            foreach (var kv in Values) o[kv.Key] = JToken.FromObject(kv.Value);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                File.WriteAllText(_file, o.ToString(Formatting.Indented));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + _file + ": " + e.Message); }
        }

        internal static void SaveIfLoaded() { if (_values != null) Save(); }
        /// <summary>Forgets the values in memory; the next use reads the file again (EngineLoop.Reset).</summary>
        internal static void Unload() { _values = null; _file = null; }
    }
}
