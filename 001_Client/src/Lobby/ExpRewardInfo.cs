/*
 * One experience reward: the amount of experience and its reason text.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct ExpRewardInfo
    {
        public int expCount;
        public string reason;
    }
}
