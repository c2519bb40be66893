using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Client.Game;
using Client.MonoBehaviours;
using Client.Protocol;
using Client.Tests.Jobs;
using Client.UI;
using UnityEngine;
using Xunit;

namespace Client.Tests.Game {
	// A match as the program joins it from the world map, the real-time stand-in answering; each class boots its own game.
	static class Match {
		// Joins a match from the world map (its trip runs on the clock: frames at their real pace) and waits for the drop.
		internal static GameManager Current => (GameManager)typeof(Main).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<Main>());

		internal static MultiplayerGameManager Join() {
			if (Main.CurrentState != Main.State.Game) {
				Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
				for (int i = 0; i < 450 && Main.CurrentState != Main.State.Game; i++) {
					Thread.Sleep((int)(EngineHost.FrameStep * 1000));
					EngineHost.RunFrame();
				}
			}
			var gm = (MultiplayerGameManager)Current;
			RunUntil(() => gm.InitComplete && gm.AvatarManager.LocalAvatar != null);
			return gm;
		}

		internal static void RunUntil(Func<bool> done) {
			for (int i = 0; i < 900 && !done(); i++)
				EngineHost.RunFrame();
			Assert.True(done());
		}

		// The texts a HUD messenger shows.
		internal static string[] Shown(string messenger) =>
			GameObject.Find("HUD(Clone)/" + messenger + "(Clone)/Content").GetComponentsInChildren<ITextMeshProUGUIAdapter>(true).Select(t => t.Text).ToArray();
	}

	public class MatchKnockDownTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchKnockDownTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void ABotsHitsKnockThePlayerDownAndItsFinishingHitEndsTheMatchWithThePlayersPlace() {
			var gm = Match.Join();
			var avatar = gm.AvatarManager.LocalAvatar;
			Assert.Equal(49, gm.BotManager.BotCount);
			Assert.Equal(avatar.MaxHealth, avatar.Health);

			PacketTemplates.SendBotHitPacket(gm.gameNetwork, avatar.id, 250, 60, 100, 0);
			Match.RunUntil(() => avatar.Health == avatar.MaxHealth - 60);
			PacketTemplates.SendBotHitPacket(gm.gameNetwork, avatar.id, 250, 60, 100, 0);
			Match.RunUntil(() => avatar.CurrentState == AvatarController.State.Knee);

			gm.RequestFinishingHit(250, avatar.id);
			Match.RunUntil(() => gm.AvatarManager.LocalAvatar == null && game.Lobby.MatchResultInfo != null);
			Assert.Equal(50, game.Lobby.MatchResultInfo.place);
		}
	}

	public class MatchWinTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchWinTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void TheBotsThePlayerKillsAreItsKillsAndQuestProgressAndTheLastOneIsTheWin() {
			var gm = Match.Join();
			int local = gm.AvatarManager.LocalAvatarId;
			bool killQuestProgressed = false;
			gm.QuestProgressManager.OnQuestProgress += quest => killQuestProgressed |= quest.QuestName == "kill_players";

			gm.BotManager.KillBot(local, 250, 0);
			Match.RunUntil(() => gm.LocalClient.kills == 1);
			Assert.Contains(Match.Shown("KillMessenger"), text => text.Length > 0);
			Assert.True(killQuestProgressed);

			for (int bot = 251; bot < 299; bot++)
				gm.BotManager.KillBot(local, bot, 0);
			Match.RunUntil(() => game.Lobby.MatchResultInfo != null);
			Assert.Equal(1, game.Lobby.MatchResultInfo.place);
			Assert.Equal(49, game.Lobby.MatchResultInfo.killsCount);
			Assert.NotNull(gm.AvatarManager.LocalAvatar);
		}
	}

	public class MatchHudTests : IClassFixture<BootedGame> {
		public MatchHudTests(BootedGame game) {
		}

		[Fact]
		public void TheTrainingHintsShowInATrainingMatch() {
			var gm = Match.Join();
			gm.IsEasyMode = true;
			gm.NotificationManager.FirstWeaponPickedUp();
			EngineHost.RunFrames(2);
			Assert.Contains(LocalizationManager.GetLocalizedValue("notificationFirstWeaponPickedUp1"), Match.Shown("NotificationMessenger"));
		}

		[Fact]
		public void WhenTheSessionFallsSilentTheDisconnectWindowShows() {
			var gm = Match.Join();
			var window = UnityEngine.Object.FindObjectOfType<DisconnectWindow>().GetComponent<CanvasGroup>();
			Assert.Equal(0f, window.alpha);
			GameSparks.Core.GS.Instance.NetworkDown = true;
			Match.RunUntil(() => window.alpha == 1f);
			Assert.True(gm.IsBusy);
			GameSparks.Core.GS.Instance.NetworkDown = false;
			Match.RunUntil(() => window.alpha == 0f);
		}
	}

	public class BalanceTestTests : IClassFixture<BootedGame> {
		public BalanceTestTests(BootedGame game) {
		}

		[Fact]
		public void InTheBalanceTestAHitReachesTheBot() {
			Main.LoadGame(Main.GameType.BalanceTest, 0);
			Match.RunUntil(() => Main.CurrentState == Main.State.Game);
			GameManager gm = Match.Current;
			gm.AvatarManager.SetLocalAvatar(gm.AvatarManager.AddAvatar(gm.LocalClientId, gm.LocalClientId, CharacterType.Bandit, null, null, null));
			AvatarController bot = gm.AvatarManager.AddAvatar(250, gm.LocalClientId, CharacterType.Bandit, null, null, null);
			bot.IsBot = true;
			bot.OnSpawn();

			gm.RequestHitBot(bot.id, 251, gm.ItemManager.knifeItemId, bot.Health, 0, false);
			Assert.Equal(AvatarController.State.Dead, bot.CurrentState);
		}
	}
}
