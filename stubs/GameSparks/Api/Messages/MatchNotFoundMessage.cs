// Stand-in for the GameSparks SDK (GameSparks.Api.Messages.MatchNotFoundMessage): matchmaking gave up without a match; not GameSparks' code.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages {
	public class MatchNotFoundMessage : GSTypedResponse {
		internal MatchNotFoundMessage(GSData data) : base(data) {
		}

		public static event Action<MatchNotFoundMessage> Listener;

		internal static void ClearListener() => Listener = null;
	}
}
