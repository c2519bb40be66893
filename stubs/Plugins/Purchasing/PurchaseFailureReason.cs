// Stand-in for Unity IAP (UnityEngine.Purchasing.PurchaseFailureReason): why a purchase failed; not Unity's code.
namespace UnityEngine.Purchasing {
	public enum PurchaseFailureReason {
		PaymentDeclined
	}
}
