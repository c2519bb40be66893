// Stand-in for the GameSparks SDK (GameSparks.Core.GS): the static entry to the connection and its platform; not GameSparks' code.
using System;
using GameSparks.Platforms;

namespace GameSparks.Core {
	public static class GS {
		// Raised on the main thread when the connection to the backend comes up (true) or goes down (false).
		public static Action<bool> GameSparksAvailable { get; set; }

		public static GSInstance Instance => GSInstance.Current;

		public static bool Available => Instance.Available;

		public static PlatformBase GSPlatform => Instance.Platform;

		public static void Reconnect() => Instance.Reconnect();

		public static void Disconnect() => Instance.Disconnect();

		public static void Reset() => Instance.Reset();
	}
}
