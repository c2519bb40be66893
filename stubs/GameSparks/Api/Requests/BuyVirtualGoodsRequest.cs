// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.BuyVirtualGoodsRequest): buying a virtual good for a game currency; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class BuyVirtualGoodsRequest : GSTypedRequest<BuyVirtualGoodsRequest, BuyVirtualGoodsResponse> {
		public BuyVirtualGoodsRequest() : base("BuyVirtualGoodsRequest", data => new BuyVirtualGoodsResponse(data)) {
		}

		public BuyVirtualGoodsRequest SetShortCode(string value) => Set("shortCode", value);

		public BuyVirtualGoodsRequest SetCurrencyShortCode(string value) => Set("currencyShortCode", value);

		public BuyVirtualGoodsRequest SetQuantity(int value) => Set("quantity", value);
	}
}
