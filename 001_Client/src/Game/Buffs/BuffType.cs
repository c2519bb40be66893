/*
 * Byte-backed list of buff kinds, with None at zero and groups marked per character. The trailing
 * Count equals 16, which is the number of members before it, including None.
 */
namespace Client.Game.Buffs
{
    public enum BuffType : byte
    {
        None,
        Bleed,
        Injury,
        Stun,
        Shield,
        Invisibility,
        Berserk,
        Slow,

        // Snake:
        Speed,
        Bloodthirst,

        // Bear:
        DefenceMode,
        Burn,

        // Falcon:
        Drone,

        // Nezhit:
        KneeStateRegen,

        // Finishing related
        FinishingAdrenaline,
        DamageReduction,

        Count
    }
}
