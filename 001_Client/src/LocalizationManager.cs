using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client {
	/// <summary>
	/// The game's text by key, read from Resources/Localization/Strings. A key the table lacks
	/// is shown as the key itself.
	/// </summary>
	public static class LocalizationManager {
		private static Dictionary<string, string> values;

		public static void Init() {
			values = new Dictionary<string, string>();
			var table = Resources.Load<StringsTable>("Localization/Strings");
			foreach (var entry in table.entries) {
				values[entry.key] = entry.value;
			}
		}

		public static string GetLocalizedValue(string key) {
			if (values == null) {
				Init();
			}
			string value;
			return values.TryGetValue(key, out value) ? value : key;
		}

		public static string GetFormat(string key, params object[] args) {
			return string.Format(GetLocalizedValue(key), args);
		}

		private class StringsTable : ScriptableObject {
			public Entry[] entries;
		}

		[Serializable]
		private class Entry {
			public string key;
			public string value;
		}
	}
}
