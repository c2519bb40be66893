// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.GooglePlayConnectRequest): sign-in with a Google Play server auth code; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class GooglePlayConnectRequest : GSTypedRequest<GooglePlayConnectRequest, AuthenticationResponse> {
		public GooglePlayConnectRequest() : base("GooglePlayConnectRequest", data => new AuthenticationResponse(data)) {
		}

		public GooglePlayConnectRequest SetCode(string value) => Set("code", value);

		public GooglePlayConnectRequest SetDisplayName(string value) => Set("displayName", value);

		public GooglePlayConnectRequest SetSyncDisplayName(bool value) => Set("syncDisplayName", value);

		public GooglePlayConnectRequest SetRedirectUri(string value) => Set("redirectUri", value);
	}
}
