using System;
using System.Collections.Generic;
using System.Reflection;
using Client.Lobby.CraftSystem;
using Client.Lobby.QuestCampaign;
using Client.Network.Lobby;
using GameSparks.Backend;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Object = UnityEngine.Object;

namespace Client.Tests.Jobs {
	// The game boots once a process (its static managers refuse a second start): one boot for these jobs.
	public class BootedGame : IDisposable {
		/// <summary>
		/// Only messages of errors and exceptions logged during boot; the handler is removed once
		/// boot ends.
		/// </summary>
		public readonly List<string> BootFailures = new List<string>();
		public readonly ILobbyNetwork Lobby;

		public BootedGame() : this(0) {
		}

		// A player who has played that many matches.
		protected BootedGame(int playedMatchCount) {
			EngineHost.Reset();
			// A new boot stands for a new process: the audio manager's once-a-process flag starts clear.
			typeof(Main).Assembly.GetType("Client.GeneralAudioManager").GetField("initialzied", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			LobbyBackend.Reset();
			LobbyBackend.Account["playedMatchCount"] = playedMatchCount;
			PlayerPrefs.DeleteAll();
			Application.logMessageReceived += OnLog;
			Boot.Program.LoadBootScene();
			// Boot runs over engine frames, so frames are stepped until the main menu state. Then
			// 30 more pass before the lobby is looked up.
			TestGame.RunUntil(() => Main.CurrentState == Main.State.MainMenu);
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
		public void ACraftLacksOnlyWhatTheProfileDoesNotHoldPricedInGold() {
			var lobby = game.Lobby;
			int silver = (int)lobby.LocalProfile.silver;
			int anomalies = lobby.VirtualGoodsInfo.GetVirtualGoodInfo("AnomalyResource").possessionAmount;
			KeyValuePair<string, int>[] missing;
			int goldCost;

			// Asking for 7 more silver than is held, and exactly the anomalies held, reports only
			// the 7 silver as missing. Its gold price is 7 divided by the conversion rate and
			// rounded up, so a rate of 10, say, gives 1.
			bool enough = CraftResourcesChecker.GetHasResources(new[] {
				new KeyValuePair<string, int>("Silver", silver + 7), new KeyValuePair<string, int>("AnomalyResource", anomalies)
			}, lobby, out missing, out goldCost);
			Assert.False(enough);
			Assert.Equal(new[] { new KeyValuePair<string, int>("Silver", 7) }, missing);
			Assert.Equal((int)Math.Ceiling(7.0 / lobby.GoldConvertationCost), goldCost);

			// When everything is held, the result is true, nothing is missing and the gold cost is
			// 0.
			Assert.True(CraftResourcesChecker.GetHasResources(new[] { new KeyValuePair<string, int>("AnomalyResource", anomalies) }, lobby, out missing, out goldCost));
			Assert.Empty(missing);
			Assert.Equal(0, goldCost);
		}

		/// <summary>
		/// Builds a condition whose Id comes from CreateId, so adding another one for the same
		/// quest, campaign and chapter replaces it.
		/// </summary>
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

			// q1 needs one kill and q3 an unknown event, so neither can finish, and q2 is already
			// finished. ch1's only child, q2, is finished, so ch1 can finish; ch2 still waits on
			// q1.
			var ready = new CanFinishEntitiesDefiner().GetCanFinishEntities(config, conditions);
			Assert.Empty(ready.GetEntities(EntityType.Quest));
			Assert.Equal(new[] { "ch1" }, Array.ConvertAll(ready.GetEntities(EntityType.Chapter), c => c.ConfigId));

			// Replacing q2's condition with an in-progress one makes q2 finishable, since its win
			// amount is 0. ch1 no longer is, as its child is not finished.
			conditions.AddEntity(Started(EntityType.Quest, "q2", "c", "ch1", EntityStatus.InProgress, zero));
			ready = new CanFinishEntitiesDefiner().GetCanFinishEntities(config, conditions);
			Assert.Equal(new[] { "q2" }, Array.ConvertAll(ready.GetEntities(EntityType.Quest), c => c.ConfigId));
			Assert.Empty(ready.GetEntities(EntityType.Chapter));
		}
	}
}
