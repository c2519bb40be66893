using System;

namespace Client.Game.Zone
{
    /// <summary>
    /// Zone kind. Only Danger is hostile.
    /// </summary>
    [Serializable]
    public enum ZoneType
    {
        Danger,

        // Service zones, green for example
        Neutral,
        Safe
    }
}
