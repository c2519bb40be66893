// Stand-in for Unity IAP (UnityEngine.Purchasing.ProductType): the kind of a product; not Unity's code.
namespace UnityEngine.Purchasing {
	public enum ProductType {
		Consumable
	}
}
