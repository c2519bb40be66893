// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.GooglePlayBuyGoodsRequest): a Google Play purchase handed to the server for verification; not GameSparks' code.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodsResponse> {
		public GooglePlayBuyGoodsRequest() : base("GooglePlayBuyGoodsRequest", data => new BuyVirtualGoodsResponse(data)) {
		}

		public GooglePlayBuyGoodsRequest SetSignature(string value) => Set("signature", value);

		public GooglePlayBuyGoodsRequest SetSignedData(string value) => Set("signedData", value);
	}
}
