// Stand-in for Unity IAP (UnityEngine.Purchasing.StandardPurchasingModule): the platform's store module, here the stand-in store; not Unity's code.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing {
	public class StandardPurchasingModule : IPurchasingModule {
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		private StandardPurchasingModule() {
		}

		public static StandardPurchasingModule Instance() {
			return instance;
		}
	}
}
