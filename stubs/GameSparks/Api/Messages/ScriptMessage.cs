// Stand-in for the GameSparks SDK (GameSparks.Api.Messages.ScriptMessage): a message a server script pushes, told apart by ExtCode; not GameSparks' code.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages {
	public class ScriptMessage : GSTypedResponse {
		internal ScriptMessage(GSData data) : base(data) {
		}

		public static event Action<ScriptMessage> Listener;

		internal static void ClearListener() => Listener = null;

		public string ExtCode => BaseData.GetString("extCode");

		public GSData Data => BaseData.GetGSData("data");

		internal static void Raise(ScriptMessage message) => Listener?.Invoke(message);
	}
}
