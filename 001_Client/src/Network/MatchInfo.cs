namespace Client.Network {
    /// <summary>
    /// The match the lobby found: where its real-time server is and which map it plays.
    /// </summary>
    public class MatchInfo {
        public readonly string matchId;
        public readonly string host;
        public readonly int port;
        public readonly string accessToken;
        public readonly bool isTutorial;
        public readonly int mapIndex;

        public MatchInfo(string matchId, string host, int port, string accessToken, bool isTutorial, int mapIndex) {
            this.matchId = matchId;
            this.host = host;
            this.port = port;
            this.accessToken = accessToken;
            this.isTutorial = isTutorial;
            this.mapIndex = mapIndex;
        }
    }
}
