using Client.Game;
using Client.MonoBehaviours;
using Client.Tests.Jobs;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Game {
	// A match as the program joins it from the world map, the real-time stand-in answering; each class boots its own game.
	public class MatchWinTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchWinTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void TheBotsThePlayerKillsAreItsKillsAndQuestProgressAndTheLastOneIsTheWin() {
			var gm = JoinFromWorldMap(true);
			int local = gm.AvatarManager.LocalAvatarId;
			bool killQuestProgressed = false;
			// The |= keeps the flag set once a kill_players quest has progressed, whatever quests
			// report afterwards.
			gm.QuestProgressManager.OnQuestProgress += quest => killQuestProgressed |= quest.QuestName == "kill_players";

			gm.BotManager.KillBot(local, 250, 0);
			RunUntil(() => gm.LocalClient.kills == 1);
			Assert.Contains(Shown("KillMessenger"), text => text.Length > 0);
			Assert.True(killQuestProgressed);

			// Bots 251 to 298 are 48 more, so with the first kill the result counts 49. Being the
			// last one standing gives place 1.
			for (int bot = 251; bot < 299; bot++)
				gm.BotManager.KillBot(local, bot, 0);
			RunUntil(() => game.Lobby.MatchResultInfo != null);
			Assert.Equal(1, game.Lobby.MatchResultInfo.place);
			Assert.Equal(49, game.Lobby.MatchResultInfo.killsCount);
			Assert.NotNull(gm.AvatarManager.LocalAvatar);
		}
	}

	public class MatchHudTests : IClassFixture<BootedGame> {
		[Fact]
		public void WhenTheSessionFallsSilentTheDisconnectWindowShows() {
			var gm = JoinFromWorldMap(true);
			var window = UnityEngine.Object.FindObjectOfType<DisconnectWindow>().GetComponent<CanvasGroup>();
			Assert.Equal(0f, window.alpha);
			GameSparks.Core.GS.Instance.NetworkDown = true;
			RunUntil(() => window.alpha == 1f);
			Assert.True(gm.IsBusy);
			GameSparks.Core.GS.Instance.NetworkDown = false;
			RunUntil(() => window.alpha == 0f);
		}
	}

	public class BalanceTestTests : IClassFixture<BootedGame> {
		[Fact]
		public void InTheBalanceTestAHitReachesTheBot() {
			Main.LoadGame(Main.GameType.BalanceTest, 0);
			RunUntil(() => Main.CurrentState == Main.State.Game);
			GameManager gm = Match;
			// The balance test brings no avatars of its own, so the local avatar and a bot with id
			// 250 are added and spawned here.
			gm.AvatarManager.SetLocalAvatar(gm.AvatarManager.AddAvatar(gm.LocalClientId, gm.LocalClientId, CharacterType.Bandit, null, null, null));
			AvatarController bot = gm.AvatarManager.AddAvatar(250, gm.LocalClientId, CharacterType.Bandit, null, null, null);
			bot.IsBot = true;
			bot.OnSpawn();

			// With the bot's current health passed as the fourth argument, the bot is dead within
			// the call, with no frame run before the assert.
			gm.RequestHitBot(bot.id, 251, gm.ItemManager.knifeItemId, bot.Health, 0, false);
			Assert.Equal(AvatarController.State.Dead, bot.CurrentState);
		}
	}
}
