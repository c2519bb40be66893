// Stand-in for the GameSparks SDK (GameSparks.Core.GSTypedRequest): a request built by chained setters and sent with a callback; not GameSparks' code.
using System;

namespace GameSparks.Core {
	public abstract class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse {
		readonly GSRequestData request = new GSRequestData();
		readonly Func<GSData, TResponse> createResponse;

		protected GSTypedRequest(string requestClass, Func<GSData, TResponse> createResponse) {
			request.AddString("@class", "." + requestClass);
			this.createResponse = createResponse;
		}

		public TRequest SetScriptData(GSRequestData scriptData) => Set("scriptData", scriptData);

		protected TRequest Set(string name, object value) {
			request.Set(name, value);
			return (TRequest)this;
		}

		// The answer comes back on the main thread during a later frame; callback may be null.
		public void Send(Action<TResponse> callback) {
			GS.Instance.Send(request, response => callback?.Invoke(createResponse(response)));
		}
	}
}
