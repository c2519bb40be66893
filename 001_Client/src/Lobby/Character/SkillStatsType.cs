/*
 * Skill stat kinds such as added health or armor, damage, radius, reload time and turret values.
 */
using System;

namespace Client.Lobby.Character
{
    [Serializable]
    public enum SkillStatsType
    {
        AddHealth,
        AddArmor,
        Acceleration,
        Damage,
        Duration,
        Energy,
        Radius,
        Range,
        ReloadTime,
        TurretHealth,
        TurretLifetime
    }
}
