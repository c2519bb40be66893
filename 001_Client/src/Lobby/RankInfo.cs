/*
 * Serializable wrapper for an array of league definitions.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct RankInfo
    {
        public LeagueInfo[] leagues;
    }
}
