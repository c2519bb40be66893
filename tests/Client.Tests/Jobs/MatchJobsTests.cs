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

		[Fact]
		public void TheWorldMapButtonFindsAMatchAndJoinsIt() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			// The world map's trip runs on the clock as well as on frames: frames come at their real pace.
			for (int i = 0; i < 450 && Main.CurrentState != Main.State.Game; i++) {
				Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				EngineHost.RunFrame();
			}
			Assert.Equal(Main.State.Game, Main.CurrentState);
			Assert.Equal(game.Lobby.MatchInfo.matchId, (string)LobbyBackend.CurrentMatch["matchId"]);

			EngineHost.RunFrames(30);
			Assert.Contains(1, RealTimeSession.Current.Received);
		}
	}
}
