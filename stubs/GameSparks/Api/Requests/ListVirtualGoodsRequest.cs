// Stand-in for the GameSparks SDK (GameSparks.Api.Requests.ListVirtualGoodsRequest): the catalogue of virtual goods with some tags; not GameSparks' code.
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests {
	public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsRequest, ListVirtualGoodsResponse> {
		public ListVirtualGoodsRequest() : base("ListVirtualGoodsRequest", data => new ListVirtualGoodsResponse(data)) {
		}

		public ListVirtualGoodsRequest SetTags(List<string> value) => Set("tags", value);
	}
}
