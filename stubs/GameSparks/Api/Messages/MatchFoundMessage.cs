// Stand-in for the GameSparks SDK (GameSparks.Api.Messages.MatchFoundMessage): matchmaking found a match, with its real-time server and players; not GameSparks' code.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Messages {
	public class MatchFoundMessage : GSTypedResponse {
		internal MatchFoundMessage(GSData data) : base(data) {
		}

		public static event Action<MatchFoundMessage> Listener;

		internal static void ClearListener() => Listener = null;

		public string MatchId => BaseData.GetString("matchId");

		public string MatchShortCode => BaseData.GetString("matchShortCode");

		public GSData MatchData => BaseData.GetGSData("matchData");

		public string Host => BaseData.GetString("host");

		public int? Port => BaseData.GetInt("port");

		public string AccessToken => BaseData.GetString("accessToken");

		public List<_Participant> Participants => (BaseData.GetGSDataList("participants") ?? new List<GSData>()).ConvertAll(d => new _Participant(d));

		internal static void Raise(MatchFoundMessage message) => Listener?.Invoke(message);

		public class _Participant : GSTypedResponse {
			internal _Participant(GSData data) : base(data) {
			}

			public string Id => BaseData.GetString("id");

			public int? PeerId => BaseData.GetInt("peerId");

			public string DisplayName => BaseData.GetString("displayName");

			public GSData ParticipantData => BaseData.GetGSData("participantData");
		}
	}
}
