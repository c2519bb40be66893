// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.SocialDisconnectRequest): unlinking a social account from the player; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class SocialDisconnectRequest : GSTypedRequest<SocialDisconnectRequest, SocialDisconnectResponse> {
		public SocialDisconnectRequest() : base("SocialDisconnectRequest", data => new SocialDisconnectResponse(data)) {
		}

		public SocialDisconnectRequest SetSystemId(string value) => Set("systemId", value);
	}
}
