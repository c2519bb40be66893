/*
 * Item asset extending ItemData with skill, range, damage and timing values.
 */
using UnityEngine;

namespace Client.Game.Items
{
    [CreateAssetMenu(fileName = "ItemModifier", menuName = "ItemModifier", order = 3)]
    public class ItemModifier : ItemData
    {
        public string skill;
        public float range;
        public float damage;
        public float relativeDamage;
        public float buffTime;
        public float critChance;
        public float cooldown;

        /// <summary>
        /// HideInInspector only hides the field; being public, item is still serialized with the
        /// asset.
        /// </summary>
        [HideInInspector] 
        public int item;
    }
}
