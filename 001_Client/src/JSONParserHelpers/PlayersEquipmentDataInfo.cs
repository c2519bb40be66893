/*
 * Serializable array of player item records, each holding player and item ids, a slot, an item
 * name and an integer isEquipped flag.
 */
using System;

namespace Client.JSONParserHelpers
{
    [Serializable]
    public struct PlayersEquipmentDataInfo
    {
        public PlayersEquipmentInfo[] itemsData;

        [Serializable]
        public struct PlayersEquipmentInfo
        {
            public int playerId;
            public int itemId;
            public int slot;
            public string itemName;
            public int isEquipped;
        }
    }
}
