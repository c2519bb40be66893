/*
 * Category tab button that shows a fixed icon for its ItemType and a thumbnail of the item
 * currently chosen in that category.
 */
using System;
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class CategoryButton : CustomizationItemButton
    {
        [Header("0: Knife")]
        [Header("1: Corse stroke")]
        [Header("2: Parachute")]
        [Header("3: Skin")]
        [SerializeField]
        private Sprite[] categorySprites = new Sprite[Enum.GetValues(typeof(ItemType)).Length];
        
        [SerializeField]
        private SpriteIcon image;
        [SerializeField]
        private Image itemImage;

        private ItemType type = ItemType.Skin;
        public ItemType Type
        {
            get => type;
            set
            {
                type = value;
                // Setting the type swaps the category icon; the initial Skin value from the field
                // initializer sets no sprite, so an icon appears only after the first assignment.
                image.SetSprite(categorySprites[(int) type]);
            }
        }

        public void SetItem(ItemData itemData)
        {
            itemImage.sprite = itemData.sprite;
        }

        public ItemType CurrentCategory
        {
            get { return Type; }
        }
    } 
}
