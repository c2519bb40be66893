/*
 * Serializable loot container. Each entry carries position and rotation as float arrays, owner and
 * instance ids, a name and a slot.
 */
using System;

namespace Client.JSONParserHelpers
{
    [Serializable]
    public struct LootDataInfo
    {
        public LootInfo[] lootData;

        [Serializable]
        public struct LootInfo
        {
            public float[] position;
            public float[] rotation;
            public int ownerId;
            public int instanceId;
            public string name;
            public int slot;
        }
    }
}
