/*
 * Shows ItemButtons in a layout grid, reuses them through a pool, and tracks the selected item.
 * Callers run Clear, then AddItem for each item, then RebuildGrid, which selects the equipped
 * item's button or else the first button and raises OnItemClicked. Clear does not drop the
 * selection; it only marks it for checking, and GetSelectedItemData forgets it lazily if no
 * current button holds it.
 */
using System;
using System.Collections.Generic;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class ItemsList : MonoBehaviour
    {
        [SerializeField]
        VerticalLayout grid;

        [SerializeField]
        ItemButton buttonPrefab;

        Stack<ItemButton> buttonsPool = new Stack<ItemButton>();
        List<ItemButton> buttons = new List<ItemButton>();

        public event Action OnItemClicked;

        bool checkSelectedItemData;
        ItemData selectedItemData;
        public ItemData GetSelectedItemData()
        {
            // After a Clear, the first call scans the current buttons and forgets the selection if
            // none holds it. Later calls skip the scan until the next Clear.
            if (selectedItemData && checkSelectedItemData)
            {
                bool found = false;
                foreach (ItemButton b in buttons)
                {
                    if (b.ItemData == selectedItemData)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    selectedItemData = null;
                }
                checkSelectedItemData = false;
            }
            return selectedItemData;
        }

        public void Clear()
        {
            while (buttons.Count > 0)
            {
                var b = buttons[0];
                b.gameObject.SetActive(false);
                // While a button sits inactive in the pool, it is parked under the grid's parent.
                b.transform.transform.SetParent(grid.transform.parent);
                buttonsPool.Push(b);
                buttons.RemoveAt(0);
            }
            checkSelectedItemData = true;
        }
        public void AddItem(ItemData item, bool equipped, bool isLocked)
        {
            var b = GetButton();
            b.ItemData = item;
            b.SetEquipped(equipped);
            b.SetUnlocked(!isLocked);
            // If several equipped items are added, the last one added becomes the selection.
            if (equipped)
            {
                selectedItemData = item;
            }
        }
        public void RebuildGrid()
        {
            grid.Rebuild();
            foreach (var b in buttons)
            {
                if (b.ItemData == selectedItemData)
                {
                    OnButtonClick(b);
                    return;
                }
            }
            // With no buttons, nothing is selected and OnItemClicked is not raised.
            if (buttons.Count > 0)
            {
                OnButtonClick(buttons[0]);
            }
        }

        ItemButton GetButton()
        {
            ItemButton button;
            if (buttonsPool.Count > 0)
            {
                button = buttonsPool.Pop();
				button.transform.SetParent(grid.transform, false);
                button.gameObject.SetActive(true);
            }
            else
            {
                button = Instantiate(buttonPrefab, grid.transform, false);
                // The click handler is attached only when a button is created, so pooled buttons
                // keep it and are never subscribed twice.
                button.OnClick += () => OnButtonClick(button);
            }
            buttons.Add(button);
            return button;
        }

        void OnButtonClick(ItemButton button)
        {
            foreach (var b in buttons)
            { 
                b.SetSelected(b == button);
            }
            selectedItemData = button.ItemData;

            if (OnItemClicked != null)
            {
                OnItemClicked();
            }
        }

        void OnDestroy()
        {
            // Drops all subscribers when the list is destroyed.
            OnItemClicked = null;
        }
    }
}
