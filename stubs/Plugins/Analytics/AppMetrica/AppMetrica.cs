// Stand-in for the Yandex AppMetrica plugin (AppMetrica): the component that activates AppMetrica with its API key, and the reporter behind Instance, which records each report in Events and writes it to the log; not Yandex's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppMetrica : MonoBehaviour {
	/// <summary>
	/// What was recorded, in order, e.g. "ReportEvent(LevelUp: Gold=10)" or "SetUserProfileID(42)".
	/// </summary>
	public static readonly List<string> Events = new List<string>();

	private static AppMetrica instance;

	public string ApiKey;

	public static AppMetrica Instance {
		get {
			if (instance == null) {
				instance = new GameObject("AppMetrica").AddComponent<AppMetrica>();
			}
			return instance;
		}
	}

	public void InitMetrica() {
		instance = this;
		Record("Activate(" + ApiKey + ")");
	}

	public void ReportEvent(string message) {
		Record("ReportEvent(" + message + ")");
	}

	public void ReportEvent(string message, Dictionary<string, object> parameters) {
		Record("ReportEvent(" + message + ": " + Join(parameters) + ")");
	}

	public void SetUserProfileID(string userProfileID) {
		Record("SetUserProfileID(" + userProfileID + ")");
	}

	public void ReportUserProfile(YandexAppMetricaUserProfile profile) {
		Record("ReportUserProfile(" + profile + ")");
	}

	public void ReportRevenue(YandexAppMetricaRevenue revenue) {
		Record("ReportRevenue(" + revenue + ")");
	}

	private static string Join(IDictionary parameters) {
		return string.Join(", ", parameters.Keys.Cast<object>().Select(k => k + "=" + (parameters[k] is IDictionary nested ? "[" + Join(nested) + "]" : parameters[k])));
	}

	private static void Record(string entry) {
		lock (Events) {
			Events.Add(entry);
		}
		Debug.Log("[AppMetrica] " + entry);
	}
}
