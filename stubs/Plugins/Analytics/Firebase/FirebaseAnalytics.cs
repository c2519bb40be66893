// Stand-in for the Firebase SDK (Firebase.Analytics.FirebaseAnalytics): records each event and user field in Events and writes it to the log; not Google's code.
using System.Collections.Generic;

namespace Firebase.Analytics {
	public static class FirebaseAnalytics {
		public const string EventEarnVirtualCurrency = "earn_virtual_currency";
		public const string EventLevelEnd = "level_end";
		public const string EventLevelStart = "level_start";
		public const string EventLevelUp = "level_up";
		public const string EventSpendVirtualCurrency = "spend_virtual_currency";
		public const string EventTutorialBegin = "tutorial_begin";
		public const string EventTutorialComplete = "tutorial_complete";
		public const string ParameterItemName = "item_name";
		public const string ParameterLevel = "level";
		public const string ParameterLevelName = "level_name";
		public const string ParameterSuccess = "success";
		public const string ParameterValue = "value";
		public const string ParameterVirtualCurrencyName = "virtual_currency_name";

		/// <summary>
		/// What was recorded, in order, e.g. "level_up(level=3, GoldAmount=10)" or "SetUserId(42)".
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		public static void LogEvent(string name, params Parameter[] parameters) {
			Record(name + "(" + string.Join<Parameter>(", ", parameters) + ")");
		}

		public static void SetUserId(string userId) {
			Record("SetUserId(" + userId + ")");
		}

		public static void SetUserProperty(string name, string property) {
			Record("SetUserProperty(" + name + "=" + property + ")");
		}

		private static void Record(string entry) {
			lock (Events) {
				Events.Add(entry);
			}
			UnityEngine.Debug.Log("[Firebase] " + entry);
		}
	}
}
