// Stand-in for Unity IAP (UnityEngine.Purchasing.InitializationFailureReason): why the store failed to start (the stand-in store always starts); not Unity's code.
namespace UnityEngine.Purchasing {
	public enum InitializationFailureReason {
	}
}
