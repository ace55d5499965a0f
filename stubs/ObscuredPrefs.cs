// Stand-in for the anti-cheat package's ObscuredPrefs (an asset-store package that no registry serves): the values
// are kept in memory for the run, as they are, without encryption.
using System.Collections.Generic;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();

        static T Get<T>(string key, T defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) ? (T)value : defaultValue;
        }

        public static string GetString(string key) { return Get(key, ""); }
        public static void SetString(string key, string value) { values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static bool GetBool(string key) { return Get(key, false); }
        public static void SetBool(string key, bool value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }
    }
}
