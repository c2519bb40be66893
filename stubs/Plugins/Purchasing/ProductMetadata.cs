// Stand-in for Unity IAP (UnityEngine.Purchasing.ProductMetadata): a product's store listing (title, description, price); not Unity's code.
namespace UnityEngine.Purchasing {
	public class ProductMetadata {
		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public decimal localizedPrice { get; }
		public string isoCurrencyCode { get; }

		internal ProductMetadata(string localizedTitle, string localizedDescription, decimal localizedPrice, string isoCurrencyCode) {
			this.localizedTitle = localizedTitle;
			this.localizedDescription = localizedDescription;
			this.localizedPrice = localizedPrice;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}
}
