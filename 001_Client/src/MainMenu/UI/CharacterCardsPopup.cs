/*
 * Shows one hero's card popup. It offers three card packs of 10, 20 and 50 cards bought with gold,
 * shows the chosen hero's icon, level and card progress, and links to the world map and the daily
 * quests tab. SetCharacterType chooses the hero and prices the packs. Update redraws the level
 * panel after a hero change or when either lobby version moves. A pack purchase locks lobby
 * requests until the callback arrives and shows the reward on success.
 */
using System;
using System.Collections.Generic;
using Client.UI;
using UnityEngine;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Network.Lobby;
using UnityEngine.UI;

using Image = UnityEngine.UI.Image;

using Client.Game;
using Client.MainMenu.UI.Activity;

namespace Client.MainMenu.UI
{
	internal class CharacterCardsPopup : MenuView
	{
		/// <summary>
		/// Sized to match packCardsAmount; the constructor builds one pack for each entry from the
		/// children of Packs, taken in order.
		/// </summary>
		private readonly CardsPack[] packs = new CardsPack[3];
		private readonly int[] packCardsAmount = new[] { 10, 20, 50 };

		/// <summary>
		/// Icons under CharacterIcons are indexed by CharacterType value, and SetCharacterType
		/// activates only the matching one.
		/// </summary>
		private GameObject[] charImages;
		private CharacterType charType;
		private Client.MainMenu.UI.CharacterCustomization.LevelObj levelObj;
		private bool updateLevelObj;
		private MainMenuManager mediator;
		private int upgradeDataVer;
		private int vGoodsVer;
	
		public CharacterCardsPopup(MainMenuManager mediator) : base(mediator.canvasTransform, "Prefabs/UI/MainMenu/CharacterCardsPopup")
		{
			this.mediator = mediator;
			
			Transform.FindChildComponent<Button>("CloseButton").onClick.AddListener(mediator.ProcessEscapeButton);
			Transform.FindChildComponent<Button>("Background/ToBattle/Button").onClick.AddListener(()=>
			{
				// Reads charType when clicked, so the world map opens for the hero from the latest
				// SetCharacterType.
				mediator.ShowWorldMapView(charType);
			});
			Transform.FindChildComponent<Button>("Background/ToDailyQuests/Button").onClick.AddListener(()=>
			{
				mediator.activityWindow.SetTab(ActivityWindow.TabType.Quest);
				mediator.ShowActivityWindow();
			});
			
			//PACKS
			Transform packsRoot = Transform.Find("Background/ToShop/Packs");
			for(int i = 0; i < packCardsAmount.Length; i++)
			{
				packs[i] = new CardsPack(packsRoot.GetChild(i), packCardsAmount[i], mediator);
			}
			//CHARS
			Transform charImgsRoot = Transform.Find("Background/ToShop/CharacterIcons");
			charImages = new GameObject[charImgsRoot.childCount];
			for(int i = 0; i < charImages.Length; i++)
			{
				charImages[i] = charImgsRoot.GetChild(i).gameObject;
			}
			
			levelObj = Transform.FindChildComponent<Client.MainMenu.UI.CharacterCustomization.LevelObj>("Background/ToShop/LevelObj");
		}

		public void SetCharacterType(CharacterType charType)
		{
			this.charType = charType;
			
			for(int i = 0; i < packs.Length; i++)
			{
				packs[i].SetCharacterType(charType);
			}

			for(int i = 0; i < charImages.Length; i++)
			{
				charImages[i].SetActive(i == (int)charType);
			}

			updateLevelObj = true;
		}

		public override void Show()
		{
			if(!enabled)
			{
				// When enabled is false, the popup is moved to the last sibling first so it draws
				// above the other canvas children.
				Transform.SetAsLastSibling();
			}
			base.Show();
		}

		public void Update()
		{
			UpdateLevelObj();
		}

