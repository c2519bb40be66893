/*
 * One tile on the upgrade screen. It shows either a skill or a specialization, depending on the
 * name prefix. Awake caches the child widgets by name. SetCoords places the tile in a grid.
 * SetCustomizationItem loads the icon, frame, background, name text, skill-slot sprites and rarity
 * label from Resources, keyed by the name.
 */
using System;
using Client.Game;
using Client.Game.Items;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.MonoBehaviours;
using ItemData = Client.Game.Items.ItemData;
using Rarity = Client.Lobby.CharCustomization.Rarity;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade {
	class UpgradeScreenUnit : CustomizationItemButton {
		Image icon;
		Image frameImage;
		Image backImage;
		RarityLabel rarityLabel;
		Image lockImage;

		public Action<UpgradeScreenUnit> onClicked;
		public CharacterType charType;
		public string unitName;
		int line;
		int column;
		public RectTransform rect;
		ITextMeshProUGUIAdapter specNameText;
		Transform skillSlotsParent;

		/// <summary>
		/// Children are found by name (Icon, Frame, Name, SkillSlots, Button). Only LockImage may
		/// be missing.
		/// </summary>
		void Awake() {
			rect = GetComponent<RectTransform>();
			icon = transform.Find("Icon").GetComponent<Image>();
			frameImage = transform.Find("Frame").GetComponent<Image>();
			backImage = GetComponent<Image>();
			lockImage = transform.Find("LockImage")?.GetComponent<Image>();
			rarityLabel = GetComponentInChildren<RarityLabel>();
			specNameText = transform.Find("Name").GetComponent<ITextMeshProUGUIAdapter>();
			skillSlotsParent = transform.Find("SkillSlots");

			transform.Find("Button").GetComponent<Button>().onClick.AddListener(OnClicked);
		}

		public Vector2 SetCoords(int line, int column) {
			this.line = line;
			this.column = column;

			Vector2 pos = rect.anchoredPosition;
			float backup = pos.x;
			pos.x += 400f * column;
			pos.y -= 250 * line;
			rect.anchoredPosition = pos;
			return new Vector2(pos.x + rect.sizeDelta.x + backup, -(pos.y - rect.sizeDelta.y - ((line > 3) ? 300 : 0)));
		}

		void OnClicked() {
			onClicked?.Invoke(this);
		}

		public void SetCustomizationItem(UpgradeScreenUnit unit, CharacterUpgradeInfo characterUpgradeInfo) {
			SetCustomizationItem(unit.charType, unit.unitName, characterUpgradeInfo);
		}

		public void SetCustomizationItem(CharacterType charType, string name, CharacterUpgradeInfo characterUpgradeInfo) {
			this.charType = charType;
			unitName = name;

			if(lockImage != null) {
				// The lock icon shows only when the unit is neither selected nor unlocked.
				lockImage.enabled = !GetIsSelected() && !GetIsUnlocked();
			}

			if(name.StartsWith("skill_")) {
				// Strips the six-character "skill_" prefix. "skill_Abc" gives the text key
				// "skillNameAbc" and the icon Sprites/Items/Consumables/Abc.
				var skillName = name.Substring(6);
				specNameText.Text = LocalizationManager.GetLocalizedValue("skillName" + skillName);
				icon.sprite = Resources.Load<Sprite>("Sprites/Items/Consumables/" + skillName);
				frameImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/frame_skill");

				string type = "";

				// The skill name must match an item in the settings, because the result is used
				// without a null check.
				ItemData consumableData = GetConsumableData(skillName);
				type = consumableData.skillEffectType.ToString();

				// Locked skills keep their current background sprite.
				if(GetIsUnlocked()) {
					switch(consumableData.skillEffectType) {
						case SkillEffectType.Control:
							backImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/PurpleItemBg");
							break;
						case SkillEffectType.Movement:
							backImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/YellowItemBg");
							break;
						case SkillEffectType.Defence:
							backImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/BlueItemBg");
							break;
						case SkillEffectType.Damage:
							backImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/RedItemBg");
							break;
						case SkillEffectType.Passive:
							backImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/GrayItemBg");
							break;
					}
				}

				// A skill shows a single slot, showing its effect type, and the other slots are
				// hidden.
				skillSlotsParent.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/SkillSlots/" + type);
				skillSlotsParent.GetChild(0).gameObject.SetActive(true);

				for(int i = 1; i < skillSlotsParent.childCount; i++)
					skillSlotsParent.GetChild(i).gameObject.SetActive(false);

				rarityLabel.SetEmptyRarity();
			}
			else if(name.StartsWith("Spec")) {
				backImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/GrayItemBg");
				// The last character is the rarity digit. "SpecAbc2" gives realName "SpecAbc" and
				// rarityNumber 1. int.Parse throws if that character is not a digit.
				var realName = name.Substring(0, name.Length - 1);
				specNameText.Text = LocalizationManager.GetLocalizedValue(realName);
				icon.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/" + realName);

				int rarityNumber = int.Parse(name.Substring(name.Length - 1)) - 1;
				var rarity = (Rarity)rarityNumber;

				if(characterUpgradeInfo != null) {
					SpecializationDescription description = characterUpgradeInfo.specializationDescriptionDict[realName];
					// Each step of the rarity number adds one slot. With startSlots 2 and
					// rarityNumber 1, slots 0 to 2 are shown, each using skillEffectTypes[i], and
					// the rest are hidden. The dictionary must contain realName and list enough
					// effect types.
					var visibleSlots = description.startSlots + rarityNumber;
					for(int i = visibleSlots; i < skillSlotsParent.childCount; i++)
						skillSlotsParent.GetChild(i).gameObject.SetActive(false);

					for(int i = 0; i < visibleSlots; i++) {
						var type = description.skillEffectTypes[i];
						var spr = skillSlotsParent.GetChild(i).GetComponent<Image>();
						spr.sprite = Resources.Load<Sprite>("UI/SkillSlots/" + type);
						spr.gameObject.SetActive(true);
					}
				}
				// Any rarity other than these four leaves the frame sprite as it was.
				switch(rarity) {
					case Rarity.Gray:
						frameImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/frame_gray");
						break;
					case Rarity.Green:
						frameImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/frame_green");
						break;
					case Rarity.Blue:
						frameImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/frame_blue");
						break;
					case Rarity.Purple:
						frameImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/frame_purple");
						break;
				}

				rarityLabel.SetRarity(rarity);
			}

		}

		/// <summary>
		/// Linear search for the first settings item whose data name equals name. Returns null when
		/// none matches.
		/// </summary>
		ItemData GetConsumableData(string name) {
			var settings = Settings.Instance.itemSettings.Items;
			foreach(var item in settings) {
				if(item.data.name == name) {
					return item.data;
				}
			}
			return null;
		}
	}
}
