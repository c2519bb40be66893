using Client.MainMenu.UI.NewsWindow;
using UnityEngine;

namespace Client.ServerClient
{
	/// <summary>
	/// One entry of the main-screen news feed; the server's feed names it by its object name.
	/// </summary>
	public class NewsItem : MonoBehaviour
	{
		public enum ClickAction
		{
			OpenVkGroup,
			PurchaseSilver,
			PurchaseGold,
			OpenNewsScreen,
			OpenSpecialOffer
		}

		public ClickAction clickAction;
		/// <summary>
		/// The news screen OpenNewsScreen opens.
		/// </summary>
		public NewsScreenTheme associationTheme;
		/// <summary>
		/// Set on items that offer the special offer, which show only while it can be bought.
		/// </summary>
		public bool specialOfferAvailable;
	}
}
