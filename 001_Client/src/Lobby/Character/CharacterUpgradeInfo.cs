/*
 * Holds upgrade configuration tables and answers queries over them. It can find an item with no
 * prerequisites for a character type, look up an item by name, and decide whether a specialization
 * can be unlocked. GetCanUnlockSpec combines these tables with the player's per-character unlocked
 * items and a character level read from virtual goods. The level requirement list is indexed by
 * how many items the character has already unlocked.
 */
using Client.Game;
using Client.Lobby.Skills;
using System.Collections.Generic;
using System.Linq;

namespace Client.Lobby.Character
{
    public class CharacterUpgradeInfo
    {
        public sealed class UpgradeItemRequirements
        {
            public string name;
            public Dictionary<CharacterType, List<string>> requirements = new Dictionary<CharacterType, List<string>>();
        }
        public sealed class UpgradeItemCoords
        {
            public int row;
            public int column;
        }
        public sealed class UpgradeItemCoordDescription
        {
            public string name;
            public Dictionary<CharacterType, UpgradeItemCoords> coords = new Dictionary<CharacterType, UpgradeItemCoords>();
        }
        public sealed class CharacterLevelRequirements
        {
            public List<int> requirements;
        }
        public sealed class SkillUpgradeRequirements
        {
            public Dictionary<string, int> requirements = new Dictionary<string, int>();
        }

        public List<UpgradeItemRequirements> upgradeItems = new List<UpgradeItemRequirements>();
        public Dictionary<string, UpgradeItemCoordDescription> upgradeItemCoords = new Dictionary<string, UpgradeItemCoordDescription>();
        public Dictionary<string, SkillInfo> skillInfo = new Dictionary<string, SkillInfo>();
        public Dictionary<string, SpecializationDescription> specializationDescriptionDict = new Dictionary<string, SpecializationDescription>();
        public Dictionary<CharacterType, CharacterLevelRequirements> characterLevelMap = new Dictionary<CharacterType, CharacterLevelRequirements>();
        public Dictionary<int, SkillUpgradeRequirements> skillUpgradeRequirements = new Dictionary<int, SkillUpgradeRequirements>();

        /// <summary>
        /// Returns the first item, in list order, whose requirement list for this character type
        /// exists and is empty. Items lacking the type or having prerequisites are skipped; returns
        /// null if none match.
        /// </summary>
        public UpgradeItemRequirements GetFirstItemRequirements(CharacterType characterType)
        {
            var items = this.upgradeItems;
            for (int i = 0; i < items.Count; i++)
            {
                UpgradeItemRequirements item = items[i];
                if (!item.requirements.ContainsKey(characterType) || item.requirements[characterType].Count > 0)
                {
                    continue;
                }

                return item;
            }
            return null;
        }

        public UpgradeItemRequirements GetItemRequirements(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                return null;
            }
            // Exact, case-sensitive match on name; null list entries are skipped and the first
            // match wins.
            return this.upgradeItems.FirstOrDefault(item => item != null && itemName.Equals(item.name));
        }

        public bool GetCanUnlockSpec(string name, CharacterType charType, VirtualGoodsInfo virtualGoods, CharactersUpgradeData data)
        {
            SpecializationDescription spec;
            if (!specializationDescriptionDict.TryGetValue(name, out spec))
            {
                return false;
            }

            CharacterUpgradeData charData = data.GetCharacterData(charType);

            int unlockedSpecCount = charData.unlockedItems.Count;

            // The indexer throws KeyNotFoundException when the character type has no level entry.
            List<int> charLevelReq = this.characterLevelMap[charType].requirements;

            // The level is the possession amount of the virtual good named "Character" plus the
            // enum's integer value, so type 2 reads "Character2".
            int charLevel = virtualGoods.GetVirtualGoodInfo("Character" + (int) charType).possessionAmount;
            // The next unlock's level threshold is indexed by the current unlocked count. With 2
            // items unlocked and requirements [1, 5, 10], the character needs level 10. Once the
            // count reaches the list length, no further unlock is allowed.
            if (unlockedSpecCount < charLevelReq.Count && charLevel >= charLevelReq[unlockedSpecCount])
            {
                // Rejects a specialization whose plain name is already among the unlocked items.
                if (charData.unlockedItems.Any(itemName => spec.name.Equals(itemName)))
                {
                    return false;
                }

                // The next item number is one more than the count of unlocked names starting with
                // the dictionary key. With "Spec1" and "Spec2" unlocked, this looks up "Spec3".
                // The count uses the key, while the lookup name is built from spec.name.
                int specItemCount = charData.unlockedItems.Count(s => s.StartsWith(name)) + 1;
                UpgradeItemRequirements reqs = this.GetItemRequirements(spec.name + specItemCount);

                // No requirements entry, or none for this character type, falls through to false;
                // otherwise every listed prerequisite must appear among the unlocked items.
                if (reqs != null && reqs.requirements.ContainsKey(charType))
                {
                    List<string> items = reqs.requirements[charType];
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (!charData.unlockedItems.Any(itemName => itemName != null && itemName.Equals(items[i])))
                        {
                            return false;
                        }
                    }
                
                    return true;
                }
            }

            return false;
        }
    }
}
