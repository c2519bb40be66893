/*
 * Inventory card for one specialization. It shows the localized name and description, a downloaded
 * skin icon, a rarity taken from the level, and one image per skill slot. SetSpecData rebuilds the
 * slot row under skillSlotsParent, creating child images when too few exist and hiding extras. It
 * also keeps the description so that GetSpecData can pass it to click handlers. Skin and unlock
 * clicks are forwarded as events.
 */
using System;
using Client.Game.Items;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.UI;
using DownloadableIcon = GameClient.UI.MainMenu.DownloadableIcon;
using Rarity = Client.Lobby.CharCustomization.Rarity;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
	class SpecializationInvItem : CustomizationItemButton
	{
		[SerializeField]
		private DownloadableIcon icon;

		[SerializeField]
		private RarityLabel rarityLabel;

		[SerializeField]
		private RarityObject rarityObject;

		[SerializeField]
		private Button skinButton;

		[SerializeField]
		private Transform nameObj;
		
		[SerializeField]
		private Transform descObj;

		[SerializeField]
		private Transform skillSlotsParent;

		[SerializeField]
		private Button canUnlockButton;

		private SpecializationDescription specData;
		
		private ITextMeshProUGUIAdapter nameText;
		private ITextMeshProUGUIAdapter descText;

		private string itemCurrent;

		public event Action OnSkinClick;
		public event Action OnUnlockClick;

		public void SetName(string name)
		{
			// Both labels are resolved on the first call and reused afterwards.
			if (nameText == null)
			{
				nameText = nameObj.GetComponent<ITextMeshProUGUIAdapter>();
				descText = descObj.GetComponent<ITextMeshProUGUIAdapter>();
			}
					
			nameText.Text = LocalizationManager.GetLocalizedValue(name);
			// The description key is the name key with Desc appended.
			descText.Text = LocalizationManager.GetLocalizedValue(name + "Desc");

			itemCurrent = name;
		}

		public void SetCanUnlock(bool canUnlock)
		{
			canUnlockButton.gameObject.SetActive(canUnlock);
		}

		public virtual void SetSpecData(SpecializationDescription value, string skin, int level)
		{
			// The value is stored before the null check, so GetSpecData returns null while the
			// icon, rarity and slots keep their previous look.
			specData = value;
			
			// Level is 1-based and becomes a 0-based rarity and extra-slot count, clamped at 0.
			// For example, startSlots 2 with level 3 gives rarity index 2 and 4 slots.
			level = Math.Max(0, level - 1);

			if (specData == null)
			{
				return;
			}

			icon.DownloadIcon("UI/CharacterCustomization/" + skin + "Icon");
			
			var rarity = (Rarity)level;
			rarityLabel.SetRarity(rarity);
			rarityObject.SetRarity(rarity);

			var slotsNumber = value.startSlots + level;

			for (var i = 0; i < slotsNumber; i++)
			{
				// Missing slot children are created with a placeholder sprite, which the last loop
				// replaces.
				if (skillSlotsParent.childCount <= i)
				{
					var o = new GameObject($"SlotImg{i}");
					var img = o.AddComponent<Image>();
					img.sprite = Resources.Load<Sprite>("UI/SkillSlots/Defence");
					img.SetNativeSize();
					img.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
					img.transform.localScale = Vector3.one;

					img.raycastTarget = false;

					img.transform.SetParent(skillSlotsParent, false);
				}

				skillSlotsParent.GetChild(i).gameObject.SetActive(true);
			}

			// Children beyond the slot count are kept but hidden, so later calls can reuse them.
			for (var i = slotsNumber; i < skillSlotsParent.childCount; i++)
			{
				skillSlotsParent.GetChild(i).gameObject.SetActive(false);
			}

			for (var i = 0; i < slotsNumber; i++)
			{
				// skillEffectTypes needs at least slotsNumber entries. Each effect's name selects
				// its sprite under UI/SkillSlots.
				var effect = value.skillEffectTypes[i];
				var img = skillSlotsParent.GetChild(i).GetComponent<Image>();
				img.sprite = Resources.Load<Sprite>("UI/SkillSlots/" + effect);
				img.SetNativeSize();
				img.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
				img.transform.localScale = Vector3.one;

				img.raycastTarget = false;

				img.transform.SetParent(skillSlotsParent, false);
			}
		}

		public SpecializationDescription GetSpecData()
		{
			return specData;
		}

		private void Awake()
		{
			skinButton.onClick.AddListener(() =>
			{
				OnSkinClick?.Invoke();
			});
			canUnlockButton.onClick.AddListener(() =>
			{
				OnUnlockClick.Invoke();
			});
		}
	}
}
