// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.SocialDisconnectResponse): the answer to unlinking a social account; not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class SocialDisconnectResponse : GSTypedResponse {
		internal SocialDisconnectResponse(GSData data) : base(data) {
		}
	}
}
