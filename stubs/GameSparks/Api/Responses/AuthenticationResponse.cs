// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.AuthenticationResponse): the answer to a sign-in: the player signed in; not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class AuthenticationResponse : GSTypedResponse {
		internal AuthenticationResponse(GSData data) : base(data) {
		}

		public string DisplayName => BaseData.GetString("displayName");

		public string UserId => BaseData.GetString("userId");
	}
}
