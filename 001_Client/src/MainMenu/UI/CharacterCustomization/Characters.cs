/*
 * Builds one CharacterButton under a layout grid on Awake for each CharacterType except Bandit,
 * and tracks which character is selected. Clicking a button calls SetSelected, which updates every
 * button's highlight and raises OnCharacterSelected. Lock state is held by the buttons themselves
 * and is read and written by enum index. Only SpecialForce starts unlocked, selected and equipped.
 */
using System;
using Client.Game;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    public class Characters : MonoBehaviour
    {
        /// <summary>
        /// Each entry is indexed by its position in Enum.GetValues and is the sibling index given
        /// to that character's button in the grid; the Bandit entry is never read.
        /// </summary>
        [HeaderAttribute("0: BigGuy")]
        [HeaderAttribute("1: SpecialForce")]
        [HeaderAttribute("2: Scout")]
        [HeaderAttribute("3: Bandit (ignored)")]
        [SerializeField]
        int[] charSiblingIndexes = new int[Enum.GetValues(typeof(CharacterType)).Length];
        CharacterType curChar = CharacterType.SpecialForce;
        /// <summary>
        /// Because selectedChar starts as SpecialForce, calling SetSelected(SpecialForce) before
        /// any other selection returns early and raises no event.
        /// </summary>
        CharacterType selectedChar = CharacterType.SpecialForce;


        [SerializeField]
        CharacterButton characterButtonPrefab;

        [SerializeField]
        VerticalLayout charactersGrid;

        public event Action OnCharacterSelected;

        CharacterButton[] buttons;
        bool initialized = false;


        public void SetSelected(CharacterType type)
        {
            if (selectedChar == type) return;
            selectedChar = type;
            foreach (var b in buttons)
            {
                // Skips the empty slot left for Bandit, which gets no button.
                if (b == null) continue;
                b.SetSelected(b.CharacterType == type);
            }
            if (OnCharacterSelected != null)
                OnCharacterSelected();
        }

        public void SetLocked(CharacterType type, bool locked)
        {
            // The buttons array is indexed by the enum's integer value, and Bandit's slot holds no
            // button.
            buttons[(int)type].SetUnlocked(!locked);
        }

        public bool GetIsLocked(CharacterType type)
        {
            return !buttons[(int)type].GetIsUnlocked();
        }

        public CharacterType GetSelected()
        {
            return selectedChar;
        }


        void Awake()
        {
            InstantiateButtons();
        }

        void InstantiateButtons()
        {
            if (initialized) return;
            initialized = true;
            var chars = Enum.GetValues(typeof(CharacterType));
            buttons = new CharacterButton[chars.Length];
            for (int i = 0; i < chars.Length; ++i)
            {
                var c = (CharacterType)chars.GetValue(i);
                if (c == CharacterType.Bandit)
                {
                    continue;
                }
                var b = Instantiate(characterButtonPrefab, charactersGrid.transform, false);
                b.SetSelected(c == curChar);
                b.SetEquipped(c == curChar); // for some reason wasn't set properly it the Prefab itself
                b.SetUnlocked(c == CharacterType.SpecialForce);
                b.CharacterType = c;
                b.transform.SetSiblingIndex(charSiblingIndexes[i]);
                // c is declared inside the loop, so each lambda captures its own character.
                b.OnClick += () => SetSelected(c);
                buttons[i] = b;
            }
            charactersGrid.Rebuild();
        }
    }
}
