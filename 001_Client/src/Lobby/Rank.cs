/*
 * Rank tiers Bronze, Silver and Gold, numbered 0 to 2.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public enum Rank
    {
        Bronze,
        Silver,
        Gold
    }
}
