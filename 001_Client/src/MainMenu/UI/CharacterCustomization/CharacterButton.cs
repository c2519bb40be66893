/*
 * Button that shows one character type's icon, picking the sprite by enum value from an array
 * filled in the Inspector.
 */
using Client.Game;
using Client.UI;
using UnityEngine;
using System;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class CharacterButton : CustomizationItemButton
    {
        [HeaderAttribute("0: BigGuy icon")]
        [HeaderAttribute("1: SpecialForce icon")]
        [HeaderAttribute("2: Scout icon")]
        [HeaderAttribute("3: Bandit icon (ignored)")]
        [SerializeField]
        Sprite[] characterSprites = new Sprite[Enum.GetValues(typeof(CharacterType)).Length];
        CharacterType character;

        [SerializeField]
        SpriteIcon icon;


        public CharacterType CharacterType
        {
            get { return character; }
            set
            {
                character = value;
                // The enum is cast to int and used as the array index, so its value must be below
                // the length of characterSprites.
                icon.SetSprite(characterSprites[(int)character]);
            }
        }
    }
}
