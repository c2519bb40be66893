/*
 * Serializable chest description made up of a name, a cracking time and a reward.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct ChestInfo
    {
        public string name;
        public float crackingTime;
        public RewardInfo reward;
    }
}
