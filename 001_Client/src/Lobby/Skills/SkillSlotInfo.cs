/*
 * Holds the state of one skill slot: its index, its effect type, and the skill placed in it with
 * that skill's level and upgrade flag. Also maps each effect type to a slot color.
 */
using Client.Game.Items;
using UnityEngine;

namespace Client.Lobby.Skills
{
    public class SkillSlotInfo
    {
        private SkillEffectType type;
        private int slotIndex;
        private int level;
        private bool hasUpgrade;
        private SkillInfo skill;

        public void SetIndex(int index)
        {
            slotIndex = index;
        }

        public void SetSkill(SkillInfo skill, int level, bool hasUpgrade)
        {
            // Skill, level and upgrade flag are set together so they describe the same skill,
            // while the slot's type and index are set separately.
            this.skill = skill;
            this.level = level;
            this.hasUpgrade = hasUpgrade;
        }

        public int GetIndex()
        {
            return slotIndex;
        }

        public SkillEffectType GetSlotType()
        {
            return type;
        }

        public void SetType(SkillEffectType slotType)
        {
            this.type = slotType;
        }

        public SkillInfo GetSkill()
        {
            return skill;
        }

        public int GetSkillLevel()
        {
            return level;
        }

        public bool HasUpgrade()
        {
            return hasUpgrade;
        }
    }

    public static class SkillSlotColor
    {
        public static Color32 Get(SkillEffectType type)
        {
            switch (type)
            {
                case SkillEffectType.Damage:
                    // Color converts implicitly to Color32, so channels in the 0–1 range become
                    // 0–255.
                    return Color.red;
                case SkillEffectType.Control:
                    return Color.yellow;
                case SkillEffectType.Defence:
                    return Color.blue;
                case SkillEffectType.Movement:
                    return Color.cyan;
                case SkillEffectType.Support:
                    return Color.green;
                default:
                    // Any other type gives fully transparent Color.clear.
                    return Color.clear;
            }
        }
    }
}
