// Stand-in for Unity IAP (UnityEngine.Purchasing.PurchaseProcessingResult): Pending keeps the transaction open until ConfirmPendingPurchase; not Unity's code.
namespace UnityEngine.Purchasing {
	public enum PurchaseProcessingResult {
		Pending
	}
}
