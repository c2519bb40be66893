/*
 * Menu button themes, ranging from messages and shop to craft and friends.
 */
using System;

namespace Client.MainMenu.UI
{
    [Serializable]
    public enum ButtonTheme
    {
        Messages,
        Shop,
        Characters,
        Achievements,
        Tasks,
        WorldMap,
        Craft,
        Friends
    }
}
