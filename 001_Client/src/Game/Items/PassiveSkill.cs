/*
 * Item asset for a passive skill: a Condition paired with an Action, plus an amount, a local buff
 * type, a cooldown and a booster flag.
 */
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game.Items
{
    [CreateAssetMenu(fileName = "PassiveSkill", menuName = "PassiveSkill", order = 3)]
    public class PassiveSkill : ItemData
    {
        /// <summary>
        /// Unity stores enum fields in assets by their integer value, so inserting or reordering
        /// members in these enums changes what saved assets mean.
        /// </summary>
        public enum Condition
        {
            Always,
            Kill,
            HealthDecreasedBy10Percent,
            HealthDecreasedBy70Percent,
            Pickup,
            InBush,
            Heal,
            AbilityHit,
            Hit,
            RifleEquip
        }

        public enum Action
        {
            None,
            AddArmor,
            RestoreHealth,
            Regeneration,
            Evolve,
            IncreaseHealingEffect,
            DeathMark,
            ReturnDamage
        }
        
        public PassiveSkill.Condition condition;
        public LocalBuffType localBuffType;
        public PassiveSkill.Action action;
        public int amount;
        public float Cooldown;
        public bool isBooster;
    }
}
