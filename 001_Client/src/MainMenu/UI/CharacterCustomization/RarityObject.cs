/*
 * Shows one image per rarity: SetRarity activates only the image whose index equals the rarity's
 * enum value and hides the rest.
 */
using System;
using Client.Lobby.CharCustomization;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class RarityObject : MonoBehaviour
    {
        /// <summary>
        /// The default array length equals the number of Rarity enum values.
        /// </summary>
        [Header("0: Gray")]
        [Header("1: Green")]
        [Header("2: Blue")]
        [Header("3: Purple")]
        [SerializeField] private GameObject[] images = new GameObject[Enum.GetValues(typeof(Rarity)).Length];

        public void SetRarity(Rarity rarity)
        {
            var currRarity = (int) rarity;
            for (int i = 0; i < images.Length; i++) { images[i].SetActive(i == currRarity); }
        }
    }
}
