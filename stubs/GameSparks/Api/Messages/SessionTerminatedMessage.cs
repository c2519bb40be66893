// Stand-in for the GameSparks SDK (GameSparks.Api.Messages.SessionTerminatedMessage): the server ended this session; not GameSparks' code.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages {
	public class SessionTerminatedMessage : GSTypedResponse {
		internal SessionTerminatedMessage(GSData data) : base(data) {
		}

		// A plain delegate, set (not added to) by the game.
		public static Action<SessionTerminatedMessage> Listener { get; set; }
	}
}
