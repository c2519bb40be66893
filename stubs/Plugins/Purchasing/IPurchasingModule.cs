// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension.IPurchasingModule): a store module the configuration is built on; not Unity's code.
namespace UnityEngine.Purchasing.Extension {
	public interface IPurchasingModule {
	}
}
