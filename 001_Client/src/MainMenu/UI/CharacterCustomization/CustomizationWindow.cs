/*
 * Drives the character customization menu: a character switcher, specialization and skin
 * selection, skill slots, cosmetic item categories and an equip/unlock panel. Data arrives through
 * the Set* methods, and each versioned input triggers RefreshView only when its version changes.
 * RefreshView then redraws every sub-view from the shared fields upgradeData, virtualGoods,
 * customizationInfo, characterUpgradeInfo and currentSpecialization. Only one of the three
 * inventories is shown at a time, and ShowInventory is the single place that switches between
 * them. User actions are not applied here; they are raised as events such as OnSkillEquipClick or
 * OnCharacterUpgradeClick for the owner to handle. SetCharacterUpgradeInfo must be called before
 * SetCharacter or the skin view can do anything useful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game;
using Client.Game.Attributes;
using Client.Game.Items;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.Lobby.Skills;
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using ItemData = Client.Lobby.CharCustomization.ItemData;

namespace Client.MainMenu.UI.CharacterCustomization
{
	public class CustomizationWindow : MenuViewMonoBehaviour
	{
		[SerializeField]
		private CharacterSwitch characterSwitch;

		[SerializeField]
		private Categories categories;

		[SerializeField]
		private SkillSlots activeSkills;

		[SerializeField]
		private SkillSlots ultimativeSkills;

		[SerializeField]
		private SkillSlots passiveSkills;

		[SerializeField]
		private CharacterStats stats;

		[SerializeField]
		private SkillsInventory skillsInventory;

		[SerializeField]
		private CustomizationInventory customizationInventory;

		[SerializeField]
		private SpecializationInventory specializationInventory;

		[SerializeField]
		private SkinInfoView skinInfo;

		[SerializeField]
		private LevelObj levelObj;

		[SerializeField]
		private EquipObj equipObj;

		[SerializeField]
		private SkillLockedPopup skillLockedPopup;

		[SerializeField]
		private Button skinsButton;

		/// <summary>
		/// Starts non-null so that methods which call GetCharacterData on it have an object to use
		/// before the first SetCharacterUpgradeData call.
		/// </summary>
		private CharactersUpgradeData upgradeData = new CharactersUpgradeData();

		/// <summary>
		/// Starts at -1 so that the first version received, unless it is itself -1, counts as a
		/// change and triggers a refresh.
		/// </summary>
		private int lastCharDataVer = -1;

		private int lastVirtualGoodsVer = -1;

		private VirtualGoodsInfo virtualGoods;

		private CharactersCustomizationInfo customizationInfo;

		/// <summary>
		/// Starts at 0, so an info object whose first version is 0 does not redraw the categories
		/// until its version changes.
		/// </summary>
		private int lastCustomizationInfoVer;

		/// <summary>
		/// The skill slot the user opened the skills inventory for; it is cleared whenever the
		/// skills inventory is hidden through ShowInventory.
		/// </summary>
		private SkillSlotInfo activeSkillSlot;

		private CharacterUpgradeInfo characterUpgradeInfo;

		public string currentSpecialization;

		/// <summary>
		/// While true, the category-selected handler fills the customization inventory but does not
		/// switch to it or refresh the view.
		/// </summary>
		private bool swallowCustomizationInventory;

		private int profileLevel;

		public bool isInTreeMode;

		private MainMenuManager mediator;

		/// <summary>
		/// Category that was last loaded into the customization inventory; ShowInventory reads it
		/// to decide whether the skins button is visible.
		/// </summary>
		private ItemType customizationInvCategory;

		/// <summary>
		/// Inventory currently shown. Null until the first ShowInventory call.
		/// </summary>
		private IMenuView curInventory;

		public CharacterType CharacterType => characterSwitch.CharacterType;

		public ItemData SelectedItem { get; private set; }

		public SkinItemData SelectedSkin { get; private set; }

		public event Action<SkillSlotInfo, SkillInfo> OnSkillEquipClick;

		public event Action<ItemData> OnItemEquipClick;

		public event Action<ItemData> OnItemSelected;

		public event Action<CharacterType, string> OnSpecializationEquip;

		public event Action<string> OnCharacterUpgradeClick;

		public event Action<int> OnGotoLevelRewardClick;

		public event Action<CharacterType> OnUnlockCharClick;

		public event Action<SkillInfo> OnSkillInfoClick;

		public event Action<CharacterType> OnGetCardsClicked;

		internal void SetMenuManager(MainMenuManager manager)
		{
			mediator = manager;
		}

		public void SetProfileLevel(int level)
		{
			profileLevel = level;
		}

		public void SetCharacterUpgradeInfo(CharacterUpgradeInfo info)
		{
			// Only the first non-null info is kept; later calls are ignored once a value is
			// stored.
			if (!(characterUpgradeInfo != null))
			{
				characterUpgradeInfo = info;
			}
		}

		public void SetCharacterUpgradeData(CharactersUpgradeData upgradeData)
		{
			this.upgradeData = upgradeData;
			// Resetting the skill type to None forces FillSkillsInventory to rebuild its list on
			// the next refresh. The specialization list keeps the current selection
			// (resetSpecialization false) and is rebuilt only once upgrade info exists.
			if (lastCharDataVer != upgradeData.Version)
			{
				skillsInventory.SetSkillType(SkillEffectType.None);
				lastCharDataVer = upgradeData.Version;
				if (characterUpgradeInfo != null)
				{
					FillSpecializationInventory(resetSpecialization: false);
				}
				RefreshView();
			}
		}

		public void SetVirtualGoods(VirtualGoodsInfo virtualGoods)
		{
			this.virtualGoods = virtualGoods;
			if (lastVirtualGoodsVer != virtualGoods.Version)
			{
				lastVirtualGoodsVer = virtualGoods.Version;
				RefreshView();
			}
		}

		public void SetCustomizationInfo(CharactersCustomizationInfo info)
		{
			customizationInfo = info;
			// Categories are redrawn for the current character, and if an item is selected,
			// OnItemSelected is raised again so the equip panel reflects the new equipped state.
			if (info.Version != lastCustomizationInfoVer)
			{
				lastCustomizationInfoVer = info.Version;
				categories.SetCharacterCustomizationInfo(info.GetCharacterInfo(CharacterType), CharacterType);
				RefreshView();
				if (SelectedItem != null)
				{
					// OnItemSelected always has the subscriber added in InitEvents during Awake,
					// so it is invoked here without a null check.
					OnItemSelected(SelectedItem);
				}
			}
		}

		public void SetCharacter(CharacterType type)
		{
			// Without upgrade info the specialization list cannot be built, so the switch is
			// refused and only a warning is logged.
			if (characterUpgradeInfo == null)
			{
				Debug.LogWarning("CharacterUpgradeInfo doesn't set!");
			}
			else
			{
				characterSwitch.SetCharacter(type);
				ShowCustomizationSkin(resetSpecialization: true);
			}
		}

		public override void Show()
		{
			// Only a hidden window resets to the specialization view; calling Show on an open
			// window changes nothing.
			if (!IsVisible)
			{
				base.Show();
				ShowCustomizationSkin(resetSpecialization: true);
				isInTreeMode = false;
			}
		}

		private void Awake()
		{
			LocalizationManager.Init();
			InitEvents();
			InitCategories();
		}

		private void InitCategories()
		{
			categories.SetUnlocked(unlocked: true);
		}

		/// <summary>
		/// Wires every sub-view's events to the window's logic or forwards them as the window's own
		/// public events; it runs once from Awake.
		/// </summary>
		private void InitEvents()
		{
			equipObj.OnGotoUnlockSpeckButton += delegate(string spec)
			{
				if (spec != null)
				{
					this.OnCharacterUpgradeClick?.Invoke(spec);
				}
			};
			equipObj.OnGetCardsClicked += delegate
			{
				this.OnGetCardsClicked?.Invoke(CharacterType);
			};
			skillLockedPopup.OnGetCardsClick += delegate
			{
				this.OnGetCardsClicked?.Invoke(CharacterType);
				skillLockedPopup.Hide(instantly: true);
			};
			levelObj.OnGetCardsClicked += delegate
			{
				this.OnGetCardsClicked?.Invoke(CharacterType);
			};
			// Re-selecting the current specialization loads its skin first, and then the Skin
			// category is opened so the skin list matches that specialization.
			skinsButton.onClick.AddListener(delegate
			{
				OnSpecSelected(currentSpecialization);
				categories.SetSelected(ItemType.Skin);
			});
			skillLockedPopup.OnUnlockClick += delegate(string name)
			{
				this.OnCharacterUpgradeClick?.Invoke(name);
				skillLockedPopup.Hide(instantly: true);
			};
			// FillCustomizationInventory runs before ShowInventory so that
			// customizationInvCategory is already updated when ShowInventory decides whether the
			// skins button is visible.
			categories.OnCategorySelected += delegate
			{
				FillCustomizationInventory(categories.GetSelected());
				customizationInventory.SetTitle(categories.GetSelected());
				if (!swallowCustomizationInventory)
				{
					ShowInventory(customizationInventory);
					RefreshView();
				}
			};
			// Shared handler for the active, passive and ultimate slot rows. It opens the skills
			// inventory only when the specialization has enough upgrades for the clicked slot, and
			// otherwise shows a popup naming the upgrade that is required.
			Action<SkillSlots, SkillSlotInfo, SkillSlotView> action = delegate(SkillSlots sender, SkillSlotInfo slotInfo, SkillSlotView slotView)
			{
				SpecializationDescription specializationDescription = characterUpgradeInfo.specializationDescriptionDict[currentSpecialization];
				int unlockedCount = upgradeData.GetCharacterData(CharacterType).unlockedItems.Count((string s) => s.StartsWith(currentSpecialization));
				// Required upgrade count for the slot is index + 2 - startSlots, clamped to at
				// least 1. For example, with startSlots 2, slot index 3 needs 3 upgrades and index
				// 0 needs 1. This matches the unlock rule in RefreshSkillsView.
				int requiredUpgrades = slotInfo.GetIndex() + 1 - specializationDescription.startSlots + 1;
				requiredUpgrades = Mathf.Max(1, requiredUpgrades);
				if (unlockedCount < requiredUpgrades)
				{
					skillLockedPopup.ShowTime = 4f;
					// The popup receives the upgrade name built from the specialization name plus
					// the required count, such as the spec name followed by "3".
					skillLockedPopup.Set(currentSpecialization + requiredUpgrades, ((Component)slotView).transform.position.y, true);
					skillLockedPopup.Show();
				}
				else
				{
					// All three rows take the same index so that only one slot appears highlighted
					// across them; a row without that index is left to SetSelectedSlot's own
					// handling.
					activeSkills.SetSelectedSlot(slotInfo.GetIndex());
					passiveSkills.SetSelectedSlot(slotInfo.GetIndex());
					ultimativeSkills.SetSelectedSlot(slotInfo.GetIndex());
					activeSkillSlot = slotInfo;
					ShowInventory(skillsInventory);
					RefreshView();
				}
			};
			activeSkills.OnSlotClick += action;
			passiveSkills.OnSlotClick += action;
			ultimativeSkills.OnSlotClick += action;
			skillsInventory.OnClick += delegate
			{
				RefreshView();
			};
			skillsInventory.OnInfoClick += delegate(SkillInfo skillInfo)
			{
				this.OnSkillInfoClick?.Invoke(skillInfo);
			};
			skillsInventory.OnCloseClick += delegate
			{
				ShowInventory(specializationInventory);
				RefreshView();
			};
			skillsInventory.OnUnlockClick += delegate(SkillInfo skillInfo)
			{
				this.OnCharacterUpgradeClick?.Invoke(skillInfo.FullName);
			};
			skillsInventory.OnEquipClick += delegate
			{
				OnEquipClicked();
			};
			customizationInventory.OnCloseClick += delegate
			{
				ShowCustomizationSkin(resetSpecialization: false);
				RefreshView();
			};
			// Clicking the item that is already selected, when it is not equipped and is owned
			// (possessed or with a non-zero possession amount), equips it. Every click then
			// selects the item. Unity object truthiness skips null or destroyed items.
			Action<ItemData> action2 = delegate(ItemData itemData)
			{
				if ((bool)(UnityEngine.Object)itemData)
				{
					if (!customizationInfo.GetIsEquipped(CharacterType, itemData) && SelectedItem == itemData)
					{
						CustomizationItemsInfo.GetIsItemUnlocked(CharacterType, itemData.type, itemData.name, virtualGoods, out var isPossessed);
						if (isPossessed || virtualGoods.GetVirtualGoodInfo(itemData.name).possessionAmount != 0)
						{
							OnEquipClicked();
						}
					}
					OnItemSelected(itemData);
				}
			};
			customizationInventory.OnItemClicked += action2;
			specializationInventory.OnSkinClicked += delegate(SpecializationDescription specData)
			{
				if (specData != null)
				{
					OnSpecSelected(specData.name);
					categories.SetSelected(ItemType.Skin);
				}
			};
			specializationInventory.OnItemClicked += delegate(SpecializationDescription specData)
			{
				if (specData != null)
				{
					// A second click on the already selected specialization equips it; a first
					// click only selects it.
					if (specializationInventory.SelectedItem == specData.name)
					{
						OnEquipClicked();
					}
					else
					{
						OnSpecSelected(specData.name);
					}
				}
			};
			specializationInventory.OnUnlockClicked += delegate(SpecializationDescription specData)
			{
				// Requests the next level of the specialization: with 2 unlocked items whose names
				// start with the specialization name, the upgrade asked for is the name followed
				// by 3.
				int unlockedCount = upgradeData.GetCharacterData(CharacterType).unlockedItems.Count((string s) => s.StartsWith(specData.name));
				this.OnCharacterUpgradeClick?.Invoke(specData.name + (unlockedCount + 1));
			};
			// Every selection passes through here: it stores SelectedItem, remembers it as
			// SelectedSkin when it is a skin, and updates the equip panel and the inventory
			// highlight. A null or destroyed item is stored but nothing else is updated.
			OnItemSelected += delegate(ItemData itemData)
			{
				SelectedItem = itemData;
				if ((bool)(UnityEngine.Object)SelectedItem)
				{
					if (SelectedItem is SkinItemData)
					{
						SelectedSkin = SelectedItem as SkinItemData;
					}
					RefreshEquipObject();
					customizationInventory.SetCurrentElement(SelectedItem);
				}
			};
			levelObj.OnToTrainClicked += delegate
			{
				// A null upgrade name asks the owner to open the upgrade tree without a specific
				// target.
				isInTreeMode = true;
				this.OnCharacterUpgradeClick?.Invoke(null);
			};
			equipObj.OnGotoLevelRewardClick += delegate(int l)
			{
				this.OnGotoLevelRewardClick?.Invoke(l);
			};
			equipObj.OnEquipClicked += OnEquipClicked;
			equipObj.OnUnlockCharClicked += delegate
			{
				this.OnUnlockCharClick?.Invoke(CharacterType);
			};
			// The default character is set before the click handler is attached, so setting it
			// does not run ShowCustomizationSkin through that handler.
			characterSwitch.SetDefaultCharacter();
			characterSwitch.OnCharacterSwitchClick += delegate
			{
				ShowCustomizationSkin(resetSpecialization: true);
			};
		}

		/// <summary>
		/// Returns to the specialization view. It clears the selection, rebuilds the specialization
		/// list, shows skin info and deselects the category, then reselects the current
		/// specialization so that its skin and the view are reloaded.
		/// </summary>
		private void ShowCustomizationSkin(bool resetSpecialization)
		{
			SelectedItem = null;
			SelectedSkin = null;
			FillSpecializationInventory(resetSpecialization);
			skinInfo.Show();
			// The swallow flag is held only around SetUnselected, so any OnCategorySelected raised
			// by it fills the customization inventory without switching to it.
			swallowCustomizationInventory = true;
			categories.SetUnselected();
			swallowCustomizationInventory = false;
			ShowInventory(specializationInventory);
			OnSpecSelected(currentSpecialization);
		}

		/// <summary>
		/// The equip target depends on which inventory is visible, checked in this order: the
		/// specialization inventory equips currentSpecialization, the skills inventory equips its
		/// selected skill into activeSkillSlot, and otherwise the selected item is equipped if it
		/// is a live Unity object.
		/// </summary>
		private void OnEquipClicked()
		{
			if (specializationInventory.IsVisible)
			{
				OnSpecializationEquip(CharacterType, currentSpecialization);
			}
			else if (skillsInventory.IsVisible && skillsInventory.SelectedSkill != null)
			{
				OnSkillEquipClick?.Invoke(activeSkillSlot, skillsInventory.SelectedSkill);
			}
			else
			{
				if (!(bool)(UnityEngine.Object)SelectedItem)
				{
					return;
				}
				OnItemEquipClick(SelectedItem);
			}
		}

		/// <summary>
		/// Keeps exactly one inventory visible. Showing the one already current does nothing.
		/// </summary>
		private void ShowInventory(IMenuView inventory)
		{
			if (inventory != curInventory)
			{
				if (curInventory != null)
				{
					curInventory.Hide();
					// Leaving the skills inventory drops the slot highlight and the slot being
					// edited, so a later equip cannot target a stale slot.
					if (curInventory == skillsInventory)
					{
						activeSkills.ResetSelectedSlot();
						passiveSkills.ResetSelectedSlot();
						ultimativeSkills.ResetSelectedSlot();
						activeSkillSlot = null;
					}
				}
				inventory.Show();
				curInventory = inventory;
				((Component)skinsButton).gameObject.SetActive(inventory != customizationInventory || customizationInvCategory != ItemType.Skin);
			}
		}

		/// <summary>
		/// Builds the skills list for the open slot's effect type. The list is only rebuilt when
		/// that type differs from the type the inventory already holds, which is why other methods
		/// set the type to None to force a rebuild.
		/// </summary>
		private void FillSkillsInventory()
		{
			if (activeSkillSlot != null)
			{
				SkillEffectType slotType = activeSkillSlot.GetSlotType();
				if (slotType != skillsInventory.GetSkillType())
				{
					skillsInventory.Clear();
					skillsInventory.SetSkillType(slotType);
					List<SkillInfo> availableSkills = GetAvailableSkills(slotType);
					CharacterUpgradeData characterData = upgradeData.GetCharacterData(CharacterType);
					foreach (SkillInfo item in availableSkills)
					{
						// Only skills that have an upgrade entry with requirements for this
						// character are listed.
						if (characterUpgradeInfo.upgradeItems.Count((CharacterUpgradeInfo.UpgradeItemRequirements s) => s.requirements.ContainsKey(CharacterType) && s.name == item.FullName) > 0)
						{
							bool isUnlocked = characterData.unlockedItems.Contains(item.FullName);
							bool isEquipped = characterData.specializationDict.ContainsKey(currentSpecialization) && characterData.specializationDict[currentSpecialization].skills.Contains(item.FullName);
							// A skill's level is its stored level if one exists, otherwise 1 when
							// it is unlocked and 0 when it is locked. The upgrade check runs only
							// for unlocked skills.
							int skillLevel = (isUnlocked ? 1 : 0);
							if (characterData.skillLevels.ContainsKey(item.FullName))
							{
								skillLevel = characterData.skillLevels[item.FullName];
							}
							bool canUpgrade = false;
							if (isUnlocked)
							{
								canUpgrade = SkillInfo.CanUpgrade(item.FullName, characterUpgradeInfo, upgradeData.GetCharacterData(CharacterType), virtualGoods);
							}
							skillsInventory.AddSkill(item, skillLevel, isEquipped, isUnlocked, canUpgrade);
						}
					}
				}
				skillsInventory.RebuildLayout();
			}
		}

		/// <summary>
		/// Lists every item of the category for the current character. For skins, only those of the
		/// current specialization are listed, and they count as unlocked once that specialization
		/// has any unlocked item. SelectedItem is left at the last item marked selected, and
		/// OnItemSelected is raised unless swallow is set.
		/// </summary>
		private void FillCustomizationInventory(ItemType itemType, bool swallow = false)
		{
			int count = CustomizationItemsInfo.GetCount(CharacterType, itemType);
			customizationInventory.Clear();
			for (int i = 0; i < count; i++)
			{
				ItemData item = CustomizationItemsInfo.GetItem(CharacterType, itemType, i);
				bool isUnlocked = CustomizationItemsInfo.GetIsItemUnlocked(CharacterType, itemType, item.name, virtualGoods, out var isPossessed);
				bool isEquipped = false;
				bool isBought = false;
				if (itemType == ItemType.Skin)
				{
					SkinItemData skinData = item as SkinItemData;
					if (skinData.specializationName != currentSpecialization)
					{
						continue;
					}
					isUnlocked = upgradeData != null && (from s in upgradeData.GetCharacterData(CharacterType).unlockedItems
						where s.StartsWith(skinData.specializationName)
						select s).Count() > 0;
					// The skin counts as equipped when it matches the skin stored for the current
					// specialization; the dictionary lookup assumes that entry exists whenever the
					// specialization is unlocked.
					isEquipped = isUnlocked && upgradeData.GetCharacterData(CharacterType).specializationDict[currentSpecialization].skin == item.name;
					isBought = isPossessed || virtualGoods.GetVirtualGoodInfo(skinData.skinName).possessionAmount != 0;
				}
				else
				{
					isBought = isPossessed || virtualGoods.GetVirtualGoodInfo(item.name).possessionAmount != 0;
					isEquipped = customizationInfo.GetIsEquipped(CharacterType, item);
				}
				// The non-short-circuit OR marks both the first item and any equipped item as
				// selected, so a later equipped item overrides the first. A skin at index 0 that
				// was skipped by the specialization filter is never marked, and SelectedItem keeps
				// its earlier value.
				bool isSelected = i == 0 | isEquipped;
				if (isSelected)
				{
					SelectedItem = item;
				}
				customizationInventory.AddItem(item, isEquipped, isUnlocked, isSelected, isBought);
			}
			customizationInventory.RebuildLayout();
			if (!swallow)
			{
				OnItemSelected(SelectedItem);
			}
			customizationInvCategory = itemType;
		}

		/// <summary>
		/// Rebuilds the specialization list for the current character from upgrade info, with each
		/// entry showing its unlocked count, equipped state, whether a next upgrade exists and its
		/// skin.
		/// </summary>
		private void FillSpecializationInventory(bool resetSpecialization)
		{
			specializationInventory.Clear();
			if (resetSpecialization)
			{
				currentSpecialization = null;
			}
			CharacterUpgradeData characterData = upgradeData.GetCharacterData(CharacterType);
			foreach (KeyValuePair<string, SpecializationDescription> spec in characterUpgradeInfo.specializationDescriptionDict)
			{
				if (spec.Value.characterType != CharacterType)
				{
					continue;
				}
				int unlockedCount = characterData.unlockedItems.Count((string s) => s.StartsWith(spec.Key));
				bool isUnlocked = unlockedCount > 0;
				bool isEquipped = isUnlocked && characterData != null && spec.Value.name == characterData.specialization;
				// The next upgrade is named by the specialization plus the next level number; canUnlock
				// tells whether such an upgrade exists to offer.
				string nextUpgradeName = spec.Value.name + (unlockedCount + 1);
				bool canUnlock = characterUpgradeInfo.upgradeItems.Any((CharacterUpgradeInfo.UpgradeItemRequirements requirements) => nextUpgradeName.Equals(requirements.name));
				string skinName = null;
				if (characterData.specializationDict.ContainsKey(spec.Key))
				{
					skinName = characterData.specializationDict[spec.Key].skin;
				}
				// Uses the skin stored for the specialization; when none is stored or it is empty,
				// the specialization's default skin is used instead.
				ItemData itemData = ((!string.IsNullOrEmpty(skinName)) ? CustomizationItemsInfo.GetItem(CharacterType, ItemType.Skin, skinName) : CustomizationItemsInfo.GetDefaultSkinForSpecialization(spec.Key));
				specializationInventory.AddItem(spec.Value, itemData.name, unlockedCount, isEquipped, isUnlocked, canUnlock);
				// On reset the first listed specialization is chosen and then replaced by the
				// equipped one if it appears later, so the result is the equipped specialization
				// if any, otherwise the first in dictionary order.
				if (resetSpecialization && (isEquipped || currentSpecialization == null))
				{
					currentSpecialization = spec.Key;
				}
			}
			specializationInventory.RebuildLayout(currentSpecialization);
		}

		/// <summary>
		/// Sets the equip panel for whichever inventory is visible, checking skills first, then
		/// specializations, then customization items.
		/// </summary>
		private void RefreshEquipObject()
		{
			if (skillsInventory.IsVisible)
			{
				SkillsInventory.AddedSkill selectedAddedSkill = skillsInventory.selectedAddedSkill;
				if (selectedAddedSkill != null)
				{
					equipObj.SetEquipMode(selectedAddedSkill.isEquipped, selectedAddedSkill.isUnlocked, characterMode: false, 0, -1, -1);
				}
				else
				{
					equipObj.SetEquipMode(isEquipped: false, isUnlocked: false, characterMode: false, 0, -1, -1);
				}
				return;
			}
			if (specializationInventory.IsVisible)
			{
				CharacterUpgradeData characterData = upgradeData.GetCharacterData(CharacterType);
				// In specialization mode the panel receives the character's total unlocked item
				// count, not the count for the selected specialization.
				int count = characterData.unlockedItems.Count;
				bool isUnlocked = count > 0;
				bool isEquipped = isUnlocked && characterData != null && currentSpecialization == characterData.specialization;
				equipObj.SetEquipMode(isEquipped, isUnlocked, characterMode: true, count, -1, -1);
			}
			else if (customizationInventory.IsVisible)
			{
				equipObj.SetItemData(SelectedItem, CharacterType, currentSpecialization, mediator.lobbyNetwork);
			}
		}

		/// <summary>
		/// Full redraw from the current fields, with the equip panel updated after the inventories
		/// it reads from. Skin info is updated only when a skin has been selected.
		/// </summary>
		private void RefreshView()
		{
			RefreshCharactersView();
			RefreshSkillsView();
			RefreshSkillInventory();
			RefreshLevelObj();
			RefreshCharacterStats();
			RefreshCustomizationInventory();
			RefreshEquipObject();
			if (SelectedSkin != null)
			{
				skinInfo.SetSkinData(SelectedSkin, CharacterType, upgradeData);
			}
		}

		private void RefreshCharactersView()
		{
			characterSwitch.SetVirtualGoods(virtualGoods);
		}

		/// <summary>
		/// Scans every item in the spawn settings and returns a new SkillInfo for each one whose
		/// effect type matches; the list is empty when none match.
		/// </summary>
		private List<SkillInfo> GetAvailableSkills(SkillEffectType type)
		{
			List<SkillInfo> list = new List<SkillInfo>();
			Client.MonoBehaviours.Settings.SpawnChanceSettings[] items = Client.MonoBehaviours.Settings.Instance.itemSettings.Items;
			foreach (Client.MonoBehaviours.Settings.SpawnChanceSettings spawnChanceSettings in items)
			{
				Client.Game.Items.ItemData data = spawnChanceSettings.data;
				if (data.skillEffectType == type)
				{
					list.Add(new SkillInfo(((UnityEngine.Object)data).name, data.rarity, data.skillEffectType));
				}
			}
			return list;
		}

		/// <summary>
		/// Drops the first six characters of the stored skill name and looks for an item asset with
		/// the remaining name, returning null for an empty name or no match. Names must have at
		/// least six characters for Substring to succeed.
		/// </summary>
		private SkillInfo GetSkillInfo(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			name = name.Substring(6);
			Client.MonoBehaviours.Settings.SpawnChanceSettings[] items = Client.MonoBehaviours.Settings.Instance.itemSettings.Items;
			foreach (Client.MonoBehaviours.Settings.SpawnChanceSettings spawnChanceSettings in items)
			{
				Client.Game.Items.ItemData data = spawnChanceSettings.data;
				if (((UnityEngine.Object)spawnChanceSettings.data).name == name)
				{
					return new SkillInfo(((UnityEngine.Object)data).name, data.rarity, data.skillEffectType);
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the three slot rows from the specialization's slot types. It returns with all
		/// rows empty when upgrade info, upgrade data or a known current specialization is missing.
		/// </summary>
		private void RefreshSkillsView()
		{
			activeSkills.Clear();
			passiveSkills.Clear();
			ultimativeSkills.Clear();
			if (characterUpgradeInfo == null || upgradeData == null || currentSpecialization == null || !characterUpgradeInfo.specializationDescriptionDict.ContainsKey(currentSpecialization))
			{
				return;
			}
			bool isSlotUnlocked = upgradeData.GetCharacterData(CharacterType) != null && upgradeData.GetCharacterData(CharacterType).specializationDict.ContainsKey(currentSpecialization);
			SpecializationDescription specializationDescription = characterUpgradeInfo.specializationDescriptionDict[currentSpecialization];
			int unlockedCount = upgradeData.GetCharacterData(CharacterType).unlockedItems.Count((string s) => s.StartsWith(currentSpecialization));
			if (unlockedCount == 0)
			{
				isSlotUnlocked = false;
			}
			for (int i = 0; i < specializationDescription.skillEffectTypes.Length; i++)
			{
				SkillSlotInfo skillSlotInfo = new SkillSlotInfo();
				skillSlotInfo.SetType(specializationDescription.skillEffectTypes[i]);
				skillSlotInfo.SetIndex(i);
				// Because of &=, once a slot is locked every later slot stays locked. A slot i is
				// open while i < startSlots + unlockedCount - 1; for example, with startSlots 2
				// and 1 unlocked item, slots 0 and 1 are open.
				isSlotUnlocked &= i < specializationDescription.startSlots + unlockedCount - 1;
				if (isSlotUnlocked)
				{
					SpecializationEntry specializationEntry = upgradeData.GetCharacterData(CharacterType).specializationDict[currentSpecialization];
					if (specializationEntry.skills.Count > i)
					{
						string skillName = specializationEntry.skills[i];
						SkillInfo skillInfo = GetSkillInfo(skillName);
						int level = 1;
						bool canUpgrade = false;
						if (skillInfo != null)
						{
							if (upgradeData.GetCharacterData(CharacterType).skillLevels.ContainsKey(skillInfo.FullName))
							{
								level = upgradeData.GetCharacterData(CharacterType).skillLevels[skillInfo.FullName];
							}
							// Level 5 is treated as the cap, so no upgrade check runs at or above
							// it.
							if (level < 5)
							{
								canUpgrade = SkillInfo.CanUpgrade(skillInfo.FullName, characterUpgradeInfo, upgradeData.GetCharacterData(CharacterType), virtualGoods);
							}
						}
						skillSlotInfo.SetSkill(skillInfo, level, canUpgrade);
					}
				}
				// Slot types other than Passive and Ultimative, including None, go to the active
				// row.
				switch (skillSlotInfo.GetSlotType())
				{
				case SkillEffectType.Passive:
					passiveSkills.AddSlot(skillSlotInfo, isSlotUnlocked);
					break;
				case SkillEffectType.Ultimative:
					ultimativeSkills.AddSlot(skillSlotInfo, isSlotUnlocked);
					break;
				default:
					activeSkills.AddSlot(skillSlotInfo, isSlotUnlocked);
					break;
				}
			}
			activeSkills.RebuildLayout();
			passiveSkills.RebuildLayout();
			ultimativeSkills.RebuildLayout();
		}

		/// <summary>
		/// The skills list is refreshed only while it is open for a slot.
		/// </summary>
		private void RefreshSkillInventory()
		{
			if (skillsInventory.IsVisible && activeSkillSlot != null)
			{
				FillSkillsInventory();
			}
		}

		/// <summary>
		/// Marks the equipped item in the open list. For skins this is the skin stored for the
		/// current specialization, or its default when that is empty; for other categories it is
		/// the item customizationInfo reports for the selected category. SelectedItem must be
		/// non-null here.
		/// </summary>
		private void RefreshCustomizationInventory()
		{
			if (customizationInventory.IsVisible || specializationInventory.IsVisible)
			{
				if (SelectedItem.type == ItemType.Skin)
				{
					if (upgradeData == null)
					{
						return;
					}
					if (!upgradeData.GetCharacterData(CharacterType).specializationDict.ContainsKey(currentSpecialization))
					{
						return;
					}
					string skin = upgradeData.GetCharacterData(CharacterType).specializationDict[currentSpecialization].skin;
					ItemData item = null;
					item = ((!string.IsNullOrEmpty(skin)) ? CustomizationItemsInfo.GetItem(CharacterType, ItemType.Skin, skin) : CustomizationItemsInfo.GetDefaultSkinForSpecialization(currentSpecialization));
					customizationInventory.Refresh(SelectedItem, item);
				}
				else
				{
					VirtualGoodInfo item2 = customizationInfo.GetItem(CharacterType, categories.GetSelected());
					customizationInventory.Refresh(SelectedItem, CustomizationItemsInfo.GetItem(CharacterType, categories.GetSelected(), item2.name));
				}
			}
		}

		/// <summary>
		/// The level equals the total count of unlocked items. Cards needed are
		/// requirements[count]; for example, with requirements 10, 20, 50 and one unlocked item, 20
		/// cards are needed, and with three or more the panel shows max level.
		/// </summary>
		private void RefreshLevelObj()
		{
			if (upgradeData == null || characterUpgradeInfo == null)
			{
				return;
			}
			CharacterUpgradeData characterData = upgradeData.GetCharacterData(CharacterType);
			if (characterData != null && characterData.unlockedItems != null)
			{
				int count = characterData.unlockedItems.Count;
				levelObj.SetCharacter(CharacterType, count);
				// Card ownership is read from the virtual good named "Character" followed by the
				// numeric character type.
				VirtualGoodInfo virtualGoodInfo = virtualGoods.GetVirtualGoodInfo("Character" + (int)CharacterType);
				List<int> requirements = characterUpgradeInfo.characterLevelMap[CharacterType].requirements;
				if (count < requirements.Count)
				{
					levelObj.SetCards(virtualGoodInfo.possessionAmount, requirements[count], false);
				}
				else
				{
					levelObj.SetCards(virtualGoodInfo.possessionAmount, 0, maxLevel: true);
				}
			}
		}

		/// <summary>
		/// Shows base stats from the specialization's stats row for its upgrade count minus one,
		/// clamped to 0, and adds the bonus from the extra-health skill when it is equipped there.
		/// </summary>
		private void RefreshCharacterStats()
		{
			if (characterUpgradeInfo == null || upgradeData == null || string.IsNullOrEmpty(currentSpecialization))
			{
				return;
			}
			SpecializationLevelStats[] specLevelStats = characterUpgradeInfo.specializationDescriptionDict[currentSpecialization].specLevelStats;
			int statsRowIndex = upgradeData.GetCharacterData(CharacterType).unlockedItems.Count((string s) => s.StartsWith(currentSpecialization)) - 1;
			statsRowIndex = Mathf.Max(0, statsRowIndex);
			List<string> list = new List<string>();
			if (upgradeData.GetCharacterData(CharacterType).specializationDict.ContainsKey(currentSpecialization))
			{
				list = upgradeData.GetCharacterData(CharacterType).specializationDict[currentSpecialization].skills;
			}
			Array values = Enum.GetValues(typeof(CharacterStatsType));
			foreach (CharacterStatsType item in values)
			{
				float addedValue = 0f;
				if (item == CharacterStatsType.Health && list.Contains("skill_ExtraHealth"))
				{
					string key = "skill_ExtraHealth";
					if (upgradeData.GetCharacterData(CharacterType).skillLevels.ContainsKey(key))
					{
						int extraHealthLevel = upgradeData.GetCharacterData(CharacterType).skillLevels[key];
						if (extraHealthLevel > 1)
						{
							// Levels above 1 use a separate skill key with the level appended, so
							// level 3 reads "skill_ExtraHealth3"; the MaxHealth absolute modifier
							// of that skill's item data is added to Health.
							key += extraHealthLevel;
						}
					}
					Client.Game.Items.ItemData itemData = SkillSystem.passiveSkills[key].itemData;
					addedValue += itemData.absoluteModifiers.FirstOrDefault((AttributeValue s) => s.attributeType == AttributeType.MaxHealth).value;
				}
				// Each stat is read from the row's stats array at the enum value's integer index,
				// so the array order must follow CharacterStatsType.
				stats.SetStat(item, specLevelStats[statsRowIndex].stats[(int)item], addedValue);
			}
		}

		/// <summary>
		/// Makes specName current, selects its skin, forces a skills rebuild and redraws. It then
		/// sets the equip panel to character mode and shows the categories only when the
		/// specialization has an unlocked item.
		/// </summary>
		private void OnSpecSelected(string specName)
		{
			currentSpecialization = specName;
			specializationInventory.RebuildLayout(currentSpecialization);
			int count = CustomizationItemsInfo.GetCount(CharacterType, ItemType.Skin);
			string skinName = null;
			CharacterUpgradeData characterData = upgradeData.GetCharacterData(CharacterType);
			if (characterData != null && characterData.specializationDict.ContainsKey(currentSpecialization))
			{
				skinName = characterData.specializationDict[currentSpecialization].skin;
			}
			for (int i = 0; i < count; i++)
			{
				SkinItemData skinItemData = CustomizationItemsInfo.GetItem(CharacterType, ItemType.Skin, i) as SkinItemData;
				if (skinItemData.specializationName != currentSpecialization)
				{
					continue;
				}
				// Skin choice: with no stored entry, the first skin of the specialization is
				// chosen; with an empty stored name, the skin marked default; otherwise, the skin
				// whose name matches. If none matches, the selection is left unchanged.
				if (skinName == null)
				{
					OnItemSelected(skinItemData);
					break;
				}
				if (skinName == "" && skinItemData.isDefault)
				{
					OnItemSelected(skinItemData);
					break;
				}
				if (skinName == skinItemData.name)
				{
					OnItemSelected(skinItemData);
					break;
				}
			}
			skillsInventory.SetSkillType(SkillEffectType.None);
			RefreshView();
			CharacterUpgradeData characterData2 = upgradeData.GetCharacterData(CharacterType);
			int count2 = characterData2.unlockedItems.Count;
			bool isUnlocked = characterData2.unlockedItems.Count((string s) => s.StartsWith(currentSpecialization)) > 0;
			bool isEquipped = isUnlocked && characterData2 != null && currentSpecialization == characterData2.specialization;
			VirtualGoodInfo virtualGoodInfo = virtualGoods.GetVirtualGoodInfo("Character" + (int)CharacterType);
			List<int> requirements = characterUpgradeInfo.characterLevelMap[CharacterType].requirements;
			equipObj.SetCharacterType(CharacterType);
			// The panel is given the cards owned and the first level requirement, requirements[0],
			// whatever the character's current level is.
			equipObj.SetEquipMode(isEquipped, isUnlocked, characterMode: true, count2, virtualGoodInfo.possessionAmount, requirements[0]);
			((Component)categories).gameObject.SetActive(isUnlocked);
		}
	}
}
