/*
 * Per-character upgrade progress: unlocked item names, the chosen specialization, specialization
 * entries and integer skill levels, each keyed by string.
 */
using System.Collections.Generic;

namespace Client.Lobby.Character
{
    public class CharacterUpgradeData
    {
        /// <summary>
        /// No initializer, so this stays null until assigned; GetCanUnlockSpec reads its Count
        /// directly.
        /// </summary>
        public List<string> unlockedItems;
        public string specialization;
        public Dictionary<string, SpecializationEntry> specializationDict = new Dictionary<string, SpecializationEntry>();
        public Dictionary<string, int> skillLevels = new Dictionary<string, int>();
    }

    public class SpecializationEntry
    {
        public string name;
        public string skin;
        public List<string> skills;
    }
}
