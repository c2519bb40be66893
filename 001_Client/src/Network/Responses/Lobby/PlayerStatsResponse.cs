using System.Collections.Generic;

namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// The player's rank and points on each statistics leaderboard, keyed by leaderboard.
    /// </summary>
    public class PlayerStatsResponse : Response
    {
        public Dictionary<string, PlayerStats> stats;

        public class PlayerStats
        {
            public string name;
            public int rank;
            public int points;
        }
    }
}
