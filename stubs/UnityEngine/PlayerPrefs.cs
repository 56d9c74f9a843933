// Stand-in for the Unity engine: PlayerPrefs kept in a JSON file that the host names, and
// JsonUtility over public fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string file;
        static Dictionary<string, string> strings = new Dictionary<string, string>();
        static Dictionary<string, int> ints = new Dictionary<string, int>();

        class Store
        {
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
        }

        internal static void Load(string path)
        {
            file = path;
            var store = path != null && File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), JsonUtility.Options) : new Store();
            strings = store.Strings;
            ints = store.Ints;
        }

        static void Save()
        {
            if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(new Store { Strings = strings, Ints = ints }, JsonUtility.Options));
        }

        public static string GetString(string key, string defaultValue = "") { return strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return ints.TryGetValue(key, out var v) ? v : defaultValue; }
        /// <summary>
        /// Each set rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetString(string key, string value) { strings[key] = value; Save(); }
        public static void SetInt(string key, int value) { ints[key] = value; Save(); }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Public properties are written and private [SerializeField] fields are not, the reverse
        /// of Unity's JsonUtility.
        /// </summary>
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), Options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, Options); }
        public static object FromJson(string json, Type type) { return JsonSerializer.Deserialize(json, type, Options); }
    }
}
