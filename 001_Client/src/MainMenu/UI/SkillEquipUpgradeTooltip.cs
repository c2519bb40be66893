/*
 * Fills a tooltip with two icon rows for one specialization: empty slots that have a matching
 * unlocked, unequipped skill, and equipped skills that can be upgraded. It derives the slot count
 * and the effect type of each slot from the upgrade info, then walks the slots in order, filling
 * the next free SkillN child of the matching row. Afterwards it hides the unused children among
 * each row's four and hides any row with nothing to show.
 */
namespace Client.MainMenu.UI
{
    using Lobby.Character;
    using Lobby.Skills;
    using Lobby;
    using Game.Items;
    using UnityEngine;
    using UnityEngine.UI;
    using System.Linq;
    using System.Collections.Generic;
    using Network.Lobby.Skills;
    using Client.UI;

    internal class SkillEquipUpgradeTooltip : MonoBehaviour
    {
        [SerializeField]
        private GameObject skillEquipObject;
        [SerializeField]
        private GameObject skillUpgradeObject;

        public void SetSkillInfo(string specialization, CharacterUpgradeInfo upgradeInfo, CharacterUpgradeData upgradeData, VirtualGoodsInfo vGoodsInfo)
        {
            // With no unlocked entry that starts with the specialization name, both rows are
            // hidden and nothing else is read.
            if (upgradeData.unlockedItems.Count(s => s.StartsWith(specialization)) <= 0)
            {
                skillEquipObject.SetActive(false);
                skillUpgradeObject.SetActive(false);
                return;
            }
            // The first matching unlocked entry adds no slot; for example, 2 start slots and 3
            // matching entries give 2 + 2 = 4 slots.
            int specializationUnlockSlots = Mathf.Max(0,
                upgradeData.unlockedItems.Count(s => s.StartsWith(specialization)) - 1);
            int slotCount = upgradeInfo.specializationDescriptionDict[specialization].startSlots + specializationUnlockSlots;
            SkillEffectType[] slotsType = upgradeInfo.specializationDescriptionDict[specialization].skillEffectTypes;
            List<string> equipped = new List<string>();
            // A specialization with no entry in the data counts as having every slot empty.
            if (upgradeData.specializationDict.ContainsKey(specialization))
            {
                equipped = upgradeData.specializationDict[specialization].skills;
            }
            int active = 0;
            int upgradeable = 0;
            for (int i = 0; i < slotCount; ++i)
            {
                // A slot is empty when the equipped list is too short to reach it or holds a null
                // or empty name there.
                if (equipped.Count <= i || string.IsNullOrEmpty(equipped[i]))
                {
                    bool skillPresent = false;
                    foreach (string item in upgradeData.unlockedItems)
                    {
                        // Candidates are unlocked, unequipped items with the skill_ prefix. An
                        // active skill whose effect type differs from the slot's moves on without
                        // checking the passive table; otherwise a type match in either table is
                        // enough.
                        if (!equipped.Contains(item) && item.StartsWith("skill_"))
                        {
                            if (SkillSystem.skills.ContainsKey(item))
                            {
                                if (SkillSystem.skills[item].itemData.skillEffectType != slotsType[i])
                                {
                                    continue;
                                }
                                skillPresent = true;
                                break;
                            }
                            if (SkillSystem.passiveSkills.ContainsKey(item) &&
                                SkillSystem.passiveSkills[item].itemData.skillEffectType == slotsType[i])
                            {
                                skillPresent = true;
                                break;
                            }
                        }
                    }
                    if (skillPresent)
                    {
                        // Pre-increment makes child names 1-based, so the first hit fills Skill1;
                        // the icon shows the slot's effect type, not the skill.
                        var image = skillEquipObject.FindChildComponent<Image>("Skill" + ++active);
                        image.sprite = Resources.Load<Sprite>("UI/SkillSlots/" + slotsType[i]);
                        image.gameObject.SetActive(true);
                    }
                }
                else if (SkillInfo.CanUpgrade(equipped[i], upgradeInfo, upgradeData, vGoodsInfo))
                {
                    var image = skillUpgradeObject.FindChildComponent<Image>("Skill" + ++upgradeable + "/Icon");
                    // Drops the first six characters, the length of the skill_ prefix, to get the
                    // consumable icon name.
                    image.sprite = Resources.Load<Sprite>("Sprites/Items/Consumables/" + equipped[i].Substring(6));
                    image.transform.parent.gameObject.SetActive(true);
                    string backName = "item_back_blue";
                    // The background colour follows the slot's effect type and is blue for any
                    // type not listed.
                    switch (slotsType[i])
                    {
                        case SkillEffectType.Damage:
                            backName = "item_back_red";
                            break;
                        case SkillEffectType.Control:
                            backName = "item_back_purple";
                            break;
                        case SkillEffectType.Movement:
                            backName = "item_back_yellow";
                            break;
                        case SkillEffectType.Support:
                            backName = "item_back_green";
                            break;
                        case SkillEffectType.Passive:
                            backName = "item_back_grey";
                            break;
                    }
                    image.transform.parent.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/CharacterCustomization/" + backName);
                }
            }
            if (active > 0)
            {
                skillEquipObject.SetActive(true);
                // Hides the children after the last filled one; for example, active = 1 hides
                // Skill2 to Skill4, since each row is taken to have four children.
                for (int i = active; i < 4; ++i)
                {
                    skillEquipObject.transform.Find("Skill" + (i + 1)).gameObject.SetActive(false);
                }
            }
            else
            {
                skillEquipObject.SetActive(false);
            }
            if (upgradeable > 0)
            {
                skillUpgradeObject.SetActive(true);
                for (int i = upgradeable; i < 4; ++i)
                {
                    skillUpgradeObject.transform.Find("Skill" + (i + 1)).gameObject.SetActive(false);
                }
            }
            else
            {
                skillUpgradeObject.SetActive(false);
            }
        }
    }
}
