// Stand-in for Unity IAP (UnityEngine.Purchasing.IStoreListener): what the game answers the store with; not Unity's code.
namespace UnityEngine.Purchasing {
	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}
}
