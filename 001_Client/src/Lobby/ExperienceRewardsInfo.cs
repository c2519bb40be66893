/*
 * Serializable wrapper that holds an array of experience rewards.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct ExperienceRewardsInfo
    {
        public ExpRewardInfo[] rewards;
    }
}
