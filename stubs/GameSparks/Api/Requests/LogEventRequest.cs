// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.LogEventRequest): an event sent to a server script by its event key; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse> {
		public LogEventRequest() : base("LogEventRequest", data => new LogEventResponse(data)) {
		}

		public LogEventRequest SetEventKey(string value) => Set("eventKey", value);

		public LogEventRequest SetEventAttribute(string key, string value) => Set(key, value);

		public LogEventRequest SetEventAttribute(string key, long value) => Set(key, value);

		public LogEventRequest SetEventAttribute(string key, GSData value) => Set(key, value);
	}
}
