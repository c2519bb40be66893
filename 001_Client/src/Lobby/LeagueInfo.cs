/*
 * League definition made up of a point range, whether points can be lost, an inactivity penalty, a
 * reward name and per-place match rewards.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct LeagueInfo
    {
        public int minPoints;
        public int maxPoints;
        public bool canLose;
        public int notActivePlayerPenalty;
        public string rewardName;
        public LeagueMatchRewardInfo[] matchRewards;
    }
}
