using System;
using System.Collections.Generic;
using Client.MonoBehaviours;

namespace Client.Game.Items
{
    /// <summary>
    /// Maps item names from Settings.Instance.itemSettings.Items to their array index, which serves
    /// as the item id. Any name not found leaves its id at 0, the same as the first item's id.
    /// </summary>
    internal class ItemManager
    {
        internal int GrenadeItemId { get; private set; }
        internal int MedkitItemId { get; private set; }
        internal int MolotovItemId { get; private set; }
        internal int MineItemId { get; private set; }
        internal int RocketItemId { get; private set; }
        internal int ChestMineItemId { get; private set; }
        internal int MediumArmorItemId { get; private set; }
        internal int RollItemId { get; private set; }
        internal int DashItemId { get; private set; }
        internal int BarrageFireItemId { get; private set; }
        internal int BowItemId { get; private set; }
        internal int TurretItemId { get; private set; }
        internal int StompItemId { get; private set; }
        internal int ShieldItemId { get; private set; }
        internal int InvisibilityItemId { get; private set; }
        internal int BerserkItemId { get; private set; }
        internal int ShotItemId { get; private set; }
        internal int TrapItemId { get; private set; }
        internal int BoulderItemId { get; private set; }
        internal int DamageReductionItemId { get; private set; }
        internal int AnomalyItemId { get; private set; }
        internal int PartItemId { get; private set; }

        internal readonly int knifeItemId;
        internal readonly int assaultRifleItemId;
        internal readonly int pistolItemId;
        internal readonly int uziItemId;
        internal readonly int shotgunItemId;
        internal readonly int crossbowItemId;
        internal readonly int rpgItemId;
        internal readonly int assaultRifleRareItemId;
        internal readonly int assaultRifleUncommonItemId;
        internal readonly int crossbowRareItemId;
        internal readonly int crossbowUncommonItemId;
        internal readonly int minigunRareItemId;
        internal readonly int minigunEpicItemId;
        internal readonly int pistolUncommonItemId;
        internal readonly int shotgunRareItemId;
        internal readonly int shotgunUncommonItemId;
        internal readonly int sniperEpicItemId;
        internal readonly int sniperRareItemId;
        internal readonly int sniperUncommonItemId;
        internal readonly int uziRareItemId;
        internal readonly int uziUncommonItemId;

        internal Dictionary<string, int> consumableItemsMap = new Dictionary<string, int>();

        internal ItemManager()
        {
            // The loop runs backwards, so when several names match one rule the lowest index is
            // written last and wins. For example, two items named "Grenade" and "Grenade_Big" at
            // indices 3 and 7 give GrenadeItemId 3.
            for (int i = Settings.Instance.itemSettings.Items.Length - 1; i >= 0; i--)
            {
                string name = Settings.Instance.itemSettings.Items[i].data.name;
                if (Settings.Instance.itemSettings.Items[i].data is ConsumableItemData)
                {
                    // Consumables are recorded before the name checks, so a consumable still lands
                    // in this map even when it also matches one of the branches below. A duplicate
                    // name keeps the lowest index.
                    consumableItemsMap[name] = i;
                }
                
                // The first five rules match by prefix and come first in the chain. A name such as
                // "Mine_Rare" becomes MineItemId, and "ChestMine" is only reached because it does
                // not start with "Mine".
                if (name.StartsWith("Grenade"))
                {
                    GrenadeItemId = i;
                }
                else if (name.StartsWith("Medkit"))
                {
                    MedkitItemId = i;
                }
                else if (name.StartsWith("Molotov"))
                {
                    MolotovItemId = i;
                }
                else if (name.StartsWith("Mine"))
                {
                    // "MineX" or "Mine_Epic" also match here. Order matters: a new exact name that
                    // starts with Grenade, Medkit, Molotov, Mine or Rocket would never reach its
                    // own branch below.
                    MineItemId = i;
                }
                else if (name.StartsWith("Rocket"))
                {
                    RocketItemId = i;
                }
                else if (name == "ChestMine")
                {
                    ChestMineItemId = i;
                }
                else if (name == "MediumArmor")
                {
                    MediumArmorItemId = i;
                }
                else if (name == "Dash")
                {
                    DashItemId = i;
                }
                else if (name == "Roll")
                {
                    RollItemId = i;
                }
                else if (name == "BarrageFire")
                {
                    BarrageFireItemId = i;
                }
                else if (name == "Bow")
                {
                    BowItemId = i;
                }
                else if (name == "Turret")
                {
                    TurretItemId = i;
                }
                else if (name == "Stomp")
                {
                    StompItemId = i;
                }
                else if (name == "Shield")
                {
                    ShieldItemId = i;
                }
                else if (name == "Invisibility")
                {
                    InvisibilityItemId = i;
                }
                else if (name == "Berserk")
                {
                    BerserkItemId = i;
                }
                else if (name == "Shot")
                {
                    ShotItemId = i;
                }
                else if (name == "Trap")
                {
                    TrapItemId = i;
                }
                else if (name == "Boulder")
                {
                    BoulderItemId = i;
                }
                else if (name == "DamageReduction")
                {
                    DamageReductionItemId = i;
                }
                else if (name == "Knife")
                {
                    knifeItemId = i;
                }
                else if (name == "AssaultRifle")
                {
                    assaultRifleItemId = i;
                }
                else if (name == "Pistol")
                {
                    pistolItemId = i;
                }
                else if (name == "Uzi")
                {
                    uziItemId = i;
                }
                else if (name == "Crossbow")
                {
                    crossbowItemId = i;
                }
                else if (name == "Shotgun")
                {
                    shotgunItemId = i;
                }
                else if (name == "RPG")
                {
                    rpgItemId = i;
                }
                else if (name == "AssaultRifle_Rare")
                {
                    assaultRifleRareItemId = i;
                }
                else if (name == "AssaultRifle_Uncommon")
                {
                    assaultRifleUncommonItemId = i;
                }
                else if (name == "Crossbow_Rare")
                {
                    crossbowRareItemId = i;
                }
                else if (name == "Crossbow_Uncommon")
                {
                    crossbowUncommonItemId = i;
                }
                else if (name == "Minigun_Rare")
                {
                    minigunRareItemId = i;
                }
                else if (name == "Minigun_Epic")
                {
                    minigunEpicItemId = i;
                }
                else if (name == "Pistol_Uncommon")
                {
                    pistolUncommonItemId = i;
                }
                else if (name == "Shotgun_Rare")
                {
                    shotgunRareItemId = i;
                }
                else if (name == "Shotgun_Uncommon")
                {
                    shotgunUncommonItemId = i;
                }
                else if (name == "Sniper_Epic")
                {
                    sniperEpicItemId = i;
                }
                else if (name == "Sniper_Rare")
                {
                    sniperRareItemId = i;
                }
                else if (name == "Sniper_Uncommon")
                {
                    sniperUncommonItemId = i;
                }
                else if (name == "Uzi_Rare")
                {
                    uziRareItemId = i;
                }
                else if (name == "Uzi_Uncommon")
                {
                    uziUncommonItemId = i;
                }
                else if (name == "Anomaly")
                {
                    AnomalyItemId = i;
                }
                else if (name == "Part")
                {
                    PartItemId = i;
                }
            }
        }

        /// <summary>
        /// True for the two resource items. If either name is absent, its id stays 0, and item 0
        /// would then count as a local resource.
        /// </summary>
        internal bool GetIsLocalResource(int itemId)
        {
            return itemId == AnomalyItemId || itemId == PartItemId;
        }
    }
}
