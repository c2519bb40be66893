/*
 * Data holders describing a specialization: its character type, skill effect types, per-level stat
 * arrays and a starting slot count.
 */
using Client.Game;
using Client.Game.Items;

namespace Client.Lobby.Character
{
    public class SpecializationLevelStats
    {
        public int[] stats;
    }
    public class SpecializationDescription
    {
        public string name;
        public CharacterType characterType;
        public SkillEffectType[] skillEffectTypes;
        public SpecializationLevelStats[] specLevelStats;
        public int startSlots;
    }
}
