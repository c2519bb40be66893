/*
 * Callback signatures for gathering an anomaly and for opening a chest of a given rarity.
 */
using Client.Game.Items;

namespace Client.Game.Chest
{
    public delegate void GatherAnomalyAction();
    public delegate void OpenChestAction(Rarity rarity, bool isBad);
}
