/*
 * Game zone kinds, with None as the default zero value.
 */
using System;

namespace Client.Game
{
    [Serializable]
    public enum GameZoneType
    {
        None,
        MilitaryBase,
        OldCity
    }
}
