using Client.Network.Lobby;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Runs the match search for the menu: starts it on the lobby, follows its status, and once
    /// the match is found and the world map lets the game load, connects to the match server and
    /// loads the match.
    /// </summary>
    internal class MatchMaking
    {
        internal enum FakeState
        {
            None,
            Search,
            Found,
            LoadGame
        }

        private const string matchShortCodePrefix = "Match";
        private const string tutorialShortCodePrefix = "Tutorial";

        private readonly MainMenuManager mainMenuManager;

        internal FakeState State { get; private set; }
        internal int location;
        internal bool allowLoadGame;

        internal bool MatchMakingAllowed => State == FakeState.None;

        internal MatchMaking(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
        }

        /// <summary>
        /// The short code ends with the zero-based map index; a player's first three matches are
        /// tutorial ones. One search at a time: while one runs or its match loads, Play does
        /// nothing, as the play button is then not interactable.
        /// </summary>
        internal void Play(int mapIndex)
        {
            if (!MatchMakingAllowed)
                return;
            allowLoadGame = false;
            string prefix = mainMenuManager.lobbyNetwork.PlayedMatchCount < 3 ? tutorialShortCodePrefix : matchShortCodePrefix;
            mainMenuManager.lobbyNetwork.StartMatchMaking(prefix + mapIndex, location);
            State = FakeState.Search;
        }

        internal void Update()
        {
            var lobbyNetwork = mainMenuManager.lobbyNetwork;
            switch (State)
            {
                case FakeState.Search:
                    if (lobbyNetwork.MatchMakingStatus == MatchMakingStatus.MatchFound)
                        State = FakeState.Found;
                    else if (lobbyNetwork.MatchMakingStatus != MatchMakingStatus.InProgress)
                        State = FakeState.None;
                    break;
                case FakeState.Found:
                    if (lobbyNetwork.MatchMakingStatus != MatchMakingStatus.MatchFound)
                        State = FakeState.None;
                    else if (allowLoadGame)
                    {
                        State = FakeState.LoadGame;
                        Main.ConnectToGamesparksRT();
                        Main.LoadGame(Main.GameType.Multiplayer, lobbyNetwork.MatchInfo.mapIndex);
                    }
                    break;
            }
        }
    }
}
