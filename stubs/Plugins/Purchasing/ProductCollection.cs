// Stand-in for Unity IAP (UnityEngine.Purchasing.ProductCollection): the store's products by id; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
	public class ProductCollection {
		private readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

		internal ProductCollection(IEnumerable<Product> products) {
			foreach (var product in products) {
				byId[product.definition.id] = product;
			}
		}

		public Product WithID(string id) {
			Product product;
			return id != null && byId.TryGetValue(id, out product) ? product : null;
		}
	}
}
