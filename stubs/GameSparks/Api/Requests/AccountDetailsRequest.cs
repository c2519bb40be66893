// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.AccountDetailsRequest): the player's account details and script data; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse> {
		public AccountDetailsRequest() : base("AccountDetailsRequest", data => new AccountDetailsResponse(data)) {
		}
	}
}
