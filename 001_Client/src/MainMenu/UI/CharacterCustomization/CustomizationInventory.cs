/*
 * Shows customization items in a two-column scrolling inventory. Callers queue entries with
 * AddItem. They then call RebuildLayout, or Refresh, which first updates the equipped and selected
 * flags. RebuildLayout sorts the entries by sortIndex and pushes each entry's data and flags into
 * a pooled slot. Pooled slots are parented to the first and second column in turn as they become
 * active, and the scroll raycast area is sized to the first column. Clicks on a slot and on the
 * close button are forwarded as OnItemClicked and OnCloseClick.
 */
using System;
using System.Collections.Generic;
using Client.Collections;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class CustomizationInventory : MenuViewMonoBehaviour
    {
        [SerializeField] private CustomizationInvItem itemPrefab;
        [SerializeField] private Layout firstColLayout;
        [SerializeField] private Layout secondColLayout;
        [SerializeField] private GameObject titleLabelObj;
        [SerializeField] private GameObject descrLabelObj;
        [SerializeField] private RectTransform scrollRaycastReceiver;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Per-entry state kept between rebuilds; after sorting, RebuildLayout copies these flags
        /// onto the slot at the same index.
        /// </summary>
        private class LayoutInfo
        {
            public ItemData item;
            public bool isEquipped;
            public bool isUnlocked;
            public bool isSelected;
            public bool isBought;
            internal bool isComingSoon;
        }

        private List<LayoutInfo> items = new List<LayoutInfo>();
        /// <summary>
        /// Column for the next activated slot, flipped after each activation and reset to true by
        /// Clear. After a Clear, slots 0, 2 and 4 go to the first column and 1, 3 and 5 to the
        /// second.
        /// </summary>
        bool firstLayout = true;
        private ITextMeshProUGUIAdapter titleLabel;
        private ITextMeshProUGUIAdapter descrLabel;

        private UnityObjectsStorage<CustomizationInvItem> itemObjects;

        public event Action<ItemData> OnItemClicked;
        public event Action                OnCloseClick;

        internal void AddItem(ItemData item, bool isEquipped, bool isUnlocked, bool isSelected, bool isBought)
        {
            items.Add(new LayoutInfo
                      {
                              item       = item,
                              isEquipped = isEquipped,
                              isUnlocked = isUnlocked,
                              isSelected = isSelected,
                              isBought   = isBought,
                              isComingSoon = item.isComingSoon
                      });
        }

        /// <summary>
        /// Sets the equipped and selected flags on the entries whose item equals the given ones by
        /// ==. Passing null clears that flag on every entry that holds a non-null item. It then
        /// redraws.
        /// </summary>
        internal void Refresh(ItemData selectedItem, ItemData equippedItem)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].isEquipped = items[i].item == equippedItem;
                items[i].isSelected = items[i].item == selectedItem;
            }

            RebuildLayout();
        }

        /// <summary>
        /// Changes only the slot highlights, not the stored isSelected flags. Slots are indexed by
        /// entry position, so this matches the order set by the last RebuildLayout.
        /// </summary>
        internal void SetCurrentElement(ItemData current)
        {
            for (int i = 0; i < items.Count; i++) { itemObjects[i].SetSelected(items[i].item == current); }
        }

        internal void RebuildLayout()
        {
            // Sorting first makes slot i show the i-th entry by ascending sortIndex; List.Sort is
            // unstable, so entries with equal sortIndex may swap between rebuilds.
            Sort();
            itemObjects.SetActiveObjectsCount(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                CustomizationInvItem slot = itemObjects[i];

                slot.SetItem(items[i].item);
                slot.SetEquipped(items[i].isEquipped);
                slot.SetUnlocked(items[i].isUnlocked);
                slot.SetSelected(items[i].isSelected);
                slot.SetBought(items[i].isBought);
                slot.SetComingSoon(items[i].isComingSoon);
            }

            // Both columns are rebuilt before the first column's height is read, so the raycast
            // receiver gets the new height.
            firstColLayout.Rebuild();
            secondColLayout.Rebuild();
            scrollRaycastReceiver.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((RectTransform) firstColLayout.transform).rect.height);
        }

        internal void SetTitle(ItemType itemType)
        {
            InitLabels();
            titleLabel.Text = LocalizationManager.GetLocalizedValue("InventoryTitle" + itemType);
            descrLabel.Text = LocalizationManager.GetLocalizedValue("InventoryDescr" + itemType);
        }

        internal void Clear()
        {
            items.Clear();
            itemObjects.SetActiveObjectsCount(0);
            // Restarting at the first column keeps the column alternation lined up with slot index
            // for the next fill.
            firstLayout = true;
        }

        void Sort()
        {
            items.Sort((item1, item2) => item1.item.sortIndex.CompareTo(item2.item.sortIndex));
        }

        /// <summary>
        /// The storage and the close listener are created here, so RebuildLayout, Clear and
        /// SetCurrentElement need Awake to have run; AddItem only touches the list.
        /// </summary>
        void Awake()
        {
            InitStorage();
        }

        void InitStorage()
        {
            itemObjects = new UnityObjectsStorage<CustomizationInvItem>(itemPrefab);
            itemObjects.OnActiveObjectAdded += obj =>
            {
                Layout layout = firstLayout ? firstColLayout : secondColLayout;
                var    trans  = obj.transform;
                trans.SetParent(layout.transform, false);
                obj.gameObject.SetActive(true);
                firstLayout = !firstLayout;
            };
            itemObjects.OnPlacedIntoPool += obj =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
            // Attached once per new instance. The item is read at click time, so a slot reused
            // from the pool reports the item it shows now.
            itemObjects.OnObjectInstantiated += obj => obj.OnClick += () => { OnItemClicked?.Invoke(obj.GetItem()); };

            closeButton.onClick.AddListener(() => { OnCloseClick?.Invoke(); }); 
        }

        void InitLabels()
        {
            // Components are fetched on first use and kept; a non-null titleLabel marks that both
            // were fetched.
            if (titleLabel != null) return;

            titleLabel = titleLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            descrLabel = descrLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
