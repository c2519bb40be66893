using System;
using Client.Lobby;
using Client.Network.Responses;

namespace Client.Network {
    /// <summary>
    /// Reply to get_season_data: the tier rewards of both passes (when the meta data was asked
    /// for) and the player's progress in the season.
    /// </summary>
    public class SeasonDataResponse : Response {
        public RewardInfo[] basicRewards;
        public RewardInfo[] battlePassRewards;
        public DateTime seasonEndTime;
        public int battleTokens;
        public int currentTier;
        public int receivedBasicPassRewardTierCount;
        public int receivedBattlePassRewardTierCount;
        public bool isBattlePassReceived;
    }
}
