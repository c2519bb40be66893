// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.LogEventResponse): the answer of a server script to an event; not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class LogEventResponse : GSTypedResponse {
		internal LogEventResponse(GSData data) : base(data) {
		}
	}
}
