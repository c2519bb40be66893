/*
 * Scrollable list of specialization cards. Entries are collected with AddItem and appear only on
 * RebuildLayout. That call sorts the entries, sizes a pool of SpecializationInvItem objects to
 * match, writes each entry into its card, and fits the scroll raycast area to the laid-out height.
 * Card clicks are re-raised as events carrying that card's specialization description.
 */
using System;
using System.Collections.Generic;
using Client.Collections;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;
using Specialization = Client.Lobby.Character.SpecializationDescription;

// ReSharper disable once CheckNamespace

namespace Client.MainMenu.UI.CharacterCustomization
{
	class SpecializationInventory: MenuViewMonoBehaviour
	{
		[SerializeField]
		private SpecializationInvItem itemPrefab;

		[SerializeField]
		private Layout layout;

		[SerializeField]
		private GameObject titleLabelObj;

		[SerializeField]
		private GameObject descrLabelObj;

		[SerializeField]
		private RectTransform scrollRaycastReceiver;

		/// <summary>
		/// Entries stay here across rebuilds and are removed only by Clear.
		/// </summary>
		private List<LayoutInfo> items = new List<LayoutInfo>();

		private ITextMeshProUGUIAdapter titleLabel;
		private ITextMeshProUGUIAdapter descrLabel;

		private UnityObjectsStorage<SpecializationInvItem> itemObjects;

		private bool firstLayout = true;

		public event Action<Specialization> OnItemClicked;
		public event Action<Specialization> OnSkinClicked;
		public event Action<Specialization> OnUnlockClicked;
		
		struct LayoutInfo
		{
			public Specialization specData;
			public string skin;
			public int level;
			public bool isEquipped;
			public bool isUnlocked;
			public bool canUnlock;
		}

		internal void AddItem(Specialization specData, string skin, int level, bool isEquipped, bool isUnlocked, bool canUnlock)
		{
			// Creates the pool if this runs before Awake.
			InitStorage();

			items.Add(new LayoutInfo
			{
				specData = specData,
				skin = skin,
				isEquipped = isEquipped,
				isUnlocked = isUnlocked,
				level = level,
				canUnlock = canUnlock,
			});
		}

		internal string SelectedItem { get; private set; }

		internal void RebuildLayout(string current)
		{
			Sort();
			// The pool grows or shrinks to one active card per entry. Cards are reused by
			// position, so every property of each card is rewritten below.
			itemObjects.SetActiveObjectsCount(items.Count);

			SelectedItem = current;

			for (int i = 0; i < items.Count; ++i)
			{
				var obj = itemObjects[i];
				obj.SetSpecData(items[i].specData, items[i].skin, items[i].level);
				obj.SetEquipped(items[i].isEquipped);
				obj.SetUnlocked(items[i].isUnlocked);
				// Selection is matched by name against current; when nothing matches, no card is
				// selected.
				obj.SetSelected(items[i].specData.name == current);
				obj.SetName(items[i].specData.name);
				obj.SetCanUnlock(items[i].canUnlock);
				obj.SetBought(true);
			}

			layout.Rebuild();
			// Rebuild runs first so that the layout height is current before the raycast receiver
			// is resized to it.
			scrollRaycastReceiver.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((RectTransform)layout.transform).rect.height);
		}

		internal void SetTitle()
		{
			InitLabels();
			titleLabel.Text = LocalizationManager.GetLocalizedValue("InventoryTitleSpec");
			descrLabel.Text = LocalizationManager.GetLocalizedValue("InventoryDescrSpec");
		}

		internal void Clear()
		{
			InitStorage();
			items.Clear();
			itemObjects.SetActiveObjectsCount(0);
			firstLayout = true;
		}

		private void Sort()
		{
			// Unlocked entries come before locked ones, then higher levels first, then by name.
			// For example, an unlocked level-1 entry precedes a locked level-3 one.
			items.Sort(delegate (LayoutInfo item1, LayoutInfo item2)
			{
				//sort by unlocked
				if (item1.isUnlocked && !item2.isUnlocked) { return -1; }
				if (!item1.isUnlocked && item2.isUnlocked) { return 1; }

				//sort by rarity
				if (item1.level > item2.level) { return -1; }
				if (item1.level < item2.level) { return 1; }

				//sort by name
				return item1.specData.name.CompareTo(item2.specData.name);
			});
		}
		private void Awake()
		{
			InitStorage();
			SetTitle();
		}

		private void InitStorage()
		{
			// The pool and its handlers are created only once.
			if (itemObjects != null)
			{
				return;
			}

			itemObjects = new UnityObjectsStorage<SpecializationInvItem>(itemPrefab);
			// Active cards sit under the layout, and pooled ones go back under this object,
			// hidden.
			itemObjects.OnActiveObjectAdded += (obj) =>
			{
				obj.transform.SetParent(layout.transform, false);
				obj.gameObject.SetActive(true);
				firstLayout = !firstLayout;
			};
			itemObjects.OnPlacedIntoPool += (obj) =>
			{
				obj.gameObject.SetActive(false);
				obj.transform.SetParent(transform, false);
			};

			// Handlers are attached once per new instance and read GetSpecData at click time, so a
			// reused card reports its current entry.
			itemObjects.OnObjectInstantiated += (obj) =>
			{
				obj.OnClick += () => { OnItemClicked?.Invoke(obj.GetSpecData()); };
				obj.OnSkinClick += () => { OnSkinClicked?.Invoke(obj.GetSpecData()); };
				obj.OnUnlockClick += () => { OnUnlockClicked?.Invoke(obj.GetSpecData()); };
			}; 
		}

		private void InitLabels()
		{
			if (titleLabel != null)
			{
				return;
			}

			titleLabel = titleLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			descrLabel = descrLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}
	}
}
