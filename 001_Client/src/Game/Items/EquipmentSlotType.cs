/*
 * Equipment slot kinds; None is last, so its value is 4 rather than 0.
 */
using System;

namespace Client.Game.Items
{
    [Serializable]
    public enum EquipmentSlotType
    {
        PrimaryWeapon,
        MeleeWeapon,
        Drone,
        SecondaryWeapon,
        None
    }
}
