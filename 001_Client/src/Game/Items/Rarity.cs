using System;

namespace Client.Game.Items
{
    /// <summary>
    /// Item rarity from lowest to highest. Player and Resource follow Legendary and are not colour
    /// tiers.
    /// </summary>
    [Serializable]
    public enum Rarity
    {
        /// <summary>
        /// White.
        /// </summary>
        Common,

        /// <summary>
        /// Green.
        /// </summary>
        Uncommon,

        /// <summary>
        /// Blue.
        /// </summary>
        Rare,

        /// <summary>
        /// Purple.
        /// </summary>
        Epic,

        /// <summary>
        /// Orange.
        /// </summary>
        Legendary,
        Player,
        Resource
    }
}
