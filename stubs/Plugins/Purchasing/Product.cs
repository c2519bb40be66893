// Stand-in for Unity IAP (UnityEngine.Purchasing.Product): a product the store sells, with the receipt of its last purchase; not Unity's code.
namespace UnityEngine.Purchasing {
	public class Product {
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool availableToPurchase { get; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata) {
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}
	}
}
