// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing): starts the stand-in store with the configured products and hands it to the listener; not Unity's code.
namespace UnityEngine.Purchasing {
	public static class UnityPurchasing {
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			var store = new StandInStore(listener, builder.products);
			Debug.Log("[Purchasing] Initialized with " + builder.products.Count + " products");
			listener.OnInitialized(store, store);
		}
	}
}
