// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.DeviceAuthenticationRequest): sign-in by this device; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse> {
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", data => new AuthenticationResponse(data)) {
		}

		public DeviceAuthenticationRequest SetSegments(GSRequestData value) => Set("segments", value);

		// The device signing in; unset, it is this one.
		public DeviceAuthenticationRequest SetDeviceId(string value) => Set("deviceId", value);
	}
}
