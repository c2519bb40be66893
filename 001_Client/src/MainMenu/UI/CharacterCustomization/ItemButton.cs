/*
 * Customization button for a single item. Assigning ItemData stores the value and, when it is not
 * null, passes its sprite and rarity to the icon and to both rarity widgets; a null value is
 * stored but leaves the previous visuals on screen.
 */
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class ItemButton : CustomizationItemButton
    {
        [SerializeField]
        SpriteIcon icon;

        [SerializeField]
        RarityLabel rarityLabel;

        [SerializeField]
        RarityObject rarityObject;

        ItemData itemData;
        public ItemData ItemData
        {
            get
            {
                return itemData;
            }
            set
            {
                itemData = value;
                if (itemData == null)
                {
                    return;
                }
                icon.SetSprite(value.sprite);
                rarityLabel.SetRarity(value.rarity);
                rarityObject.SetRarity(value.rarity);
            }
        }
    }
}
