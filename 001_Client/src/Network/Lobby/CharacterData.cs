/*
 * Holds a character's energy, travel and resource state. Anomaly and part counts are read from
 * resources on each access, and two methods derive energy timing from energy and
 * lastEnergyRefreshTime.
 */
using Client.Game.Items;
using System;
using Client.Lobby;

namespace Client.Network.Lobby
{
    public sealed class CharacterData
    {
        public int energy = 0;
        public DateTime lastEnergyRefreshTime;

        public int anomaliesAmount => resources.GetVirtualGoodInfo(CharacterDataDescription.anomalyVGoodName).possessionAmount;
        public int partsAmount => resources.GetVirtualGoodInfo(CharacterDataDescription.partVGoodName).possessionAmount;

        public int moveSourceLocation = 0;
        public int moveTargetLocation = 0;
        public DateTime moveStartTime;
        public DateTime moveFinishTime;
        public VirtualGoodsInfo resources = new VirtualGoodsInfo();

        public DateTime GetEnergyRestoredTime()
        {
            int needToRestore = CharacterDataDescription.maxEnergy - energy;
            // Example: maxEnergy 10, energy 7 and a 5-minute unit time give 3 units, so the result
            // is 15 minutes after lastEnergyRefreshTime.
            double needTimeToRestoreSeconds = CharacterDataDescription.energyUnitRestoreTime.TotalSeconds * needToRestore;
            return lastEnergyRefreshTime + TimeSpan.FromSeconds(needTimeToRestoreSeconds);
        }

        public int GetEnergyAtThisMoment()
        {
            TimeSpan diff = DateTime.UtcNow - lastEnergyRefreshTime;
            // The int cast keeps only whole units, so 12 minutes at 5 minutes per unit adds 2. The
            // sum is not limited to maxEnergy here.
            int currentEnergy = (int)(diff.TotalSeconds / CharacterDataDescription.energyUnitRestoreTime.TotalSeconds);
            return energy + currentEnergy;
        }
    }
}
