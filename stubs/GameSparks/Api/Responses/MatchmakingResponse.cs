// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.MatchmakingResponse): the answer to a matchmaking request (the match itself comes as a MatchFoundMessage); not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class MatchmakingResponse : GSTypedResponse {
		internal MatchmakingResponse(GSData data) : base(data) {
		}
	}
}
