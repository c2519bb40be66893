using System;
using System.Threading;
using GameSparks.Backend;
using UnityEngine;
using Xunit;

namespace Client.Tests.Jobs {
	public class MatchJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchJobsTests(BootedGame game) {
			this.game = game;
		}

		// The world map's trip runs on the clock as well as on frames: frames come at their real pace.
		static void RunAtPaceUntil(Func<bool> done) {
			for (int i = 0; i < 450 && !done(); i++) {
				Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				EngineHost.RunFrame();
			}
			Assert.True(done());
		}

		[Fact]
		public void AMatchFromTheWorldMapIsJoinedAndLeftForTheMenuWithItsResult() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			RunAtPaceUntil(() => Main.CurrentState == Main.State.Game);
			Assert.Equal(game.Lobby.MatchInfo.matchId, (string)LobbyBackend.CurrentMatch["matchId"]);
			EngineHost.RunFrames(30);
			Assert.Contains(1, RealTimeSession.Current.Received);

			bool resultReceived = false;
			game.Lobby.OnMatchResultReceived += () => resultReceived = true;
			Boot.Program.Tap("HUD(Clone)/SettingsButton(Clone)");
			Boot.Program.Tap("HUD(Clone)/Settings(Clone)/Window/MainMenuButton");
			RunAtPaceUntil(() => Main.CurrentState == Main.State.MainMenu && resultReceived);
			Assert.NotNull(game.Lobby.MatchResultInfo);
		}
	}
}
