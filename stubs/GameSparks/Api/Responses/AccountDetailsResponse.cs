// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.AccountDetailsResponse): the player's account: name, id, currencies, linked accounts and script data; not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class AccountDetailsResponse : GSTypedResponse {
		internal AccountDetailsResponse(GSData data) : base(data) {
		}

		public GSData Currencies => BaseData.GetGSData("currencies");

		public string DisplayName => BaseData.GetString("displayName");

		public string UserId => BaseData.GetString("userId");

		public GSData ExternalIds => BaseData.GetGSData("externalIds");
	}
}
