// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.BuyVirtualGoodsResponse): the answer to a purchase: what it added (named apart from the game's own BuyVirtualGoodResponse); not GameSparks' code.
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class BuyVirtualGoodsResponse : GSTypedResponse {
		internal BuyVirtualGoodsResponse(GSData data) : base(data) {
		}

		public GSData CurrenciesAdded => BaseData.GetGSData("currenciesAdded");
	}
}
