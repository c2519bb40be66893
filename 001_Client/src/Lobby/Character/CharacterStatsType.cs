/*
 * Character stat kinds: health, armor, speed and energy.
 */
using System;

namespace Client.Lobby.Character
{
    [Serializable]
    public enum CharacterStatsType
    {
        Health,
        Armor,
        Speed,
        Energy
    }
}
