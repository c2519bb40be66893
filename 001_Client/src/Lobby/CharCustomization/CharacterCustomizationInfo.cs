/*
 * Keeps each character's chosen customization items and resolves them against the item catalogue
 * loaded from game settings. CharactersCustomizationInfo creates one CharacterCustomizationInfo
 * per character on first use. Each of these maps an item type to the selected VirtualGoodInfo, and
 * it generates a default name when nothing has been set. CustomizationItemsInfo is static, and
 * Init must run once after Settings is available to build tables per character and item type. The
 * other members look up selected names in those tables to get item data, list indexes, weapon ids
 * or unlock state.
 */
using System;
using Client.Game;
using Client.Lobby.CharLevel;
using Client.MonoBehaviours;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Lobby.CharCustomization
{
    public class CharacterCustomizationInfo
    {
        private Dictionary<ItemType, VirtualGoodInfo> items = new Dictionary<ItemType, VirtualGoodInfo>();

        public CharacterType CharacterType { get; set; }

        public VirtualGoodInfo GetItem(ItemType type)
        {
            VirtualGoodInfo vg;
            if (!items.TryGetValue(type, out vg))
            {
                // When no item was set, a default is built on the fly and not stored. A Skin for
                // character type X is named "Base" + X + "Skin", and any other type gives
                // "Default" + type, such as "DefaultKnife". These names match the keys
                // GetDefaultItem builds, and initialized is true so GetIsEquipped can match the
                // default by name.
                return new VirtualGoodInfo
                {
                    name =  type == ItemType.Skin ? string.Format("Base{0}Skin", CharacterType.ToString()) : "Default" + type,
                    initialized = true
                };
            }

            return vg;
        }

        public void SetItem(ItemType type, VirtualGoodInfo item)
        {
            items[type] = item;
        }
    }

    public class CharactersCustomizationInfo
    {
        /// <summary>
        /// Indexed by the CharacterType value cast to int, so the enum values must run 0 to n-1.
        /// Entries stay null until GetCharacterInfo creates them.
        /// </summary>
        private CharacterCustomizationInfo[] charactersCustomizationInfo;

        /// <summary>
        /// Rises on every SetItem and Clear, so a changed value shows that the stored selections
        /// changed.
        /// </summary>
        public int Version { get; private set; }

        public CharactersCustomizationInfo()
        {
            int itemTypeCount = Enum.GetValues(typeof(CharacterType)).Length;
            charactersCustomizationInfo = new CharacterCustomizationInfo[itemTypeCount];
        }


        public VirtualGoodInfo GetItem(CharacterType character, ItemType item)
        {
            return GetCharacterInfo(character).GetItem(item);
        }

        public void SetItem(CharacterType character, ItemType type, VirtualGoodInfo item)
        {
            GetCharacterInfo(character).SetItem(type, item);
            Version++;
        }

        public CharacterCustomizationInfo GetCharacterInfo(CharacterType character)
        {
            int characterIndex = (int) character;
            // Creates the entry on first access, so this never returns null and GetItem and
            // SetItem can chain on it directly.
            if (charactersCustomizationInfo[characterIndex] == null)
            {
                charactersCustomizationInfo[characterIndex] = new CharacterCustomizationInfo
                {
                    CharacterType = character
                };
            }

            return charactersCustomizationInfo[characterIndex];
        }

        public void Clear()
        {
            for (int i = 0; i < charactersCustomizationInfo.Length; i++)
            {
                charactersCustomizationInfo[i] = null;
            }

            Version++;
        }

        public int GetMeleeWeaponId(CharacterType characterType)
        {
            VirtualGoodInfo info = GetItem(characterType, ItemType.Knife);

            // The as cast gives null when the catalogue entry is not MeleeWeaponData, and Unity's
            // bool conversion makes !item true for a null item, so both cases return -1.
            var item = CustomizationItemsInfo.GetItem(characterType, ItemType.Knife, info.name) as MeleeWeaponData;
            if (!item)
                return -1;

            return item.GetWeaponId();
        }

        public int GetPlaceOfDeathItemIndex(CharacterType characterType)
        {
            VirtualGoodInfo info = GetItem(characterType, ItemType.PlaceOfDeath);
            // The index is the item's position in settings order for this character and type. It
            // is -1 when the selected name, such as a generated default, is not in the catalogue.
            return CustomizationItemsInfo.GetItemIndex(characterType, ItemType.PlaceOfDeath, info.name);
        }

        public bool GetIsEquipped(CharacterType characterType, ItemData item)
        {
            VirtualGoodInfo info = GetItem(characterType, item.type);

            if (!info.initialized)
                return false;

            return item.name.Equals(info.name);
        }
    }

    public static class CustomizationItemsInfo
    {
        /// <summary>
        /// Indexed [character][item type], and each dictionary maps an item name to its data.
        /// </summary>
        private static Dictionary<string, ItemData>[][] items;
        /// <summary>
        /// Same shape as items but holds the names in settings order, so an int index can be turned
        /// into a name and back.
        /// </summary>
        private static List<string>[][] dictionaryKeys;
        private static Dictionary<string, SkinItemData> defaultSkins;

        public static void Init()
        {
            Array itemTypes = Enum.GetValues(typeof(ItemType));
            Array charTypes = Enum.GetValues(typeof(CharacterType));

            items = new Dictionary<string, ItemData>[charTypes.Length][];
            dictionaryKeys = new List<string>[charTypes.Length][];

            defaultSkins = new Dictionary<string, SkinItemData>();

            // Every slot gets an empty dictionary and list, so a combination without items yields
            // an empty or null result instead of failing.
            for (int charIndex = 0; charIndex < items.Length; charIndex++)
            {
                items[charIndex] = new Dictionary<string, ItemData>[itemTypes.Length];
                dictionaryKeys[charIndex] = new List<string>[itemTypes.Length];
                for (var itemIndex = 0; itemIndex < items[charIndex].Length; itemIndex++)
                {
                    items[charIndex][itemIndex] = new Dictionary<string, ItemData>();
                    dictionaryKeys[charIndex][itemIndex] = new List<string>();
                }
            }

            if (Settings.Instance != null && Settings.Instance.charCustomizationItems != null)
            {
                var equipmentSettings = Settings.Instance.charCustomizationItems;
                for (int i = 0; i < equipmentSettings.Count; i++)
                {
                    var item = equipmentSettings.GetItem(i);
                    int itemIndex = (int) item.type;

                    // A default Skin must be SkinItemData, otherwise the as cast gives null and
                    // reading specializationName throws. When two default skins share a
                    // specialization, the later one replaces the earlier.
                    if (item.isDefault && item.type == ItemType.Skin)
                    {
                        var skinData = item as SkinItemData;
                        defaultSkins[skinData.specializationName] = skinData;
                    }

                    foreach (CharacterType charType in item.characterTypes)
                    {
                        int characterIndex = (int) charType;
                        // Dictionary.Add throws on a name already added for the same character and
                        // type, so names must be unique there. An item that lists the same
                        // character twice also throws.
                        items[characterIndex][itemIndex].Add(item.name, item);
                        dictionaryKeys[characterIndex][itemIndex].Add(item.name);
                    }
                }
            }
        }

        public static ItemData GetItem(CharacterType charType, ItemType itemType, int index)
        {
            int itemIndex = (int) itemType;
            int characterIndex = (int) charType;
            if (index < 0 || index >= items[characterIndex][itemIndex].Count)
            {
                return null;
            }

            string dicValueKey = dictionaryKeys[characterIndex][itemIndex][index];
            return items[characterIndex][itemIndex][dicValueKey];
        }

        public static int GetItemIndex(CharacterType charType, ItemType itemType, string name)
        {
            if (string.IsNullOrEmpty(name))
                return -1;
            int itemIndex = (int) itemType;
            int characterIndex = (int) charType;
            return dictionaryKeys[characterIndex][itemIndex].IndexOf(name);
        }

        public static SkinItemData GetDefaultSkinForSpecialization(string specialization)
        {
            // The indexer throws KeyNotFoundException for a specialization that has no default
            // skin.
            return defaultSkins[specialization];
        }

        public static ItemData GetDefaultItem(CharacterType charType, ItemType itemType)
        {
            int characterIndex = (int)charType;
            int itemIndex = (int)itemType;

            string prefix = itemType == ItemType.Skin ? "Base" : "Default";
            string charTypeString = itemType == ItemType.Skin ? charType.ToString() : string.Empty;
            string itemTypeString = itemType.ToString();

            // Example: Skin for character X gives "BaseXSkin", while Knife gives "DefaultKnife"
            // for any character.
            string key = string.Format("{0}{1}{2}", prefix, charTypeString, itemTypeString);

            ItemData data;
            // Only this lookup checks items for null, so it returns null before Init. The other
            // lookups need Init to have run.
            if (items != null && items[characterIndex][itemIndex].TryGetValue(key, out data))
            {
                return data;
            }

            return null;
        }

        public static bool GetIsItemUnlocked(CharacterType charType, ItemType itemType, string name,
            VirtualGoodsInfo vGoods)
        {
            bool isDefault;
            return GetIsItemUnlocked(charType, itemType, name, vGoods, out isDefault);
        }

        public static bool GetIsItemUnlocked(CharacterType charType, ItemType itemType, string name,
            VirtualGoodsInfo vGoods, out bool isDefault)
        {
            // An unknown name gives null here, so isDefault is false and the null check further on
            // returns false.
            ItemData item = GetItem(charType, itemType, name);

            isDefault = item != null && item.isDefault;

            return GetIsItemUnlocked(item, vGoods);
        }

        private static bool GetIsItemUnlocked(ItemData item, VirtualGoodsInfo vGoods)
        {
            if(item == null)
                return false;

            if (item.isDefault)
                return true;

            var info = vGoods.GetVirtualGoodInfo(item.name);
            // A non-default item counts as unlocked when the player owns at least one or when its
            // soft currency cost is above zero.
            return info.possessionAmount > 0 || info.softCurrencyCost > 0;
        }

        public static ItemData GetItem(CharacterType charType, ItemType itemType, string name)
        {
            int itemIndex = (int) itemType;
            int characterIndex = (int) charType;
            ItemData data;
            items[characterIndex][itemIndex].TryGetValue(name, out data);
            return data;
        }

        public static int GetCount(CharacterType charType, ItemType itemType)
        {
            return items[(int) charType][(int) itemType].Count;
        }
    }
}
