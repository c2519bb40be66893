// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): preferences kept in PlayerPrefs.json under Application.persistentDataPath; not Unity's code.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		sealed class Store {
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store store;
		static string storePath;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Store Data {
			get {
				string path = FilePath;
				if (store == null || storePath != path) {
					storePath = path;
					store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
				}
				return store;
			}
		}

		static void Remove(string key) {
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		/// <summary>
		/// Each Set here rewrites the whole file at once, while Unity keeps changes in memory until
		/// Save or a normal quit.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;


		public static void DeleteAll() {
			store = new Store();
			storePath = FilePath;
			Save();
		}

		public static void Save() {
			Store data = Data;
			File.WriteAllText(storePath, JsonConvert.SerializeObject(data, Formatting.Indented));
		}
	}
}
