// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.MatchmakingRequest): joining or leaving (action "cancel") matchmaking; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse> {
		public MatchmakingRequest() : base("MatchmakingRequest", data => new MatchmakingResponse(data)) {
		}

		public MatchmakingRequest SetMatchShortCode(string value) => Set("matchShortCode", value);

		public MatchmakingRequest SetSkill(int value) => Set("skill", value);

		public MatchmakingRequest SetParticipantData(GSRequestData value) => Set("participantData", value);

		public MatchmakingRequest SetAction(string value) => Set("action", value);
	}
}
