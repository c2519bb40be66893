// Stand-in for the GameSparks SDK (GameSparks.Api.Messages.MatchUpdatedMessage): the players of a found match changed; not GameSparks' code.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Messages {
	public class MatchUpdatedMessage : GSTypedResponse {
		internal MatchUpdatedMessage(GSData data) : base(data) {
		}

		public static event Action<MatchUpdatedMessage> Listener;

		internal static void ClearListener() => Listener = null;

		public List<_Participant> Participants => (BaseData.GetGSDataList("participants") ?? new List<GSData>()).ConvertAll(d => new _Participant(d));

		public class _Participant : GSTypedResponse {
			internal _Participant(GSData data) : base(data) {
			}

			public string Id => BaseData.GetString("id");

			public int? PeerId => BaseData.GetInt("peerId");

			public string DisplayName => BaseData.GetString("displayName");
		}
	}
}
