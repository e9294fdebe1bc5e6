// Stand-in for UnityEngine.PlayerPrefs: kept in StandIn.Engine.DataPath/playerprefs.json, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, object> s_Values;

        private static string FilePath => Path.Combine(Engine.DataPath, "playerprefs.json");

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key) is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;

        public static bool HasKey(string key) => Get(key) != null;

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                Values().Remove(key);
                Write();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                // Set and DeleteKey already write the file, so Save only writes it again, unlike
                // Unity, which keeps changes in memory until Save or quit.
                Values();
                Write();
            }
        }

        /// <summary>Forgets the loaded values; the next call reads the file again.</summary>
        internal static void Drop()
        {
            lock (s_Lock)
                s_Values = null;
        }

        private static object Get(string key)
        {
            lock (s_Lock)
                return Values().TryGetValue(key, out object value) ? value : null;
        }

        private static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values()[key] = value;
                Write();
            }
        }

        private static Dictionary<string, object> Values()
        {
            if (s_Values != null)
                return s_Values;
            s_Values = new Dictionary<string, object>();
            if (File.Exists(FilePath))
                foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(FilePath)))
                    s_Values[entry.Key] = entry.Value.Type switch
                    {
                        JTokenType.Integer => (int)entry.Value,
                        JTokenType.Float => (float)entry.Value,
                        _ => (string)entry.Value
                    };
            return s_Values;
        }

        private static void Write()
        {
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }
    }
}
