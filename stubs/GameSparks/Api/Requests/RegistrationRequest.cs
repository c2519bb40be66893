// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.RegistrationRequest): registration of a user name (the game uses it to read the server state); not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse> {
		public RegistrationRequest() : base("RegistrationRequest", data => new RegistrationResponse(data)) {
		}

		public RegistrationRequest SetUserName(string value) => Set("userName", value);

		public RegistrationRequest SetPassword(string value) => Set("password", value);

		public RegistrationRequest SetDisplayName(string value) => Set("displayName", value);
	}
}
