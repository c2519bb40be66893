// Stand-in for the devtodev SDK (DevToDev.Analytics): records each call in Events and writes it to the log; not devtodev's code.
using System.Collections.Generic;
using System.Linq;

namespace DevToDev {
	public static class Analytics {
		/// <summary>
		/// What was recorded, in order, e.g. "CustomEvent(MatchStart: mode=solo)" or "Tutorial(2)".
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		private static string userId;

		public static User ActiveUser { get; } = new User();

		public static string UserId {
			get { return userId; }
			set {
				userId = value;
				Record("UserId(" + value + ")");
			}
		}

		/// <summary>
		/// Recording and logging happen whatever isActive says, while the devtodev SDK uses this
		/// call to switch its own logging on or off.
		/// </summary>
		public static void SetActiveLog(bool isActive) {
			Record("SetActiveLog(" + isActive + ")");
		}

		/// <summary>
		/// Only appId is recorded, secretKey is ignored and no session is set up, unlike the
		/// devtodev SDK, which initializes with both keys.
		/// </summary>
		public static void Initialize(string appId, string secretKey) {
			Record("Initialize(" + appId + ")");
		}

		public static void StartSession() {
			Record("StartSession()");
		}

		public static void CustomEvent(string eventName, CustomEventParams eventParams) {
			Record("CustomEvent(" + eventName + ": " + eventParams + ")");
		}

		public static void Tutorial(int step) {
			Record("Tutorial(" + step + ")");
		}

		public static void LevelUp(int level, Dictionary<string, int> resources) {
			Record("LevelUp(" + level + ": " + Join(resources.Select(r => new KeyValuePair<string, object>(r.Key, r.Value))) + ")");
		}

		public static void StartProgressionEvent(string locationName, LocationEventParams eventParams) {
			Record("StartProgressionEvent(" + locationName + ": " + eventParams + ")");
		}

		public static void EndProgressionEvent(string locationName, LocationEventParams eventParams) {
			Record("EndProgressionEvent(" + locationName + ": " + eventParams + ")");
		}

		public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType) {
			Record("CurrencyAccrual(" + amount + " " + currencyName + ", " + accrualType + ")");
		}

		public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency) {
			Record("InAppPurchase(" + purchaseId + ", " + purchaseType + ", " + purchaseAmount + " for " + purchasePrice + " " + purchaseCurrency + ")");
		}

		public static void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) {
			Record("RealPayment(" + paymentId + ", " + inAppName + ", " + inAppPrice + " " + inAppCurrencyISOCode + ")");
		}

		internal static string Join(IEnumerable<KeyValuePair<string, object>> values) {
			return string.Join(", ", values.Select(v => v.Key + "=" + v.Value));
		}

		internal static void Record(string entry) {
			lock (Events) {
				Events.Add(entry);
			}
			UnityEngine.Debug.Log("[DevToDev] " + entry);
		}
	}
}
