/*
 * Points awarded for finishing a match in a given place.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public struct LeagueMatchRewardInfo
    {
        public int place;
        public int points;
    }
}
