// Stand-in for UnityEngine's PlayerPrefs and the community PlayerPrefsX script (written for this project; not their code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {
    // All keys live in one file, <persistentDataPath>/PlayerPrefs.json, read on first use and again
    // whenever persistentDataPath has changed since.
    public static class PlayerPrefs {
        sealed class Store {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions myOptions = new JsonSerializerOptions {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };
        static Store myStore;
        static string myDir;

        static string FilePath => Path.Combine(myDir, "PlayerPrefs.json");

        static Store S {
            get {
                string dir = Application.persistentDataPath;
                if (myStore == null || myDir != dir) {
                    myDir = dir;
                    myStore = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), myOptions) : new Store();
                }
                return myStore;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => S.Ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.Strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value) { DeleteKey(key); S.Ints[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); S.Strings[key] = value ?? ""; }

        public static bool HasKey(string key) => S.Ints.ContainsKey(key) || S.Strings.ContainsKey(key);

        public static void DeleteKey(string key) {
            S.Ints.Remove(key);
            S.Strings.Remove(key);
        }

        /// <summary>
        /// Only this call writes the file. Unity's PlayerPrefs also writes to disk by itself when
        /// the application quits, which this stub never does.
        /// </summary>
        public static void Save() {
            Store s = S;
            Directory.CreateDirectory(myDir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s, myOptions));
        }
    }
}

// Int arrays kept as comma-separated strings on PlayerPrefs.
public static class PlayerPrefsX {
    public static int[] GetIntArray(string key) {
        string s = UnityEngine.PlayerPrefs.GetString(key);
        return s.Length == 0 ? new int[0] : s.Split(',').Select(int.Parse).ToArray();
    }

    public static bool SetIntArray(string key, int[] values) {
        UnityEngine.PlayerPrefs.SetString(key, string.Join(",", values));
        return true;
    }
}
