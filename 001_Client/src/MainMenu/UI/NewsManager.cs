/*
 * Connects the main-menu news feed view to lobby data. Update polls the lobby's general feed and
 * the player's eligibility for the newcomer offer, and pushes items to the view only when either
 * of them changes. The filter callback hides news-screen items that were already seen, and hides
 * offer items while the offer is unavailable. Clicks are routed through the main menu manager to
 * the shop, the offer window, a news screen or a group page.
 */
using System;
using Client.MonoBehaviours;
using Client.Network;
using Client.ServerClient;
using UnityEngine;

namespace Client.MainMenu.UI
{
	class NewsManager : MenuView
	{
		const int VkGroupId = 0;

		readonly MainMenuManager mainMenuManager;
		readonly Newsfeed newsfeed;
		string[] cachedNewsfeed;
		bool specialOfferAvailable;

		internal NewsManager(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Newsfeed")
		{
			this.mainMenuManager = mainMenuManager;
			newsfeed = Transform.GetComponent<Newsfeed>();
			newsfeed.onFilterItem = OnFilter;
			newsfeed.onClick = OnClick;
		}

		public override void Show()
		{
			// The view appears only while the special offer is available and has not been bought.
			if (!MainMenuManager.IsSpecialOfferAvailable || MainMenuManager.IsSpecialOfferPurchased)
				return;
			base.Show();
		}

		bool OnFilter(NewsItem item)
		{
			if (item.clickAction == NewsItem.ClickAction.OpenNewsScreen)
				return !mainMenuManager.GetNewsScreenSeen(item.associationTheme);
			return !item.specialOfferAvailable || specialOfferAvailable;
		}

		void OnClick(NewsItem item)
		{
			switch (item.clickAction)
			{
				case NewsItem.ClickAction.OpenVkGroup:
					VkApi.OpenGroup(VkGroupId);
					break;
				case NewsItem.ClickAction.PurchaseSilver:
					mainMenuManager.ShowShop("Silver");
					break;
				case NewsItem.ClickAction.PurchaseGold:
					mainMenuManager.ShowShop("Gold");
					break;
				case NewsItem.ClickAction.OpenNewsScreen:
					mainMenuManager.OpenNewsScreen(item.associationTheme);
					break;
				case NewsItem.ClickAction.OpenSpecialOffer:
					mainMenuManager.ShowSpecialOfferWindow();
					break;
			}
		}

		internal void Update()
		{
			var newsfeed = mainMenuManager.lobbyNetwork.GeneralNewsfeed;
			// The offer lasts seven days from player creation and requires level 3 or higher; for
			// example, a level 3 player created six days ago has about one day left.
			var newbieTimeLeft = MainMenuManager.playerCreationTime + TimeSpan.FromDays(7) - DateTime.Now;
			var specialOfferAvailable = newbieTimeLeft.TotalSeconds > 0 && mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.level >= 3;
			// The countdown is pushed on every call, even when the item list below is left
			// unchanged.
			if (specialOfferAvailable)
				this.newsfeed.SetSpecialOfferTime(newbieTimeLeft);
			// The array is compared by reference. The same instance with unchanged eligibility
			// skips the reset, and a null feed always skips it.
			if ((newsfeed == cachedNewsfeed) && (specialOfferAvailable == this.specialOfferAvailable) || newsfeed == null)
				return;
			cachedNewsfeed = newsfeed;
			this.specialOfferAvailable = specialOfferAvailable;
			this.newsfeed.SetItems(cachedNewsfeed, MainMenuManager.playerCreationTime);
		}

		internal void Refresh()
		{
			if (cachedNewsfeed == null || cachedNewsfeed.Length == 0)
				return;
			newsfeed.SetItems(cachedNewsfeed, MainMenuManager.playerCreationTime);
		}
	}
}
