/*
 * Weapon categories for choosing a finishing animation, with Unique at zero.
 */
using System;

namespace Client.Game
{
    [Serializable]
    public enum FinishingAnimWeapon
    {
        Unique,
        Rifle,
        Minigun,
        Pistol,
        Uzi
    }
}
