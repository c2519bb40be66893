using System;
using Client.MainMenu;
using Client.MainMenu.UI.Activity;
using GameSparks.Backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;
using Object = UnityEngine.Object;

namespace Client.Tests.Jobs {
	// The activity window on its quest or season tab, as the main screen's tiles open it from level 3 on.
	public class ActivityJobsTests : IClassFixture<BootedGame> {
		readonly JObject account = LobbyBackend.Account;

		static void Open(ActivityWindow.TabType tab) {
			Menu.HideAll();
			Window.SetTab(tab);
			Window.Show();
		}

		static ActivityWindow Window => Menu.activityWindow;

		static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

		static bool Interactable(string path) =>
			Array.Exists(Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.interactable && PathOf(b.transform) == "MainCanvas/ActivityWindow/" + path);

		// The chest is then the next reward the window offers (ReceiveChestButton, as the quest tile's marker shows), and it opens to its reward.
		[Fact]
		public void AFinishedQuestIsClaimedAndItsPointsOpenTheDailyChestToItsReward() {
			account["gameEvents"]["matchPlayed"]["count"] = 2;
			Open(ActivityWindow.TabType.Quest);
			RunUntil(() => Interactable("QuestTab/Quests/play_matches/ReceiveButton"));
			Assert.False(Interactable("QuestTab/Quests/kill_players/ReceiveButton"));
			Assert.False(Window.RewardReceiveAvailable);

			Boot.Program.Tap("MainCanvas/ActivityWindow/QuestTab/Quests/play_matches/ReceiveButton");
			RunUntil(() => Interactable("QuestTab/ReceiveChestButton"));
			Assert.Equal(10, Window.PlayerQuestData.dailyActivityPoints);
			Assert.Equal(10, Window.PlayerQuestData.weeklyActivityPoints);
			Assert.True((bool)account["quests"]["runningQuests"]["play_matches"]["received"]);
			Assert.False(Interactable("QuestTab/Quests/play_matches/ReceiveButton"));

			// The chest drops and opens (its clip's events), then its reward shows.
			int silver = (int)account["currencies"]["Silver"];
			var rewardGroup = At("RewardView").GetComponent<CanvasGroup>();
			Boot.Program.Tap("MainCanvas/ActivityWindow/QuestTab/ReceiveChestButton");
			RunUntil(() => rewardGroup.blocksRaycasts);
			Assert.Equal(silver + 50, (int)account["currencies"]["Silver"]);
		}

		[Fact]
		public void TheBattlePassPurchaseEndsUnpaidAndGrantsNothing() {
			string declined = null;
			Application.LogCallback log = (message, stack, type) => {
				if (message.Contains(GooglePurchaseManager.BattlePassProductName)) declined = message;
			};
			account["season"]["battlePass"] = false;
			int gold = (int)account["currencies"]["Gold"];
			Open(ActivityWindow.TabType.Season);
			RunUntil(() => Interactable("SeasonTab/BuyBattlePassButton"));
			Application.logMessageReceived += log;
			Boot.Program.Tap("MainCanvas/ActivityWindow/SeasonTab/BuyBattlePassButton");
			Application.logMessageReceived -= log;
			EngineHost.RunFrames(30);
			Assert.Contains("PaymentDeclined", declined);
			Assert.False((bool)account["season"]["battlePass"]);
			Assert.Equal(gold, (int)account["currencies"]["Gold"]);
		}

		[Fact]
		public void ClaimingAllBattlePassTiersPaysThemOnce() {
			var season = account["season"];
			season["battlePass"] = true;
			season["battleTokens"] = 200;
			int gold = (int)account["currencies"]["Gold"], silver = (int)account["currencies"]["Silver"];
			Open(ActivityWindow.TabType.Season);
			RunUntil(() => Interactable("SeasonTab/ReceiveBattlePassRewardButton"));

			Boot.Program.Tap("MainCanvas/ActivityWindow/SeasonTab/ReceiveBattlePassRewardButton");
			Boot.Program.Tap("MainCanvas/ActivityWindow/SeasonTab/ReceiveBattlePassRewardButton");
			RunUntil(() => (int)season["receivedBattlePass"] == 2);
			EngineHost.RunFrames(30);
			Boot.Program.Tap("MainCanvas/ActivityWindow/SeasonTab/ReceiveBattlePassRewardButton");
			EngineHost.RunFrames(30);
			Assert.Equal(gold + 2, (int)account["currencies"]["Gold"]);
			Assert.Equal(silver + 300, (int)account["currencies"]["Silver"]);
		}
	}

	// A search cancelled on the world map, then Ready on a landing place: the world map's own search
	// (fewer than three matches played) must not start a second one, and the found match loads.
	public class SearchJobsTests : IClassFixture<BootedGame> {
		[Fact]
		public void ACancelledSearchFollowedByReadyFindsAndLoadsAMatch() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			RunUntil(() => Menu.matchMaking.State == Client.MainMenu.UI.Level.MatchMaking.FakeState.Search, true);
			Boot.Program.Tap("MainCanvas/WorldMapWindow/Matchmaking/CancelButton");
			RunUntil(() => Menu.matchMaking.MatchMakingAllowed, true);

			// What the landing place's button on the map opens.
			Menu.ShowLandingPlacePopup(1);
			Boot.Program.Tap("MainCanvas/LandingPlacePopup(Clone)/readyButton");
			RunUntil(() => Main.CurrentState == Main.State.Game, true);
		}
	}
}
