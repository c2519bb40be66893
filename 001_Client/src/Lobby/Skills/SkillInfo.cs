/*
 * Describes a skill by name, rarity and effect type, and offers two static helpers. One checks
 * whether a skill can rise one level given the player's goods, and the other builds a skill's
 * display stats at a level. The stats are read from item data registered in SkillSystem, picked by
 * the prefix of the skill name.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Game.Items;
using Client.Lobby.Character;
using Client.Network.Lobby.Skills;
using UnityEngine;

namespace Client.Lobby.Skills
{
    using System;
    
    public class SkillInfo : IEquatable<SkillInfo>
    {
        public SkillInfo(string name, Rarity rarity, SkillEffectType slot)
        {
            Name = name;
            Rarity = rarity;
            Type = slot;
        }

        public string Name { get; }

        /// <summary>
        /// Adds the prefix that GetStatsList matches on, so "Dash" becomes "skill_Dash".
        /// </summary>
        public string FullName => "skill_" + Name;

        public Rarity Rarity { get; }

        public SkillEffectType Type { get; }


        public bool Equals(SkillInfo other)
        {
            // Two skills are equal when type, rarity and name all match, and null is never equal.
            return other != null && Type == other.Type && Rarity == other.Rarity && Name == other.Name;
        }

        public static bool CanUpgrade(string skillName, CharacterUpgradeInfo upgradeInfo, CharacterUpgradeData upgradeData, VirtualGoodsInfo vGoodsInfo)
        {
            var skillsLevel = upgradeData.skillLevels;
            // A skill with no stored level counts as level 1.
            int currentLevel = 1;
            if (skillsLevel.ContainsKey(skillName))
                currentLevel = skillsLevel[skillName];

            // A skill at level 5 or above cannot be upgraded further.
            if (currentLevel >= 5)
                return false;

            bool canBeUpgradeCounter = true;
            // With no requirement entry for the next level the result stays true. Otherwise every
            // required good must be owned in at least the required amount, so at level 2, needing
            // 10 of a good for level 3 while owning 7 gives false.
            if (upgradeInfo.skillUpgradeRequirements.ContainsKey(currentLevel + 1))
            {
                foreach (var req in upgradeInfo.skillUpgradeRequirements[currentLevel + 1].requirements)
                {
                    var vGoodInfo = vGoodsInfo.GetVirtualGoodInfo(req.Key);
                    int count = 0;
                    // A good that is not initialized counts as owned zero times.
                    if (vGoodInfo.initialized)
                        count = vGoodInfo.possessionAmount;
                    canBeUpgradeCounter &= (count >= req.Value);
                }
            }

            return canBeUpgradeCounter;
        }

        public static Dictionary<SkillStatsType, float> GetStatsList(string unitName, int level = 0)
        {
            // Levels 0 and 1 use the base name, and higher levels append the number. "skill_Dash"
            // at level 3 becomes "skill_Dash3", which must then exist in SkillSystem.
            if (level > 1)
            {
                unitName = unitName + level;
            }

            var unit = new Dictionary<SkillStatsType, float>();

            // The branch is picked by name prefix, and a name matching none returns an empty
            // dictionary. Each lookup throws if the name is not registered, and the as cast gives
            // null, then a NullReferenceException, if the data is of another type.
            if (unitName.StartsWith("skill_Sprint"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                // Scaled by 100, so a buffAmount of 0.25 is shown as 25. Duration is period times
                // ticks, so 0.5 and 6 give 3.
                unit[SkillStatsType.Acceleration] = (item.buffAmount * 100);
                unit[SkillStatsType.Duration] = (item.buffPeriod * item.buffTicks);
            }
            else if (unitName.StartsWith("skill_Shield"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.AddArmor] = (item.buffAmount);
                unit[SkillStatsType.Duration] = (item.buffPeriod * item.buffTicks);
            }
            else if (unitName.StartsWith("skill_Medic"))
            {
                // Passive skills come from SkillSystem.passiveSkills rather than skills, and they
                // report only an amount.
                var item = SkillSystem.passiveSkills[unitName].itemData as PassiveSkill;
                unit[SkillStatsType.AddHealth] = (item.amount);
            }
            else if (unitName.StartsWith("skill_Dash"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                // Range is projectile speed times time, so 20 and 0.25 give 5.
                unit[SkillStatsType.Range] = (item.ProjectileSpeed * item.Time);
                unit[SkillStatsType.Duration] = (item.buffPeriod * item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_Vampire"))
            {
                var item = SkillSystem.passiveSkills[unitName].itemData as PassiveSkill;
                unit[SkillStatsType.AddHealth] = (item.amount);
            }
            else if (unitName.StartsWith("skill_Turret"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.TurretHealth] = (item.buffAmount);
                // First throws InvalidOperationException when no attribute of that type exists, so
                // turret and drone data must list both bullet damage and weapon range.
                unit[SkillStatsType.Damage] = (item.baseAttributeValues.First(a => a.attributeType == Game.Attributes.AttributeType.WeaponBulletDamage).value);
                unit[SkillStatsType.Radius] = (item.baseAttributeValues.First(a => a.attributeType == Game.Attributes.AttributeType.WeaponRange).value);
                unit[SkillStatsType.TurretLifetime] = (item.EffectDuration);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_Drone"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.Damage] = (item.baseAttributeValues.First(a => a.attributeType == Game.Attributes.AttributeType.WeaponBulletDamage).value);
                unit[SkillStatsType.Radius] = (item.baseAttributeValues.First(a => a.attributeType == Game.Attributes.AttributeType.WeaponRange).value);
                unit[SkillStatsType.Duration] = (item.buffPeriod * item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_Berserk"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.Damage] = (item.buffAmount);
                unit[SkillStatsType.Duration] = (item.buffPeriod * item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_ExtraHealth"))
            {
                var item = SkillSystem.passiveSkills[unitName].itemData as PassiveSkill;
                // Uses the absolute MaxHealth modifier rather than amount.
                unit[SkillStatsType.AddHealth] = (item.absoluteModifiers.First(a => a.attributeType == Game.Attributes.AttributeType.MaxHealth).value);
            }
            else if (unitName.StartsWith("skill_Stomp"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.Radius] = item.EffectRadius;
                unit[SkillStatsType.Duration] = (item.buffPeriod*item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_Boulder"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                // Range comes from ReachDistance here, not from speed times time.
                unit[SkillStatsType.Range] = item.ReachDistance;
                unit[SkillStatsType.Radius] = item.EffectRadius;
                unit[SkillStatsType.Duration] = (item.buffPeriod * item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_Bow"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.Range] = item.ReachDistance;
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
                unit[SkillStatsType.Duration] = (item.buffPeriod*item.buffTicks);
            }
            else if (unitName.StartsWith("skill_Trap"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                // Trap and Invisibility report only duration and reload time.
                unit[SkillStatsType.Duration] = (item.buffPeriod*item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }
            else if (unitName.StartsWith("skill_Invisibility"))
            {
                var item = SkillSystem.skills[unitName].itemData as ConsumableItemData;
                unit[SkillStatsType.Duration] = (item.buffPeriod*item.buffTicks);
                unit[SkillStatsType.ReloadTime] = (item.Cooldown);
            }

            return unit;
        }
    }
}
