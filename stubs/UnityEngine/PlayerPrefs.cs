// Stand-in for Unity's PlayerPrefs: keys and values kept in a file under Application.persistentDataPath, loaded on first use and written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_Store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Store Data
        {
            get
            {
                if (s_Store == null)
                {
                    s_Store = new Store();
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
                        }
                        catch (JsonException)
                        {
                            Debug.LogWarning("PlayerPrefs: unreadable file " + FilePath + ", starting empty");
                        }
                    }
                }
                return s_Store;
            }
        }

        /// <summary>
        /// Writes the whole store to the file. This stub calls it from every set and delete,
        /// whereas Unity keeps such changes in memory until Save or application quit.
        /// </summary>
        private static void Write()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Data.Ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Data.Strings.Remove(key);
            Data.Ints[key] = value;
            Write();
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Data.Strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Data.Ints.Remove(key);
            Data.Strings[key] = value;
            Write();
        }

        public static void Save()
        {
            Write();
        }

        public static void DeleteKey(string key)
        {
            Data.Ints.Remove(key);
            Data.Strings.Remove(key);
            Write();
        }

        public static void DeleteAll()
        {
            Data.Ints.Clear();
            Data.Strings.Clear();
            Write();
        }

        internal static void Unload()
        {
            s_Store = null;
        }
    }
}
