// Stand-in for Unity IAP (UnityEngine.Purchasing.ProductDefinition): a product's ids and kind; not Unity's code.
namespace UnityEngine.Purchasing {
	public class ProductDefinition {
		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }

		internal ProductDefinition(string id, string storeSpecificId, ProductType type) {
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}
}
