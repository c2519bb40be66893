/*
 * Names the server leaderboards as constants and maps each one to the name of its scorer.
 */
namespace Client.Network.Responses.Lobby
{
    public static class LeaderboardInfoHelper
    {
        public const string totalKillsLeaderboardName = "total_kills_leaderboard";
        public const string totalMatchesLeaderboardName = "total_matches_leaderboard";
        public const string totalWinsLeaderboardName = "total_wins_leaderboard";
        public const string totalTraveledDstLeaderboardName = "traveled_distance_leaderboard";
        public const string totalWeaponsPickedUpLeaderboardName = "weapons_picked_up_leaderboard";
        public const string weeklyEventLeaderboardName = "weekly_event_leaderboard";

        /// <summary>
        /// The switch compares exact, case-sensitive strings. Any unlisted name, and null, falls to
        /// default and gets an empty string, so callers can test for string.Empty instead of
        /// catching an error.
        /// </summary>
        public static string GetScorerNameByLeaderboardName(string name)
        {
            switch (name)
            {
                case weeklyEventLeaderboardName:
                    return "weekle_event_leaderboard_scorer";
                case totalWeaponsPickedUpLeaderboardName:
                    return "total_weapons_picked_up_scorer";
                case totalTraveledDstLeaderboardName:
                    return "total_distance_traveled_scorer";
                case totalWinsLeaderboardName:
                    return "total_wins_scorer";
                case totalMatchesLeaderboardName:
                    return "total_matches_scorer";
                case totalKillsLeaderboardName:
                    return "total_kills_scorer";
                default:
                    return string.Empty;
            }

        }
    }
}
