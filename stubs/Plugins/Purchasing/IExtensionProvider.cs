// Stand-in for Unity IAP (UnityEngine.Purchasing.IExtensionProvider): the store's platform extensions (the game uses none); not Unity's code.
namespace UnityEngine.Purchasing {
	public interface IExtensionProvider {
	}
}
