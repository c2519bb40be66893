// Stand-in for Unity IAP (UnityEngine.Purchasing.IStoreController): the initialized store; not Unity's code.
namespace UnityEngine.Purchasing {
	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}
}
