// Stand-in for the GameSparks SDK (GameSparks.Api.Responses.ListVirtualGoodsResponse): the catalogue of virtual goods; not GameSparks' code.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses {
	public class ListVirtualGoodsResponse : GSTypedResponse {
		internal ListVirtualGoodsResponse(GSData data) : base(data) {
		}

		public List<_VirtualGood> VirtualGoods => (BaseData.GetGSDataList("virtualGoods") ?? new List<GSData>()).ConvertAll(d => new _VirtualGood(d));

		public class _VirtualGood : GSTypedResponse {
			internal _VirtualGood(GSData data) : base(data) {
			}

			public string Name => BaseData.GetString("name");

			public string Description => BaseData.GetString("description");

			public string ShortCode => BaseData.GetString("shortCode");

			public GSData CurrencyCosts => BaseData.GetGSData("currencyCosts");

			public List<_BundledGood> BundledGoods => (BaseData.GetGSDataList("bundledGoods") ?? new List<GSData>()).ConvertAll(d => new _BundledGood(d));
		}

		public class _BundledGood : GSTypedResponse {
			internal _BundledGood(GSData data) : base(data) {
			}

			public string ShortCode => BaseData.GetString("shortCode");

			public long? Qty => BaseData.GetLong("qty");
		}
	}
}