		private void UpdateLevelObj()
		{
			if(!IsVisible || mediator == null)
			{
				return;
			}
			// Versions are compared with the ones stored after the last draw; because of |=, a
			// flag set by SetCharacterType stays set.
			updateLevelObj |= upgradeDataVer != mediator.lobbyNetwork.LocalProfile.CharactersUpgradeData.Version;
			updateLevelObj |= vGoodsVer != mediator.lobbyNetwork.VirtualGoodsInfo.Version;
			
			if(!updateLevelObj)
			{
				return;
			}
			// These reads have no null checks, so the profile, upgrade data, virtual goods info
			// and level map entry must exist while the popup is visible.
			int charUnlockedLevel = mediator.lobbyNetwork.
				LocalProfile.CharactersUpgradeData.GetCharacterData(charType).unlockedItems.Count;

			VirtualGoodInfo charVGoodInfo = mediator.lobbyNetwork.VirtualGoodsInfo.
				GetVirtualGoodInfo($"Character{(int)charType}");

			var requirements = mediator
				.lobbyNetwork
				.CharacterUpgradeInfo
				.characterLevelMap[charType]
				.requirements;
			
			// Example: 3 requirements and 3 unlocked items give maxLevel true and 0 desired cards;
			// 1 unlocked item gives requirements[1].
			bool maxLevel = charUnlockedLevel >= requirements.Count;
			int desiredCards = maxLevel ? 0 : requirements[charUnlockedLevel];
			
			levelObj.SetCharacter(charType, charUnlockedLevel);
			levelObj.SetCards(charVGoodInfo.possessionAmount, desiredCards,maxLevel);

			upgradeDataVer = mediator.lobbyNetwork.LocalProfile.CharactersUpgradeData.Version;
			vGoodsVer = mediator.lobbyNetwork.VirtualGoodsInfo.Version;
		}

		private class CardsPack
		{
			private CharacterType charType;
			private int cardsAmount;
			private MainMenuManager mediator;

			private ITextMeshProUGUIAdapter costLabel;
			/// <summary>
			/// Whole pack price, computed as per-card hardCurrencyCost times cardsAmount; for
			/// example, 15 times 20 is 300.
			/// </summary>
			private int totalCost;
			private string itemName;

			public CardsPack(Transform root, int cardsAmount, MainMenuManager menuManager)
			{
				this.cardsAmount = cardsAmount;
				mediator = menuManager;

				costLabel = root.FindChildComponent<ITextMeshProUGUIAdapter>("Button/CostText");
				root.FindChildComponent<ITextMeshProUGUIAdapter>("Descr").Text = LocalizationManager.GetFormat("buyXHeroCards",cardsAmount);

				root.FindChildComponent<Button>("Button").onClick.AddListener(() =>
				{
					// With too little gold, the gold shop opens and no request is sent; the int
					// price is cast to ulong for the comparison.
					if(mediator.lobbyNetwork.LocalProfile.gold < (ulong)totalCost)
					{
						mediator.ShowShop("Gold");
					}
					else
					{
						var bundle = new[] { new KeyValuePair<string, int>(itemName, cardsAmount) };
						// A fresh object identifies this request's lock, so the callback releases
						// exactly the lock taken here.
						object lockObj = new object();
						ComponentLocker.LockerObservable.Lock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
						mediator.lobbyNetwork.BuyVirtualGoods(bundle, "Gold", (result) =>
						{
							ComponentLocker.LockerObservable.Unlock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
							// On failure only the lock is released; on success the reward screen
							// lists the bought cards.
							if(result)
							{
								var reward = new RewardInfo
								{
									VGoods = new[]
									{
										new RewardInfo.VirtualGood
										{
											name = itemName,
											quantity = cardsAmount
										}
									}
								};
								mediator.ShowReward(reward, false);
							}
						});
					}
				});
			}
			
			public void SetCharacterType(CharacterType charType)
			{
				this.charType = charType;
				// Builds the same Character plus value item name used by the shop tiles, then
				// reprices the pack and updates its label.
				itemName = $"Character{(int)charType}";
				
				int cardCost = mediator.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(itemName).hardCurrencyCost;
				totalCost = cardCost * cardsAmount;
				costLabel.Text = totalCost.ToString();
			}
		}
	}
}
