using GameSparks.Backend;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Jobs {
	public class MatchJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchJobsTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void AMatchFromTheWorldMapIsJoinedAndLeftForTheMenuWithItsResult() {
			JoinFromWorldMap();
			Assert.Equal(game.Lobby.MatchInfo.matchId, (string)LobbyBackend.CurrentMatch["matchId"]);
			Assert.Contains(1, RealTimeSession.Current.Received);

			bool resultReceived = false;
			// Subscribed before leaving, so the result event is not missed.
			game.Lobby.OnMatchResultReceived += () => resultReceived = true;
			Boot.Program.Tap("HUD(Clone)/SettingsButton(Clone)");
			Boot.Program.Tap("HUD(Clone)/Settings(Clone)/Window/MainMenuButton");
			RunUntil(() => Main.CurrentState == Main.State.MainMenu && resultReceived, true);
			Assert.NotNull(game.Lobby.MatchResultInfo);
		}
	}
}
