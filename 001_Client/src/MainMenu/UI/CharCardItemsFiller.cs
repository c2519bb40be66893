/*
 * Fills a layout with one shop tile per hero that has both a card virtual good and upgrade data,
 * drawing tile instances from a prefab storage. SetFilled turns updates on and builds the tiles at
 * once. After that, Update rebuilds them whenever the virtual goods version or the upgrade data
 * version changes. SetCleared sets the active tile count to zero and stops the updates. A buy
 * click on a tile carries an item name, which is resolved to its VirtualGoodInfo and passed on
 * through OnBuyClicked.
 */
using System;
using System.Collections.Generic;
using Client.Collections;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Client.MainMenu.UI
{
	internal class CharCardItemsFiller
	{
		/// <summary>
		/// Last seen virtual goods version; it starts at 0, so a first Version of 0 is not reported
		/// as a change.
		/// </summary>
		private int vGoodsVer;
		
		private Layout layout;
		private UnityObjectsStorage<CharacterCardShop> prefabs;

		private ILobbyNetwork lobby;
		private int upgradeDataVer;
		/// <summary>
		/// Set by SetFilled and cleared by SetCleared; while it is false, Update does nothing.
		/// </summary>
		private bool filled;

		public object CharacterUpgradeData { get; private set; }
		public event Action<VirtualGoodInfo> OnBuyClicked;

		public CharCardItemsFiller(ILobbyNetwork lobby, Layout layout)
		{
			this.lobby = lobby;
			this.layout = layout;

			if(lobby == null)
			{
				throw new ArgumentException("lobby == null!");
			}

			if(layout == null)
			{
				throw new ArgumentException("layout == null!");
			}
			
			prefabs = new UnityObjectsStorage<CharacterCardShop>(Resources.Load<CharacterCardShop>("Prefabs/UI/MainMenu/CharacterCardShop"));
			// Tiles made active are parented under the layout without keeping world position, then
			// shown; tiles put back into the pool are hidden.
			prefabs.OnActiveObjectAdded += (obj) =>
			{
				obj.transform.SetParent(layout.transform, false);
				obj.gameObject.SetActive(true);
			};
			prefabs.OnPlacedIntoPool += (obj) => obj.gameObject.SetActive(false);
			prefabs.OnObjectInstantiated += (obj) =>
			{
				// The item name is looked up in VirtualGoodsInfo when the click happens, so the
				// current price and possession data are passed on.
				obj.OnBuyClicked += (itemName) =>
				{
					var item = lobby.VirtualGoodsInfo.GetVirtualGoodInfo(itemName);
					OnBuyClicked?.Invoke(item);
				};
			};
		}

		public void Update()
		{
			if(!filled || lobby == null)
			{
				return;
			}
			
			// Each check also stores the new version. Because || short-circuits, a goods change
			// skips reading the upgrade version this frame, so a pending upgrade change triggers
			// another Refresh on a later frame.
			if(GetVGoodsChanged() || GetUpgradeDataChanged())
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			// Returning here still keeps the versions Update just stored, so the tiles wait for
			// the next version change or a new SetFilled.
			if(lobby == null || lobby.VirtualGoodsInfo == null || lobby.CharacterUpgradeInfo == null ||
				lobby.LocalProfile == null || lobby.LocalProfile.CharactersUpgradeData == null)
			{
				return;
			}
			
			VirtualGoodsInfo vGoodsInfo = lobby.VirtualGoodsInfo;
			CharacterUpgradeInfo upgradeInfo = lobby.CharacterUpgradeInfo;
			CharactersUpgradeData charUpgradeData = lobby.LocalProfile.CharactersUpgradeData;
			
			int activeObject = 0;
			// Index i picks the good named Character plus i and CharacterType i; heroes whose good
			// is not initialized or that lack upgrade data get no tile.
			for(int i = 0; i < Enum.GetValues(typeof(Client.Game.CharacterType)).Length; i++)
			{
				var index = i;
				VirtualGoodInfo charVGoodInfo = vGoodsInfo.GetVirtualGoodInfo("Character" + i);
				if (charVGoodInfo.initialized)
				{
					CharacterType charType = (CharacterType)index;
					CharacterUpgradeData charUpgradeInfo = charUpgradeData.GetCharacterData(charType);
					if (charUpgradeInfo != null)
					{
						int charUnlockedLevel = charUpgradeInfo.unlockedItems.Count;
						List<int> charLevelRequirements = upgradeInfo.characterLevelMap[charType].requirements;
						// Example: with requirements [10, 20, 50] and 1 unlocked item, 20 cards
						// are wanted; with 3 or more unlocked items, 0 is shown.
						int desiredCards = charUnlockedLevel >= charLevelRequirements.Count ?
							0 : charLevelRequirements[charUnlockedLevel];
						// Tiles are looked up by the count of filled tiles, not by hero index.
						// When a hero is skipped, the hero index can run ahead of activeObject.
						if (prefabs.Count <= activeObject)
						{
							prefabs.AddActiveObject();
						}
						prefabs[activeObject].Set(charType, charVGoodInfo.possessionAmount,
							desiredCards, charUnlockedLevel, charVGoodInfo.hardCurrencyCost);

						activeObject++;
					}
				}
			}

			// Drops tiles left over from an earlier pass, for example 5 tiles before and 3 heroes
			// now leaves 3 active.
			prefabs.SetActiveObjectsCount(activeObject);
			layout.Rebuild();
		}

		public void SetFilled()
		{
			if(filled)
			{
				return;
			}

			filled = true;
			Refresh();
		}

		public void SetCleared()
		{
			if(!filled)
			{
				return;
			}
			prefabs.SetActiveObjectsCount(0);
			filled = false;
		}

		private bool GetVGoodsChanged()
		{
			if(lobby.VirtualGoodsInfo == null || lobby.VirtualGoodsInfo.Version == vGoodsVer)
			{
				return false;
			}

			vGoodsVer = lobby.VirtualGoodsInfo.Version;
			return true;
		}

		private bool GetUpgradeDataChanged()
		{
			if(lobby.LocalProfile == null || lobby.LocalProfile.CharactersUpgradeData == null 
				|| lobby.LocalProfile.CharactersUpgradeData.Version == upgradeDataVer)
			{
				return false;
			}

			upgradeDataVer = lobby.LocalProfile.CharactersUpgradeData.Version;
			return true;
		}
	}
}
