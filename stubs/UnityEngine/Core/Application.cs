// Stand-in for the Unity engine (UnityEngine.Application): an Android player not installed from a store (or the editor, with CLIENT_EDITOR=1),
// with log events; opens nothing; not Unity's code.
using System;
using System.IO;

namespace UnityEngine {
	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		/// <summary>
		/// Version, identifier, platform, editor flag and reachability come from environment
		/// variables or fixed values here, unlike Unity, which reports the real player and network.
		/// </summary>
		public static string version => Environment.GetEnvironmentVariable("CLIENT_APP_VERSION") ?? "1.0.0";
		public static string identifier => "com.example.client";
		public static string installerName => null;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static bool isEditor => Environment.GetEnvironmentVariable("CLIENT_EDITOR") == "1";
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("CLIENT_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "client-persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Unlike Unity, the URL is only logged and never opened.
		/// </summary>
		public static void OpenURL(string url) {
			Debug.Log("Application.OpenURL: " + url + " (not opened)");
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type) {
			Raise(logMessageReceived, condition, stackTrace, type);
			Raise(logMessageReceivedThreaded, condition, stackTrace, type);
		}

		static void Raise(LogCallback callback, string condition, string stackTrace, LogType type) {
			if (callback == null) return;
			foreach (LogCallback handler in callback.GetInvocationList()) {
				try {
					handler(condition, stackTrace, type);
				} catch (Exception e) {
					Console.WriteLine("[Exception] in a log handler: " + e);
				}
			}
		}
	}
}
