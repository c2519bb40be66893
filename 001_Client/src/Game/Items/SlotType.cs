namespace Client.Game.Items
{
    /// <summary>
    /// Inventory slot kinds. NonEquipable items never go into a slot.
    /// </summary>
    public enum SlotType
    {
        Armor,
        PrimaryWeapon,

        /// <summary>
        /// Grenades, slow down.
        /// </summary>
        Consumables,
        MeleeWeapon,

        /// <summary>
        /// Scan, hp gush.
        /// </summary>
        PassiveConsumables,
        Drone,
        NonEquipable
    }
}
