// Stand-in for the AppsFlyer plugin (AppsFlyer): records each call in Events and writes it to the log; not AppsFlyer's code.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer {
	/// <summary>
	/// What was recorded, in order, e.g. "init(key)" or "trackRichEvent(MatchStart: mode=solo)".
	/// </summary>
	public static readonly List<string> Events = new List<string>();

	private static string appsFlyerId;

	public static void setAppsFlyerKey(string key) {
		Record("setAppsFlyerKey(" + key + ")");
	}

	public static void setIsDebug(bool shouldEnable) {
		Record("setIsDebug(" + shouldEnable + ")");
	}

	public static void setAppID(string appID) {
		Record("setAppID(" + appID + ")");
	}

	/// <summary>
	/// Gives this install its AppsFlyer id, a local one: the time of the first init and a random number.
	/// </summary>
	public static void init(string devKey, string callbackObject) {
		if (appsFlyerId == null) {
			appsFlyerId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new Random().NextInt64(1000000000000000000L, long.MaxValue);
		}
		Record("init(" + devKey + ", " + callbackObject + ")");
	}

	public static string getAppsFlyerId() {
		return appsFlyerId;
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) {
		Record("trackRichEvent(" + eventName + ": " + string.Join(", ", eventValues.Select(v => v.Key + "=" + v.Value)) + ")");
	}

	private static void Record(string entry) {
		lock (Events) {
			Events.Add(entry);
		}
		UnityEngine.Debug.Log("[AppsFlyer] " + entry);
	}
}
