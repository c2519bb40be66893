/*
 * Serializable snapshot of one weekly event: its id, leaderboards and their weights, participants
 * with global scores, end time, reward data and player count.
 */
using Client.Lobby;
using UnityEngine;

namespace Client.Network.Lobby
{
    [System.Serializable]
    public struct WeeklyEventInfo
    {
        public static string accessItemName = "weeklyEventAccess";

        public long id;
        public string[] leaderboardNames;
        public float[] leaderboardWeights;
        public LeaderboardParticipant[] participants;
        public int[] participantsGlobalScore;
        public long endTime;
        public bool reward;
        public TournamentRewardInfo[] rewardsInfo;
        public int totalPlayers;  
    }
}
