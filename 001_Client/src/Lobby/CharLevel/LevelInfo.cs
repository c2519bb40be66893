/*
 * Serializable record of one level's experience requirement and the currencies and goods it
 * rewards.
 */
using System;
using UnityEngine;

namespace Client.Lobby.CharLevel
{
    [Serializable]
    public struct LevelInfo
    {
        public int level;
        public int expRequirement;
        public RewardInfo.VirtualGood[] currenciesReward;
        public RewardInfo.VirtualGood[] vGoodsReward;
    }
}
