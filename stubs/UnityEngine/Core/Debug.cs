// Stand-in for the Unity engine (UnityEngine.Debug): writes each message to the console with its level and raises Application's log events; not Unity's code.
using System;
using System.Diagnostics;

namespace UnityEngine {
	public static class Debug {
		static readonly object gate = new object();

		public static void Log(object message) => Write(LogType.Log, message, null);
		/// <summary>
		/// The context argument is dropped here and in every other overload that takes one. In
		/// Unity, it links the message to that object in the Console.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message, null);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
		public static void LogException(Exception exception) => LogException(exception, null);

		public static void LogException(Exception exception, Object context) {
			if (exception == null) return;
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		static void Write(LogType type, object message, string stackTrace) {
			string text = message == null ? "Null" : message.ToString();
			if (stackTrace == null) stackTrace = new StackTrace(2, false).ToString();
			lock (gate) {
				Console.WriteLine("[" + type + "] " + text + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
			}
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}
