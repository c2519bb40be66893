/*
 * Customization item kinds: knife, place of death, parachute and skin.
 */
using System;

namespace Client.Lobby.CharCustomization
{
    [Serializable]
    public enum ItemType
    {
        Knife,
        PlaceOfDeath,
        Parachute,
        Skin
    }
}
