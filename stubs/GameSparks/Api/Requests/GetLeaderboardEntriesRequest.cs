// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.GetLeaderboardEntriesRequest): a player's entries in several leaderboards; not GameSparks' code.
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class GetLeaderboardEntriesRequest : GSTypedRequest<GetLeaderboardEntriesRequest, GetLeaderboardEntriesResponse> {
		public GetLeaderboardEntriesRequest() : base("GetLeaderboardEntriesRequest", data => new GetLeaderboardEntriesResponse(data)) {
		}

		public GetLeaderboardEntriesRequest SetLeaderboards(List<string> value) => Set("leaderboards", value);

		public GetLeaderboardEntriesRequest SetPlayer(string value) => Set("player", value);
	}
}
