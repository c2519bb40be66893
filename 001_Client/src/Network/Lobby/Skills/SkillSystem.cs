/*
 * Builds static Skill registries from the item settings. Init walks every item and sends
 * PassiveSkill data to boosters or passiveSkills by its isBooster flag. It sends consumables
 * flagged as skills to skills. Each entry is keyed by "skill_" plus the item name, with itemId set
 * to the item's index. SetItemKeys later resolves itemId again for the active skills only, by
 * matching names against the item list.
 */
using System.Collections.Generic;

using Client.Lobby;
using Client.MonoBehaviours;
using Client.Game.Items;

using UnityEngine;

namespace Client.Network.Lobby.Skills
{
    public static class SkillSystem
    {
        public class SkillUpgradeInfo
        {
            public int silverCost;
            public int cardsCost;
        }

        public static Dictionary<string, Skill> skills = new Dictionary<string, Skill>();
        public static Dictionary<string, Skill> passiveSkills = new Dictionary<string, Skill>();
        public static Dictionary<string, Skill> boosters = new Dictionary<string, Skill>();

        public static List<SkillUpgradeInfo> skillUpgradeInfo = new List<SkillUpgradeInfo>();
        
        public static void Init()
        {
            var items = Settings.Instance.itemSettings.Items;
            for (int i = 0; i < items.Length; i++)
            {
                // The passive test comes first, so an item that matches it is never tested as a
                // consumable.
                if (items[i].data is PassiveSkill passive)
                {
                    InitSkill(passive, i, SkillType.Passive);
                }
                else if (items[i].data is ConsumableItemData consumable && consumable.Skill)
                {
                    InitSkill(consumable, i, SkillType.Active);
                }
            }
        }

        private static void InitSkill(ItemData itemData, int itemId, SkillType type)
        {
            var skill = new Skill();
            // Entries are stored by indexer, so a later item with the same name replaces the
            // earlier one.
            skill.Code = $"skill_{itemData.name}";
            skill.itemId = itemId;
            skill.type = type;
            skill.itemData = itemData;

            if (type == SkillType.Active)
            {
                skills[skill.Code] = skill;
            }
            else
            {
                // From Init only PassiveSkill data reaches this branch, so the cast yields a
                // non-null value there.
                if ((itemData as PassiveSkill).isBooster)
                {
                    boosters[skill.Code] = skill;
                }
                else
                {
                    passiveSkills[skill.Code] = skill;
                }
            }
        }

        /// <summary>
        /// Each itemId is reset to -1 first, so a skill whose name matches no item keeps -1.
        /// Setting Code from the key refreshes Name before the search, and the first matching index
        /// wins.
        /// </summary>
        public static void SetItemKeys()
        {
            int itemCount = Settings.Instance.itemSettings.Items.Length;
            foreach (KeyValuePair<string, Skill> pair in skills)
            {
                pair.Value.itemId = -1;
                pair.Value.Code = pair.Key;
                for (int i = 0; i < itemCount; ++i)
                {
                    var itemData = Settings.Instance.itemSettings.Items[i].data;
                    var skillName = pair.Value.Name;
                    if (itemData.name == skillName)
                    {
                        pair.Value.itemId = i;
                        break;
                    }
                }
            }
        }
    }
}
