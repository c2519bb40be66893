using System;
using System.Collections.Generic;
using System.Reflection;
using Client.Lobby.CraftSystem;
using Client.Lobby.QuestCampaign;
using Client.MainMenu;
using Client.Network.Lobby;
using Client.Network.Responses;
using GameSparks.Backend;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Object = UnityEngine.Object;

namespace Client.Tests.Jobs {
	// The game boots once a process (its static managers refuse a second start): one boot for these jobs.
	public class BootedGame : IDisposable {
		public readonly List<string> BootFailures = new List<string>();
		public readonly ILobbyNetwork Lobby;

		public BootedGame() {
			EngineHost.Reset();
			// A new boot stands for a new process: the audio manager's once-a-process flag starts clear.
			typeof(Main).Assembly.GetType("Client.GeneralAudioManager").GetField("initialzied", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			LobbyBackend.Reset();
			PlayerPrefs.DeleteAll();
			Application.logMessageReceived += OnLog;
			Boot.Program.LoadBootScene();
			for (int i = 0; i < 300 && Main.CurrentState != Main.State.MainMenu; i++)
				EngineHost.RunFrame();
			EngineHost.RunFrames(30);
			Lobby = Object.FindObjectOfType<GameSparksInitializer>();
			Application.logMessageReceived -= OnLog;
		}

		void OnLog(string message, string stackTrace, LogType type) {
			if (type == LogType.Exception || type == LogType.Error)
				BootFailures.Add(message);
		}

		public void Dispose() {
			StandInStore.PayNextPurchase = false;
			EngineHost.Reset();
			LobbyBackend.Reset();
			PlayerPrefs.DeleteAll();
		}
	}

	// The jobs as the program runs them: the start program's boot scene, then frames.
	public class BootJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public BootJobsTests(BootedGame game) {
			this.game = game;
		}

		static void RunUntil(Func<bool> done) {
			for (int i = 0; i < 300 && !done(); i++)
				EngineHost.RunFrame();
			Assert.True(done());
		}

		[Fact]
		public void BootReachesTheMainMenuSignedInWithTheProfileLoaded() {
			var lobby = game.Lobby;
			Assert.Equal(Main.State.MainMenu, Main.CurrentState);
			Assert.Equal(LobbyNetworkStatus.Connected, lobby.NetworkStatus);
			Assert.Equal(300u, lobby.LocalProfile.gold);
			Assert.Equal(1000u, lobby.LocalProfile.silver);
			Assert.Empty(game.BootFailures);
		}

		[Fact]
		public void AReadyChestOpensFreeAndAClosedOneOnlyForItsGoldPrice() {
			var lobby = game.Lobby;
			uint silver = lobby.LocalProfile.silver, gold = lobby.LocalProfile.gold;
			OpenChestResponse opened = null;
			lobby.OpenChestRequest(0, false, r => opened = r);
			RunUntil(() => opened != null);
			Assert.False(opened.HasError);
			Assert.Equal(silver + 100, lobby.LocalProfile.silver);
			Assert.Equal(gold, lobby.LocalProfile.gold);

			OpenChestResponse early = null;
			lobby.OpenChestRequest(1, false, r => early = r);
			RunUntil(() => early != null);
			Assert.True(early.HasError);

			OpenChestResponse forced = null;
			lobby.OpenChestRequest(1, true, r => forced = r);
			RunUntil(() => forced != null);
			Assert.False(forced.HasError);
			Assert.Equal(gold - 9, lobby.LocalProfile.gold);
		}

