// Stand-in for the Facebook SDK (Facebook.Unity.FB): records each purchase in Events and writes it to the log; not Facebook's code.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity {
	public static class FB {
		/// <summary>
		/// What was recorded, in order, e.g. "LogPurchase(0.99 USD: transaction_id=...)".
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters) {
			var entry = "LogPurchase(" + logPurchase + " " + currency + ": " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + ")";
			lock (Events) {
				Events.Add(entry);
			}
			UnityEngine.Debug.Log("[Facebook] " + entry);
		}
	}
}
