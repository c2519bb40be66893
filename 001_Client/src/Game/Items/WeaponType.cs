/*
 * Weapon kinds, with Machete as the default zero value.
 */
using System;

namespace Client.Game.Items
{
    [Serializable]
    public enum WeaponType
    {
        Machete,
        Pistol,
        Rifle,
        SniperRifle,
        Minigun,
        DoubleGun
    }
}
