/*
 * Keeps a character's skill slots, four until SetSkills replaces the array with one of another
 * length. Equip and unequip calls keep each Skill's isEquipped flag in step and increase Version
 * on every change. HasEmptySlot, EmptySlotsCount and HasSkill cache their answers against Version,
 * and HasSkill also against the item id, so repeated queries skip the scan until the set changes.
 * Skill holds item data and possession counts, which it loads and saves through a MarkerItemsInfo
 * keyed by the hash of its Code.
 */
using Client.Game.Items;
using Client.Lobby;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Client.Network.Lobby.Skills
{
    public class SkillSet
    {
        private Skill[] skills = new Skill[4];
        /// <summary>
        /// A slot outside the array returns null, the same as an empty slot.
        /// </summary>
        public Skill GetSkill(int slotNum)
        {
            if (slotNum < 0 || slotNum >= skills.Length)
            {
                return null;
            }
            return skills[slotNum];
        }

        /// <summary>
        /// A negative slot means the first free slot. A non-negative slot replaces whatever is
        /// there and clears the old occupant's isEquipped flag.
        /// </summary>
        public void SetSkillInSlot(Skill skill, int slot)
        {
            if (slot >= skills.Length)
            {
                Debug.LogWarning($"can't set skill in slot {slot}, max slot = {(skills.Length - 1)}");
                return;
            }
            // With a negative slot and no free slot the call returns before any change, so Version
            // stays the same.
            if (slot < 0 && !HasEmptySlot)
            {
                Debug.LogWarning($"Can't set skill, skill set hasn't empty slots");
                return;
            }
            if (slot > -1)
            {
                if (skills[slot] != null)
                {
                    skills[slot].isEquipped = false;
                }
                skills[slot] = skill;
            }
            else
            {
                // Slots are scanned from index 0. For slots [A, null, B, null] the skill goes into
                // index 1.
                for (int i = 0; i < skills.Length; ++i)
                {
                    if (skills[i] == null)
                    {
                        skills[i] = skill;
                        break;
                    }
                }
            }
            skill.isEquipped = true;
            // Increasing Version makes the cached slot and skill queries scan again on their next
            // read.
            Version++;
        }

        /// <summary>
        /// Matches by Code, not by reference, and clears only the first matching slot. If nothing
        /// matches, Version does not change.
        /// </summary>
        public void UnequipSkill(Skill skill)
        {
            if (skill == null)
            {
                return;
            }
            for (int i = 0; i < skills.Length; i++)
            {
                if (skills[i] != null && skills[i].Code == skill.Code)
                {
                    skill.isEquipped = false;
                    skills[i].isEquipped = false;
                    skills[i] = null;
                    ++Version;
                    return;
                }
            }
        }

        public int Version { get; private set; }

        /// <summary>
        /// Both version caches start at -1 while Version starts at 0, so the first read of
        /// HasEmptySlot or EmptySlotsCount always scans.
        /// </summary>
        private int emptySlotCountVersion = -1;
        private int hasSkillVersion;
        private int hasSkillItemId;
        private int hasSlotVersion = -1;
        private bool hasSkill;
        private bool hasSlot;
        private int emptySlotsCount;

        public bool HasEmptySlot 
        {
            get 
            {
                // Rescans only when Version has moved since the last scan. Otherwise it returns
                // the stored answer.
                if (Version != hasSlotVersion)
                {
                    hasSlot = false;
                    hasSlotVersion = Version;
                    for (int i = 0; i < skills.Length; i++)
                    {
                        if (skills[i] == null)
                        {
                            hasSlot = true;
                            break;
                        }
                    }
                }
                return hasSlot;
            }
        }

        public int SlotsCount 
        { 
            get 
            { 
                return skills.Length; 
            }
        }

        public int EmptySlotsCount
        {
            get
            {
                // Counts null slots once per Version. For [A, null, B, null] the count is 2.
                if (emptySlotCountVersion != Version)
                {
                    emptySlotCountVersion = Version;
                    emptySlotsCount = 0;
                    for (int i = 0; i < skills.Length; i++)
                    {
                        if (skills[i] == null)
                        {
                            emptySlotsCount++;
                        }
                    }
                }
                return emptySlotsCount;
            }
        }

        /// <summary>
        /// Clears isEquipped on every current occupant before copying. The array is reallocated
        /// only when the length differs. Non-null entries in the new array are marked equipped.
        /// </summary>
        public void SetSkills(Skill[] newSkills)
        {
            for (int i = 0; i < skills.Length; i++)
            {
                if (skills[i] != null) { skills[i].isEquipped = false; }
            }
            if (newSkills.Length != skills.Length)
            {
                skills = new Skill[newSkills.Length];
            }
            for (int i = 0; i < newSkills.Length; i++)
            {
                skills[i] = newSkills[i];
                if (skills[i] != null) { skills[i].isEquipped = true; }
            }
            emptySlotsCount = -1;
            Version++;
        }

        /// <summary>
        /// Returns a new array, so callers can change it without touching the slots. The Skill
        /// objects in it are the same instances.
        /// </summary>
        public Skill[] GetSkills()
        {
            Skill[] result = new Skill[skills.Length];
            skills.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Compares by itemId. A scan is reused only while both Version and the queried item id
        /// equal those of the last scan.
        /// </summary>
        public bool HasSkill(Skill skill)
        {
            if (Version != hasSkillVersion || (skill != null && skill.itemId != hasSkillItemId))
            {
                hasSkill = false;
                hasSkillVersion = Version;
                hasSkillItemId = skill != null ? skill.itemId : -1;
                foreach (Skill equipSkill in skills)
                {
                    if (equipSkill != null && equipSkill.itemId == skill.itemId)
                    {
                        hasSkill = true;
                        break;
                    }
                }
            }
            return hasSkill;
        }

        /// <summary>
        /// Each entry is written as separator, space, name. Names "a" and an empty slot give " a,
        /// empty", with a leading space.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            if (skills == null)
            {
                return "null, null, null";
            }

            for (int i = 0; i < skills.Length; ++i)
            {
                Skill skill = skills[i];
                string name = skill == null ? "empty" : skill.Name;
                string separator = i == 0 ? string.Empty : ",";
                result = string.Format("{0}{1} {2}", result, separator, name);
            }

            return result;
        }
    }

    public class Skill
    {
        /// <summary>
        /// Stores possession counts under the Skills category, keyed by the hash of Code.
        /// </summary>
        private MarkerItemsInfo saver = new MarkerItemsInfo(MarkerItemsInfo.Category.Skills);
        public string Name { get; private set; } = string.Empty;
        public SkillType type;
        public bool isEquipped;
        public int count;
        public int itemId;
        public int cost;
        public ItemData itemData;

        private IMarkerItemInfo possessionInfo;
        private string code;

        /// <summary>
        /// Loads on first use and keeps the result until SavePossessionInfo reloads it.
        /// </summary>
        public IMarkerItemInfo GetPossessionInfo()
        {
            if (possessionInfo == null)
                possessionInfo = saver.Load(Code.GetHashCode());
            return possessionInfo;
        }

        /// <summary>
        /// Skips the save when curCount equals the stored last count, or equals the current count
        /// while overriteLastCount is false. With current 3 and last 5, curCount 3 or 5 is skipped
        /// and 4 is saved. After a save the cache is reloaded.
        /// </summary>
        public void SavePossessionInfo(int curCount, bool overriteLastCount)
        {
            var info = GetPossessionInfo();
            float saved = info.CurrentCount, saved2 = info.LastCount;
            if ((saved == curCount && !overriteLastCount) || saved2 == curCount)
            {
                return;
            }
            saver.Save(Code.GetHashCode(), curCount, overriteLastCount);
            possessionInfo = saver.Load(Code.GetHashCode());
        }

        public void SetOwnerProfileId(string profileId)
        {
            saver.SetProfileId(profileId);
        }

        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
                // Drops the first six characters, the length of "skill_", so "skill_dash" gives
                // Name "dash". A value shorter than six characters throws.
                Name = value.Substring($"skill_".Length);
            }
        }
    }
}