		[Fact]
		public void ACraftLacksOnlyWhatTheProfileDoesNotHoldPricedInGold() {
			var lobby = game.Lobby;
			int silver = (int)lobby.LocalProfile.silver;
			int anomalies = lobby.VirtualGoodsInfo.GetVirtualGoodInfo("Anomaly").possessionAmount;
			KeyValuePair<string, int>[] missing;
			int goldCost;

			bool enough = CraftResourcesChecker.GetHasResources(new[] {
				new KeyValuePair<string, int>("Silver", silver + 7), new KeyValuePair<string, int>("Anomaly", anomalies)
			}, lobby, out missing, out goldCost);
			Assert.False(enough);
			Assert.Equal(new[] { new KeyValuePair<string, int>("Silver", 7) }, missing);
			Assert.Equal((int)Math.Ceiling(7.0 / lobby.GoldConvertationCost), goldCost);

			Assert.True(CraftResourcesChecker.GetHasResources(new[] { new KeyValuePair<string, int>("Anomaly", anomalies) }, lobby, out missing, out goldCost));
			Assert.Empty(missing);
			Assert.Equal(0, goldCost);
		}

		static ConditionEntity Started(EntityType type, string configId, string campaign, string chapter, EntityStatus status, params EventCondition[] start) {
			return new ConditionEntity {
				Type = type, ConfigId = configId, ParentCampaignId = campaign, ParentChapterId = chapter, Status = status, StartEventConditions = start,
				Id = ConditionEntity.CreateId(type, configId, campaign, chapter)
			};
		}

		[Fact]
		public void QuestsFinishOnTheGameEventsCountsAndChaptersOnTheirQuests() {
			var kill = new EventCondition { eventName = "kill", amount = 1 };
			var win = new EventCondition { eventName = "win", amount = 0 };
			var config = new EntityCollection<ConfigEntity>(new[] {
				new ConfigEntity { Type = EntityType.Quest, Id = "q1", EventConditions = new[] { kill } },
				new ConfigEntity { Type = EntityType.Quest, Id = "q2", EventConditions = new[] { win } },
				new ConfigEntity { Type = EntityType.Quest, Id = "q3", EventConditions = new[] { new EventCondition { eventName = "unknown" } } },
				new ConfigEntity { Type = EntityType.Chapter, Id = "ch1", ChildEntities = new[] { "q2" } },
				new ConfigEntity { Type = EntityType.Chapter, Id = "ch2", ChildEntities = new[] { "q1" } }
			});
			var zero = new EventCondition { amount = 0 };
			var conditions = new EntityCollection<ConditionEntity>(new[] {
				Started(EntityType.Quest, "q1", "c", "ch2", EntityStatus.InProgress, zero),
				Started(EntityType.Quest, "q2", "c", "ch1", EntityStatus.Finished, zero),
				Started(EntityType.Quest, "q3", "c", "ch1", EntityStatus.InProgress, zero),
				Started(EntityType.Chapter, "ch1", "c", null, EntityStatus.InProgress),
				Started(EntityType.Chapter, "ch2", "c", null, EntityStatus.InProgress)
			});

			var ready = new CanFinishEntitiesDefiner().GetCanFinishEntities(config, conditions);
			Assert.Empty(ready.GetEntities(EntityType.Quest));
			Assert.Equal(new[] { "ch1" }, Array.ConvertAll(ready.GetEntities(EntityType.Chapter), c => c.ConfigId));

			conditions.AddEntity(Started(EntityType.Quest, "q2", "c", "ch1", EntityStatus.InProgress, zero));
			ready = new CanFinishEntitiesDefiner().GetCanFinishEntities(config, conditions);
			Assert.Equal(new[] { "q2" }, Array.ConvertAll(ready.GetEntities(EntityType.Quest), c => c.ConfigId));
			Assert.Empty(ready.GetEntities(EntityType.Chapter));
		}

		[Fact]
		public void GoldPacksStayUnpaid() {
			var lobby = game.Lobby;
			var main = Object.FindObjectOfType<Main>();
			var menu = (MainMenuManager)typeof(Main).GetField("mainMenuManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
			var store = menu.googlePurchaseManager;
			uint gold = lobby.LocalProfile.gold;

			bool? unpaid = null;
			store.BuyProduct("gold_pack_1", 0, ok => unpaid = ok);
			Assert.False(unpaid);
			Assert.Equal(gold, lobby.LocalProfile.gold);
		}
	}
}
