/*
 * Decides whether an avatar may pick up an item, given its inventory as a map from item id to
 * count. Negative ids and ids with no settings entry are refused. Only items in the consumables
 * slot are limited: taking one is allowed as soon as a nonzero entry for the same id is met, and
 * refused once three other non-skill consumables with a nonzero count have been counted.
 */
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;

namespace Client.Game
{
    internal class AvatarPickUpChecker
    {
        public int ConsumableSlotsCount { get; set; } = 3;

        public AvatarPickUpChecker() {}

        public bool GetCanPickUp(int itemId, Dictionary<int, int> avatarInventory)
        {
            if (itemId < 0)
                return false;

            var targetItem = Settings.Instance.itemSettings.GetItem(itemId);
            if (!targetItem)
                return false;

            if (targetItem.slot == SlotType.Consumables)
            {
                int consumablesCount = 0;

                // Entries with a zero count are skipped, so they neither match the item nor take a
                // slot. Example: with nonzero entries for three non-skill consumables 5, 7 and 9,
                // item 11 gets false when the count reaches 3.
                foreach (var pair in avatarInventory)
                {
                    if (pair.Value == 0)
                        continue;

                    if (pair.Key == itemId)
                        return true;

                    var item = Settings.Instance.itemSettings.GetItem(pair.Key);

                    var consumable = item as ConsumableItemData;
                    if (consumable == null || consumable.Skill)
                        continue;

                    if (item.slot == SlotType.Consumables)
                        ++consumablesCount;

                    if (consumablesCount == 3)
                        return false;
                }
            }

            return true;
        }
    }
}
