// Stand-in for Unity IAP (UnityEngine.Purchasing.PurchaseEventArgs): the product a paid purchase delivers; not Unity's code.
namespace UnityEngine.Purchasing {
	public class PurchaseEventArgs {
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product purchasedProduct) {
			this.purchasedProduct = purchasedProduct;
		}
	}
}
