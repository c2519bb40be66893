/*
 * Inventory button for one customization item. SetItem stores the item data and, when it is
 * non-null, pushes its sprite and rarity into the icon and both rarity displays, while GetItem
 * hands the stored data back. SetBought toggles the not-bought marker before passing the flag to
 * the base button.
 */
using UnityEngine;
using UnityEngine.UI;
using GameClient.UI.MainMenu;
using Client.Lobby.CharCustomization;


    namespace Client.MainMenu.UI.CharacterCustomization
    {
        class CustomizationInvItem : CustomizationItemButton
        {
            [SerializeField]
            private DownloadableIcon icon;

            [SerializeField]
            private RarityLabel rarityLabel;

            [SerializeField]
            private RarityObject rarityObject;

            [SerializeField]
            private GameObject comingSoonObj;

            [SerializeField]
            private GameObject notBoughtObj;

            private ItemData itemData;

            public virtual void SetItem(ItemData value)
            {
                itemData = value;

                // A null item is still stored, so GetItem returns null afterwards, but the icon
                // and rarity displays keep whatever the previous item set.
                if (itemData == null)
                    return;

                icon.SetSprite(value.sprite);
                rarityLabel.SetRarity(value.rarity);
                rarityObject.SetRarity(value.rarity);
            }

            public ItemData GetItem()
            {
                return itemData;
            }

            public override void SetBought(bool val)
            {
                // The marker shows only for unbought items, so SetBought(false) activates it.
                notBoughtObj.gameObject.SetActive(!val);
                base.SetBought(val);
            }

            internal void SetComingSoon(bool isComingSoon)
            {
                comingSoonObj.SetActive(isComingSoon);
            }
        }
    }
