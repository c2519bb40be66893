namespace Client.Game.HUD.MatchFinished
{
    /// <summary>
    /// A league the player reached with the rating of the match.
    /// </summary>
    internal class ReceivedLeagueInfo
    {
        internal int rankNum;
        internal int leagueNum;
    }
}
