/*
 * Defines the ScriptableObject assets that describe customization items. A base ItemData holds the
 * type, allowed characters, rarity and unlock fields, and melee weapon and skin variants extend
 * it; CustomizationItemsInfo loads these from settings and looks them up by name.
 */
using Client.Game;
using UnityEngine;
using Client.Game.Items;
using Client.MonoBehaviours;

namespace Client.Lobby.CharCustomization
{
    [CreateAssetMenu(fileName = "CharCustomizationItem", menuName = "CharCustomizationItem", order = 7)]
    public class ItemData : ScriptableObject
    {
        public ItemType type;
        public CharacterType[] characterTypes;
        public Rarity rarity;
        public Sprite sprite;
        public bool isDefault;
        public int requiredLevel;
        public bool isComingSoon;
        public int sortIndex;

        public bool GetIsAccessedForCharacter(CharacterType type)
        {
            // A null characterTypes array means no character may use the item.
            if (characterTypes == null)
                return false;

            foreach (var t in characterTypes)
            {
                if (t == type)
                    return true;
            }

            return false;
        }
    }

    [CreateAssetMenu(fileName = "MeleeCustomizationItem", menuName = "MeleeCustomizationItem", order = 7)]
    public class MeleeWeaponData : ItemData
    {
        [SerializeField]
        private WeaponItemData weaponItemData;

        public int GetWeaponId()
        {
            // Resolves the id through the item settings, so Settings.Instance must be set.
            return Settings.Instance.itemSettings.GetItemId(weaponItemData);
        }
    }

    [CreateAssetMenu(fileName = "SkinCustomizationItem", menuName = "SkinCustomizationItem", order = 8)]
    public class SkinItemData : ItemData
    {
        public CharacterType characterType;
        public string skinName;
        public string specializationName;
        public int compensation;

        /// <summary>
        /// Fully qualified because the name ItemData in this namespace refers to the customization
        /// base class above.
        /// </summary>
        [SerializeField]
        private global::Client.Game.Items.ItemData passiveAbilities;

        /// <summary>
        /// Starts as an empty array, so it is never null for items created in code.
        /// </summary>
        public ConsumableItemData[] skills = new ConsumableItemData[0];
    }
}
