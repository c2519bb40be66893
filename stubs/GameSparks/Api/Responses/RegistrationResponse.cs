// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.RegistrationResponse): the answer to a registration; not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class RegistrationResponse : GSTypedResponse {
		internal RegistrationResponse(GSData data) : base(data) {
		}
	}
}
