/*
 * Inspector asset for armor items, adding an armor amount to the base item fields.
 */
using UnityEngine;

namespace Client.Game.Items
{
    [CreateAssetMenu(fileName = "Armor", menuName = "Armor", order = 3)]
    public class ArmorItemData : ItemData
    {
        [Range(0f, 300f)]
        public int armorAmount;
    }
}
