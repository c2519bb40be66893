/*
 * Builds and drives a row of character customization category buttons, one per ItemType except
 * Skin, created the first time any public method needs them. Buttons live in an array indexed by
 * the enum value, so Skin's slot stays null and every loop skips or null-checks it. Selecting a
 * category, by a button click or through SetSelected, marks that button, stores the type and
 * raises OnCategorySelected. SetUnselected stores Skin instead, which matches no button. Lock and
 * unlock calls change the buttons' unlocked look, and SetUnlocked also changes whether they can be
 * clicked.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    public class Categories : MonoBehaviour
    {
        [SerializeField]
        private CategoryButton categoryButtonPrefab;
        [SerializeField]
        private Layout grid;
        [SerializeField]
        private ItemType[] buttonsOrder = new ItemType[Enum.GetValues(typeof(ItemType)).Length];

        /// <summary>
        /// Indexed by (int)ItemType, which relies on the enum values running from 0 to Length-1;
        /// stays null until InitCategoryButtons runs.
        /// </summary>
        private CategoryButton[] buttons;

        private ItemType selectedType;
        
        private CharacterType characterType;
        private CharacterUpgradeData characterUpgradeData;
        private CharacterCustomizationInfo characterCustomizationInfo;

        public event Action OnCategorySelected;

        public void SetCharacterCustomizationInfo(CharacterCustomizationInfo info, CharacterType charType)
        {
            characterCustomizationInfo = info;
            characterType = charType;
            
            InitCategoryButtons();
            foreach (var charButton in buttons)
            {
                if (charButton == null)
                    continue;

                // Each button's thumbnail comes from the item this character currently has in that
                // category, looked up by name for the character type.
                var goodInfo = characterCustomizationInfo.GetItem(charButton.Type);
                charButton.SetItem(CustomizationItemsInfo.GetItem(charType, charButton.Type, goodInfo.name));
            }
        }

        public void SetUnlocked(ItemType type, bool unlocked)
        {
            InitCategoryButtons();

            if (buttons[(int) type] != null)
            {
                buttons[(int) type].SetUnlocked(unlocked);
                // Unlike SetLocked, this also blocks clicks on a locked category.
                buttons[(int) type].Interactable = unlocked;
            }
        }
        
        public void SetLocked(bool locked, params ItemType[] types)
        {
            InitCategoryButtons();

            foreach (var itemType in types)
            {
                var type = (int)itemType;
                // Leaves interactability unchanged.
                buttons[type]?.SetUnlocked(!locked);
            }
        }

        public void SetUnlocked(bool unlocked)
        {
            var buttonTypes = Enum.GetValues(typeof(ItemType));
            foreach (ItemType type in buttonTypes)
            {
                SetUnlocked(type, unlocked);
            }
        }

        public void SetUnselected()
        {
            InitCategoryButtons();
            foreach (var button in buttons)
            {
                button?.SetSelected(false);
            }
            // Skin has no button, so GetSelected now reports a type that no button shows as
            // selected.
            selectedType = ItemType.Skin;
            OnCategorySelected?.Invoke();
        }

        public void SetSelected(ItemType type)
        {
            InitCategoryButtons();
            foreach (var button in buttons)
            {
                button?.SetSelected(button.Type == type);
            }
            selectedType = type;

            OnCategorySelected?.Invoke();
        }

        public ItemType GetSelected()
        {
            return selectedType;
        }

        private void InitCategoryButtons()
        {
            // Runs only once, and every public method calls it, so those methods can be called in
            // any order.
            if (buttons != null)
                return;

            var types = Enum.GetValues(typeof(ItemType));
            buttons = new CategoryButton[types.Length];

            for (int i = 0; i < types.Length; i++)
            {
                // Casting the index back assumes contiguous enum values, the same rule the array
                // indexing uses.
                var type = (ItemType)i;
                if (type == ItemType.Skin)
                    continue;

                var button = Instantiate(categoryButtonPrefab, grid.transform, false);

                button.Type = type;
                button.name = type.ToString();
                // type is declared inside the loop, so each lambda keeps its own value and each
                // button selects its own category.
                button.OnClick += () =>
                {
                    SetSelected(type);
                };
                buttons[i] = button;
                button.SetSelected(false);
            }

            for (int i = 0; i < buttonsOrder.Length; i++) 
            {
                var type = buttonsOrder[i];
                if (type == ItemType.Skin)
                    continue;

                // Moving each listed button to the end in turn leaves them in buttonsOrder order,
                // after any unlisted ones; a type listed twice ends at its last position.
                buttons[(int)type].transform.SetAsLastSibling();
            }
            grid.Rebuild();
        }

        private void OnDestroy()
        {
            // Drops subscribers so a destroyed component does not keep them alive.
            OnCategorySelected = null;
        }
    } 
}
