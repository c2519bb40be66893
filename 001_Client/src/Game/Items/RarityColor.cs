/*
 * Maps item rarity to a display colour. Both methods share the same values for the first five
 * rarities; GetForWeaponImage has no Resource case, so there Resource falls to the default, the
 * same value as Common, as does any rarity missing from either switch.
 */
using UnityEngine;

namespace Client.Game.Items
{
    public static class RarityColor
    {
        /// <summary>
        /// Color32 takes red, green, blue and alpha bytes; every entry here uses full alpha.
        /// </summary>
        public static Color32 Get(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Common: return new Color32(0xff, 0xff, 0xff, 0xff);
                case Rarity.Uncommon: return new Color32(0x08, 0xd2, 0x00, 0xff);
                case Rarity.Rare: return new Color32(0x67, 0xa7, 0xff, 0xff);
                case Rarity.Epic: return new Color32(0xc3, 0x72, 0xff, 0xff);
                case Rarity.Legendary: return new Color32(0x87, 0x00, 0xff, 0xff);
                case Rarity.Resource: return new Color32(0xff, 0xae, 0x00, 0xff);
                default : return new Color32(0xff, 0xff, 0xff, 0xff);
            }
        }
        
        public static Color32 GetForWeaponImage(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Common: return new Color32(0xff, 0xff, 0xff, 0xff);
                case Rarity.Uncommon: return new Color32(0x08, 0xd2, 0x00, 0xff);
                case Rarity.Rare: return new Color32(0x67, 0xa7, 0xff, 0xff);
                case Rarity.Epic: return new Color32(0xc3, 0x72, 0xff, 0xff);
                case Rarity.Legendary: return new Color32(0x87, 0x00, 0xff, 0xff);
                default : return new Color32(0xff, 0xff, 0xff, 0xff);
            }
        }
    }
}
