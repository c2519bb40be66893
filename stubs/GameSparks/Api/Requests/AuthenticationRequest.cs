// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.AuthenticationRequest): sign-in by user name and password; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse> {
		public AuthenticationRequest() : base("AuthenticationRequest", data => new AuthenticationResponse(data)) {
		}

		public AuthenticationRequest SetUserName(string value) => Set("userName", value);

		public AuthenticationRequest SetPassword(string value) => Set("password", value);
	}
}
