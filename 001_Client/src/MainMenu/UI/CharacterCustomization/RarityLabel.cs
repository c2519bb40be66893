/*
 * Writes an item rarity into a text label as a number converted by ToRomanString, or blanks the
 * label.
 */
using System;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class RarityLabel : MonoBehaviour
    {
        private ITextMeshProUGUIAdapter text;

        public void SetEmptyRarity()
        {
            text.Text = "";
        }

        public void SetRarity(Rarity rarity)
        {
            // The enum value is shifted to start at one, so value 0 becomes 1 before conversion.
            var rarityNum = (int) rarity + 1;
            text.Text = rarityNum.ToRomanString();
        }

        private void Awake()
        {
            text = GetComponent<ITextMeshProUGUIAdapter>();
            if (text == null) throw new NullReferenceException("Text doesn't found!");
        }
    }
}
