/*
 * Shows one button per character type, highlights the selected one, and turns a button click into
 * OnCharacterClick with the matching CharacterType. A button's array index is the numeric value of
 * its CharacterType, so the array order has to follow the enum, as the inspector headers note. An
 * index of -1 means no selection. The three public selection methods differ only in the index they
 * pass and in whether notSelectedObj is shown. Null array entries are skipped by each loop.
 */
using System;
using Client.Game;
using UnityEngine;
using UnityEngine.UI;

// UI logic only! Do not store any user data in this script!

namespace Client.MainMenu.UI.LandingPlaceView
{
    class CharacterSelect : MonoBehaviour
    {
        [Header("0 - BigGuy")]
        [Header("1 - SpecialForce")]
        [Header("2 - Scout")]
        [Header("3 - Bandit (not active)")]
        [SerializeField] CharacterSelectButton[] buttons
            = new CharacterSelectButton[Enum.GetValues(typeof(CharacterType)).Length];
        [SerializeField] GameObject notSelectedObj;

        /// <summary>
        /// Written by SetCharacter(int); -1 means no character is selected.
        /// </summary>
        int charIndex = -1;

        public event Action<CharacterType> OnCharacterClick;

        /// <summary>
        /// Clears the selection like UnselectCharacter, but hides notSelectedObj instead of showing
        /// it.
        /// </summary>
        internal void SetNotAvailable()
        {
            SetCharacter(-1);
            notSelectedObj.gameObject.SetActive(false);
        }

        internal void SetCharacter(CharacterType charType)
        {
            SetCharacter((int)charType);
            notSelectedObj.gameObject.SetActive(false);
        }

        internal void UnselectCharacter()
        {
            SetCharacter(-1);
            notSelectedObj.gameObject.SetActive(true);
        }

        internal void SetCharacterData(Network.Lobby.CharacterData[] data)
        {
            // Pairs data[i] with buttons[i]. Entries past the shorter of the two arrays are
            // ignored.
            for (int i = 0; i < buttons.Length && i < data.Length; i++)
            {
                if (buttons[i] == null)
                    continue;

                buttons[i].SetData(data[i]);
            }
        }

        internal void SetCharacterReceived(CharacterType type, bool received)
        {
            // The type's numeric value indexes the array, and a null slot is skipped.
            if (buttons[(int)type] == null)
                return;

            buttons[(int)type].SetIsReceived(received);
        }

        void Awake()
        {
            InitEvents();
        }

        void InitEvents()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] == null)
                    continue;

                // Copied into a loop-local variable so that each lambda captures its own type.
                CharacterType charType = (CharacterType)i;
                buttons[i].OnClick += () =>
                {
                    if (OnCharacterClick != null)
                        OnCharacterClick(charType);
                };
            }
        }

        void SetCharacter(int index)
        {
            charIndex = index;
            // For example, index 2 selects button 2, and every button is told that a character is
            // selected. An index of -1 or one beyond the array selects nothing, and every button
            // gets false.
            var anyCharSelected = index > -1 && index < buttons.Length;

            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] == null)
                    continue;

                buttons[i].SetSelected(index == i);
                buttons[i].SetAnyCharacterSelected(anyCharSelected);
            }
        }

        internal bool GetCharacterUnlocked(CharacterType charType)
        {
            // A type is unlocked only if a button exists for it and that button reports
            // IsReceived. Types beyond the array return false.
            return buttons.Length > (int)charType && buttons[(int)charType] != null 
                && buttons[(int)charType].IsReceived;
        }
    }
}
