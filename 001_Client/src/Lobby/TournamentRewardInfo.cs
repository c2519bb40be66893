/*
 * Tournament reward for a place requirement, consisting of chests and a reward.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct TournamentRewardInfo
    {
        public int placeRequirement;
        public ChestInfo[] chests;
        public RewardInfo reward;
    }
}
