/*
 * Drives the action area under a selected character or customization item: which of the equip,
 * price, level-reward, unlock, get-cards and go-to-specialization elements show, their labels, and
 * whether equip can be clicked. Awake looks up every child by a fixed path and binds the buttons
 * to the public events. SetEquipMode and SetItemData each set the visibility of all these
 * elements, so whichever was called last decides the state.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
	class EquipObj: MonoBehaviour
	{
		private Button equipButton;
		private Button gotoLevelRewardBtn;
		private Button unlockButton;
		private Button getCardsButton;
		private Button gotoUnlockSpecButton;

		private GameObject lockedObjRoot;

		private ITextMeshProUGUIAdapter lockedLabel;
		private ITextMeshProUGUIAdapter equipButtonLabel;
		private ITextMeshProUGUIAdapter purchasePrice;
		private ITextMeshProUGUIAdapter charUnlockRequirement;
		private ITextMeshProUGUIAdapter collectCardsText;

		private GameObject costObject;

		/// <summary>
		/// This is the required level of the item last passed to SetItemData. The level-reward
		/// button sends it through OnGotoLevelRewardClick.
		/// </summary>
		private int targetRewardLevel;

		private CharacterType charType;
		/// <summary>
		/// This is the specialization key from the last SetItemData. If it is null or empty, the
		/// go-to-specialization click does nothing.
		/// </summary>
		private string spec;

		public event Action OnEquipClicked;
		public event Action<int> OnGotoLevelRewardClick;
		public event Action OnUnlockCharClicked;
		public event Action OnGetCardsClicked;
		public event Action<string> OnGotoUnlockSpeckButton;

		private void Awake()
		{
			equipButton = transform.Find("Button").GetComponent<Button>();
			gotoLevelRewardBtn = transform.Find("GotoLevelRewardButton").GetComponent<Button>();
			unlockButton = transform.Find("UnlockCharButton").GetComponent<Button>();
			
			equipButtonLabel = transform.Find("Button/Text").GetComponent<ITextMeshProUGUIAdapter>();
			purchasePrice = transform.Find("Button/CostObject/Text").GetComponent<ITextMeshProUGUIAdapter>();
			charUnlockRequirement = transform.Find("UnlockRequirementText").GetComponent<ITextMeshProUGUIAdapter>();

			costObject = transform.Find("Button/CostObject").gameObject;
			
			equipButton.onClick.AddListener(() => OnEquipClicked?.Invoke());
			gotoLevelRewardBtn.onClick.AddListener(() => OnGotoLevelRewardClick?.Invoke(targetRewardLevel));
			unlockButton.onClick.AddListener(() => OnUnlockCharClicked?.Invoke());

			getCardsButton = transform.Find("GetCardsButton").GetComponent<Button>();
			getCardsButton.onClick.AddListener(() => OnGetCardsClicked?.Invoke());
			collectCardsText = getCardsButton.transform.Find("CollectCardsText").GetComponent<ITextMeshProUGUIAdapter>();
			
			lockedObjRoot = transform.Find("SpecLockedObj").gameObject;
			lockedLabel = lockedObjRoot.transform.Find("Text").GetComponent<ITextMeshProUGUIAdapter>();

			gotoUnlockSpecButton = transform.Find("GotoUnlockSpecButton").GetComponent<Button>();
			gotoUnlockSpecButton.onClick.AddListener(() =>
			{
				if (String.IsNullOrEmpty(spec))
				{
					return;
				}
				// Appends the character 1 to the key, giving the trailing-digit form that
				// SkillLockedPopup.Set splits into name and level.
				OnGotoUnlockSpeckButton?.Invoke(spec + 1);
			});
		}

		public void SetCharacterType(CharacterType charType)
		{
			this.charType = charType;
		}

		public void SetEquipMode(bool isEquipped, bool isUnlocked, bool characterMode = false, int charLevel = 0, int hasCards = -1, int needCards = -1)
		{
			// The equip label is rewritten only for unlocked entries. A locked one keeps its
			// previous text.
			if (isUnlocked)
			{
				if(isEquipped)
				{
					equipButtonLabel.Text = LocalizationManager.GetLocalizedValue("equippedCustomItemSkin");
				}
				else
				{
					equipButtonLabel.Text = LocalizationManager.GetLocalizedValue("select");
				}
			}

			var haveLevel = charLevel > 0;

			// Card unlock is offered only in character mode, for a level-0 character with enough
			// cards. For example, hasCards 10 and needCards 8 give true, while the default
			// needCards of -1 always gives false.
			var canBuyCard = characterMode && !haveLevel && needCards != -1 && hasCards >= needCards;
			
			equipButton.gameObject.SetActive(false);
			gotoLevelRewardBtn.gameObject.SetActive(false);
			costObject.SetActive(false);
			gotoUnlockSpecButton.gameObject.SetActive(false);
			charUnlockRequirement.GameObject.SetActive(false);
			
			unlockButton.gameObject.SetActive(canBuyCard);
			// In character mode exactly one of the unlock and get-cards buttons shows.
			getCardsButton.gameObject.SetActive(characterMode && !canBuyCard);
			lockedObjRoot.SetActive(characterMode && haveLevel && !isUnlocked);

			SetCharacterType(charType);

			equipButton.interactable = !isEquipped;

			// Locked with a level means a specialization needs cards, locked at level 0 means the
			// character does, and unlocked means upgrading.
			if (!isUnlocked)
			{
				if (haveLevel)
				{
					collectCardsText.Text = LocalizationManager.GetLocalizedValue("earnCardsToUnlockSpecialization");
				}
				else
				{
					collectCardsText.Text = LocalizationManager.GetLocalizedValue("earnCardsToUnlock");
				}
			}
			else
			{
				collectCardsText.Text = LocalizationManager.GetLocalizedValue("earnCardsToUpgrade");
			}
			
			lockedLabel.Text = LocalizationManager.GetLocalizedValue("specializationLocked");
		}

		public void SetItemData(ItemData selectedItem, CharacterType charType, string spec, ILobbyNetwork lobby)
		{
			this.spec = spec;
			var virtGoodInfo = lobby.VirtualGoodsInfo.GetVirtualGoodInfo(selectedItem.name);
			var level = lobby.LocalProfile.LevelInfo.level;

			var charsData = lobby.LocalProfile.CharactersUpgradeData;

			bool isEquipped = false;
			bool hideEquip = false;
			bool hasItem = false;
			var hasPurchasedSpec = charsData.GetCharacterData(charType).specializationDict.ContainsKey(spec);
			var isSkinItem = selectedItem is SkinItemData;

			if (isSkinItem)
			{
				// A skin can be equipped only through a specialization the character already has
				// in specializationDict.
				if (hasPurchasedSpec)
				{
					var skinUsed = charsData.GetCharacterData(charType).specializationDict[spec].skin;

					// With no stored skin the specialization uses its default, so only the default
					// item counts as equipped.
					if (String.IsNullOrEmpty(skinUsed))
					{
						isEquipped = selectedItem.isDefault;
					}
					else
					{
						isEquipped = skinUsed == selectedItem.name;
					}
				}
				else
				{
					isEquipped = false;
				}

				hideEquip = !hasPurchasedSpec;
			}
			else
			{
				isEquipped = lobby.LocalProfile.customizationInfo.GetIsEquipped(charType, selectedItem);
				// A non-skin item is blocked from equipping only when it is not default, not
				// owned, and has no soft-currency price.
				hideEquip = !selectedItem.isDefault && virtGoodInfo.possessionAmount < 1 && !(virtGoodInfo.softCurrencyCost > 0);
			}

			// && binds tighter than ||. A default item always counts as owned; otherwise the goods
			// info must be initialized and hold at least one copy.
			hasItem = virtGoodInfo.initialized && virtGoodInfo.possessionAmount > 0 || selectedItem.isDefault;
			targetRewardLevel = selectedItem.requiredLevel;

			costObject.SetActive(!hasItem && !selectedItem.isComingSoon);

			equipButton.gameObject.SetActive((!hideEquip || selectedItem.isComingSoon));
			// With hideEquip and a required level above 1, the player's level picks between the
			// reward jump and the requirement text. For example, requiredLevel 5 shows the text at
			// level 3 and the button at level 6.
			gotoLevelRewardBtn.gameObject.SetActive(targetRewardLevel > 1 && !selectedItem.isComingSoon && hideEquip && !(targetRewardLevel > level));
			charUnlockRequirement.GameObject.SetActive(targetRewardLevel > 1 && !selectedItem.isComingSoon && hideEquip && !gotoLevelRewardBtn.gameObject.activeSelf);

			lockedObjRoot.SetActive(hideEquip || !hasItem);
			getCardsButton.gameObject.SetActive(false);
			unlockButton.gameObject.SetActive(false);

			gotoUnlockSpecButton.gameObject.SetActive(isSkinItem && !hasPurchasedSpec);

			if (isSkinItem && !hasPurchasedSpec)
			{
				var localized = LocalizationManager.GetLocalizedValue(spec);
				lockedLabel.Text = LocalizationManager.GetFormat("specRequired", localized);
			}
			else if (hideEquip || !hasItem)
			{
				lockedLabel.Text = LocalizationManager.GetLocalizedValue("lockedItemText");
			}

			// Label priority runs: coming soon, then the level requirement, then equipped or
			// select for owned items, else an empty label with the price.
			if (selectedItem.isComingSoon)
			{
				equipButtonLabel.Text = LocalizationManager.GetLocalizedValue("custItemComingSoonBtn");
			}
			else if (hideEquip)
			{
				charUnlockRequirement.Text = LocalizationManager.GetFormat("unlockRequirement", selectedItem.requiredLevel);
			}
			else if (hasItem)
			{
				equipButtonLabel.Text = isEquipped
					? LocalizationManager.GetLocalizedValue("equippedCustomItem" + selectedItem.type)
					: LocalizationManager.GetLocalizedValue("select");
			}
			else
			{
				equipButtonLabel.Text = "";
				purchasePrice.Text = virtGoodInfo.softCurrencyCost.ToString();
			}

			equipButton.interactable = !isEquipped && !hideEquip && !selectedItem.isComingSoon;
		}
	}
}
