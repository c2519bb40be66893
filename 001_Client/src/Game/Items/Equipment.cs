/*
 * Tracks which item id sits in each equipment slot and keeps itemHash, a packed integer form of
 * the same data. Changes made through EquipItem, EquipSecondaryWeapon or UnequipItem rebuild the
 * hash from the dictionary, UnequipAll resets it to 0, and EquipFromHash rebuilds the dictionary
 * from a hash, so the two forms stay in step. Item ids index Settings.Instance.itemSettings.Items,
 * which supplies each item's slot and the data that AddModifiers feeds into an attributes
 * container.
 */
using System.Collections.Generic;
using Client.Game.Attributes;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Items
{
    public class Equipment
    {
        /// <summary>
        /// Compares slots by equality and hashes them by their integer value, for the collection
        /// dictionary.
        /// </summary>
        private struct SlotTypeComparer : IEqualityComparer<EquipmentSlotType>
        {
            public bool Equals(EquipmentSlotType x, EquipmentSlotType y)
            {
                return x == y;
            }

            public int GetHashCode(EquipmentSlotType obj)
            {
                return (int) obj;
            }
        }

        public Dictionary<EquipmentSlotType, int> collection =
            new Dictionary<EquipmentSlotType, int>(new SlotTypeComparer());

        public int itemHash;

        /// <summary>
        /// Returns -1 when the slot is empty, so callers test for id &gt;= 0 instead of handling a
        /// missing key.
        /// </summary>
        public int PeekItem(EquipmentSlotType slot)
        {
            if (collection.TryGetValue(slot, out var id))
            {
                return id;
            }

            return -1;
        }

        /// <summary>
        /// Only the three listed slot types map to an equipment slot; every other type yields None.
        /// </summary>
        public static EquipmentSlotType GetEquipmentSlotType(SlotType type)
        {
            switch (type)
            {
                case SlotType.PrimaryWeapon:
                    return EquipmentSlotType.PrimaryWeapon;
                case SlotType.MeleeWeapon:
                    return EquipmentSlotType.MeleeWeapon;
                case SlotType.Drone:
                    return EquipmentSlotType.Drone;
                default:
                    return EquipmentSlotType.None;
            }
        }

        public void EquipItem(int itemId, EquipmentSlotType equipmentSlotType = EquipmentSlotType.None)
        {
            // An explicit slot wins over the item's own slot data, so any id can be put into any
            // slot this way.
            if (equipmentSlotType != EquipmentSlotType.None)
            {
                collection[equipmentSlotType] = itemId;
            }
            else
            {
                var item = Settings.Instance.itemSettings.Items[itemId];
                var slotType = item.data.slot;
                // Non-equipable items leave both the collection and itemHash untouched.
                if (slotType == SlotType.NonEquipable)
                {
                    return;
                }

                // A slot type outside GetEquipmentSlotType's mapping lands under None, which
                // CalculateHash leaves out of itemHash.
                var slot = GetEquipmentSlotType(slotType);
                collection[slot] = itemId;
            }

            CalculateHash();
        }

        public void EquipSecondaryWeapon(int itemId)
        {
            var item = Settings.Instance.itemSettings.Items[itemId];
            // Only items whose data slot is PrimaryWeapon are accepted as the secondary weapon;
            // anything else is logged and ignored.
            if (item.data.slot != SlotType.PrimaryWeapon)
            {
                Debug.LogError("Trying to equip not a weapon in secondary weapon slot: " + item.data.name);
                return;
            }

            collection[EquipmentSlotType.SecondaryWeapon] = itemId;
            CalculateHash();
        }

        public void UnequipItem(EquipmentSlotType slot)
        {
            collection.Remove(slot);
            CalculateHash();
        }

        public void UnequipAll()
        {
            collection.Clear();
            // Setting 0 directly matches what CalculateHash gives for an empty collection.
            itemHash = 0;
        }

        public void EquipFromHash(int hash)
        {
            collection.Clear();
            itemHash = hash;

            // Reads four 8-bit fields, one per slot value 0 to 3; a field of 0 means empty and any
            // other value holds the item id plus one, so a field of 6 restores item 5.
            for (var i = 0; i < 4; i++)
            {
                var itemId = (itemHash >> (i * 8)) & 255;
                if (itemId > 0)
                {
                    itemId -= 1;
                    collection[(EquipmentSlotType) i] = itemId;
                }
            }
        }

        internal void AddModifiers(AttributesContainer attributes, bool isMelee = false)
        {
            foreach (var item in collection)
            {
                // Drone and secondary weapon slots never add modifiers, nor do negative ids.
                if (item.Key != EquipmentSlotType.Drone &&
                    item.Key != EquipmentSlotType.SecondaryWeapon &&
                    item.Value >= 0)
                {
                    // Ranged mode skips the melee weapon only when a primary weapon is equipped,
                    // and melee mode skips the primary weapon, so with both equipped only the
                    // weapon matching the mode contributes.
                    if (isMelee == false)
                    {
                        if (item.Key == EquipmentSlotType.MeleeWeapon && PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0)
                            continue;
                    }
                    else
                    {
                        if (item.Key == EquipmentSlotType.PrimaryWeapon)
                            continue;
                    }

                    var itemData = Settings.Instance.itemSettings.Items[item.Value].data;
                    attributes.AddModifiers(itemData, 1f);
                }
            }
        }

        /// <summary>
        /// Packs slot n into bits n*8 to n*8+7 as id plus one; item 5 in a slot whose value is 1
        /// adds 6 &lt;&lt; 8 = 1536. EquipFromHash reads it back only for ids 0 to 254 and slot
        /// values 0 to 3.
        /// </summary>
        private void CalculateHash()
        {
            itemHash = 0;
            foreach (var slot in collection)
            {
                if (slot.Key != EquipmentSlotType.None)
                {
                    itemHash |= (slot.Value + 1) << ((int) slot.Key * 8);
                }
            }
        }
    }
}
