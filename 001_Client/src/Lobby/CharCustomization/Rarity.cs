/*
 * Customization rarities named by color, numbered from Gray at 0 to Purple at 3.
 */
using System;

namespace Client.Lobby.CharCustomization
{
    [Serializable]
    public enum Rarity
    {
        Gray,
        Green,
        Blue,
        Purple
    }
}
