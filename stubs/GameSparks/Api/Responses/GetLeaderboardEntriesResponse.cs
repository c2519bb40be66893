// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.GetLeaderboardEntriesResponse): the player's entries, one object per leaderboard short code; not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class GetLeaderboardEntriesResponse : GSTypedResponse {
		internal GetLeaderboardEntriesResponse(GSData data) : base(data) {
		}
	}
}
