using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Client.Game;
using Client.Lobby;
using Client.Lobby.QuestCampaign;
using Client.MainMenu;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Responses;
using Client.Network.Responses.Lobby;
using Client.Tests.Jobs;
using GameClient.UI.MainMenu;
using GameSparks.Api.Requests;
using GameSparks.Backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Client.Tests.Lobby {
	// The lobby's rules as the menu's jobs reach them, through the booted game's ILobbyNetwork.
	public class LobbyRulesTests : IClassFixture<BootedGame> {
		readonly ILobbyNetwork lobby;

		public LobbyRulesTests(BootedGame game) {
			lobby = game.Lobby;
		}

		// Frames until done; at their real pace where the world map's trip runs on the clock.
		internal static void RunUntil(Func<bool> done, bool atPace = false) {
			for (int i = 0; i < 450 && !done(); i++) {
				if (atPace)
					Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				EngineHost.RunFrame();
			}
			Assert.True(done());
		}

		static T Await<T>(Action<Action<T>> send) {
			T result = default(T);
			bool done = false;
			send(r => { result = r; done = true; });
			RunUntil(() => done);
			return result;
		}

		static MainMenuManager Menu => (MainMenuManager)typeof(Main).GetField("mainMenuManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectOfType<Main>());

		[Fact]
		public void AClientOfAnotherVersionIsToldToUpdate() {
			Assert.Equal(Application.version, lobby.ServerVersion);
			string opened = null;
			Application.LogCallback onLog = (message, stackTrace, type) => opened = message.StartsWith("Application.OpenURL") ? message : opened;
			Environment.SetEnvironmentVariable("CLIENT_APP_VERSION", "1.0.1");
			Application.logMessageReceived += onLog;
			try {
				Menu.lobbyNetworkManager.UpdateServerVersion();
				EngineHost.RunFrames(10);
				Boot.Program.Tap("LobbyConnectionCanvas(Clone)/Window/Border/ReconnectButton");
				Assert.StartsWith("Application.OpenURL: market://", opened);
			} finally {
				Application.logMessageReceived -= onLog;
				Environment.SetEnvironmentVariable("CLIENT_APP_VERSION", null);
			}
		}

		[Fact]
		public void TheWeeklyTournamentEndsAtItsEndTimeAndPaysItsRewardOnce() {
			Await<WeeklyEventSignUpResponse>(lobby.WeeklyEventSignUpRequest);
			LobbyBackend.Account["weekly"]["current"]["endTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1;
			lobby.UpdateWeeklyEventInfo();
			EngineHost.RunFrames(3);
			Assert.True(lobby.LocalProfile.lastWeeklyEventInfo.reward);

			uint gold = lobby.LocalProfile.gold;
			Assert.False(Await<GetWeeklyEventRewardResponse>(lobby.GetWeeklyEventRewardRequest).HasError);
			Assert.Equal(gold + 10, lobby.LocalProfile.gold);
			Assert.False(lobby.LocalProfile.lastWeeklyEventInfo.reward);
			Assert.True(Await<GetWeeklyEventRewardResponse>(lobby.GetWeeklyEventRewardRequest).HasError);
		}

		[Fact]
		public void AnEnergyDrinkIsGivenForAnAdOnceItsTimeHasCome() {
			var adsDrink = lobby.VirtualGoodsInfo.GetVirtualGoods(VirtualGoodInfo.Tags.energyDrink).Single(g => g.GetHasTag(VirtualGoodInfo.Tags.adsReward));
			Assert.Equal(adsDrink.name, Await<RewardInfo>(lobby.GiveEnergyDrinkAdsReward).VGoods.Single().name);
			Assert.Equal(adsDrink.possessionAmount + 1, lobby.VirtualGoodsInfo.GetVirtualGoodInfo(adsDrink.name).possessionAmount);
			Assert.Null(Await<RewardInfo>(lobby.GiveEnergyDrinkAdsReward));
		}

		[Fact]
		public void EverySilverPackSellsAtTheShopsPriceWhileTheGoldLasts() {
			foreach (var pack in SilverVirtualGoods.VirtualGoods)
				Assert.Equal(pack.price, (int)LobbyBackend.Config["silverPacks"][pack.name]["gold"]);
			LobbyBackend.Account["currencies"]["Gold"] = 300;
			uint silver = lobby.LocalProfile.silver;
			Assert.NotNull(Await<RewardInfo>(c => lobby.ConvertCurrencyRequest("silver_pack_1", c)));
			Assert.Equal(silver + 1000, lobby.LocalProfile.silver);
			Assert.Null(Await<RewardInfo>(c => lobby.ConvertCurrencyRequest("silver_pack_1", c)));
		}

		[Fact]
		public void TheSpecialOfferRunsFromTheFirstSignInWithItsContentsAndStaysUnpaid() {
			Assert.True(DateTime.Now - lobby.PlayerCreationTime < TimeSpan.FromDays(7));
			var offers = Await<VirtualGood[]>(c => lobby.GetVirtualGoods("SpecialOffer", c));
			Assert.Equal(new[] { "special_offer_1", "special_offer_2", "special_offer_3" }, offers.Select(o => o.code).OrderBy(c => c));
			Assert.All(offers, o => Assert.NotEmpty(o.content));
			bool? paid = null;
			Menu.googlePurchaseManager.BuyProduct("special_offer_1", 0, ok => paid = ok);
			Assert.False(paid);
		}

		[Fact]
		public void ATierPackAddsTheTiersTheShopSellsItFor() {
			var season = Await<SeasonDataResponse>(c => lobby.SeasonDataRequest(true, c));
			var pack = BattlePassVirtualGoods.VirtualGoods[0];
			int gold = (int)LobbyBackend.Account["currencies"]["Gold"];
			Assert.True(Await<bool>(c => lobby.PurchaseSeasonTier(pack.tierAdd, c)));
			Assert.Equal(gold - pack.price, (int)LobbyBackend.Account["currencies"]["Gold"]);
			Assert.Equal(season.currentTier + pack.tierAdd, Await<SeasonDataResponse>(c => lobby.SeasonDataRequest(false, c)).currentTier);
		}

		[Fact]
		public void ACampaignQuestFinishesOnItsCountsAndItsChapterOnItsQuestsThenTheNextChapterStarts() {
			Assert.Contains(lobby.LocalProfile.QuestCampaignConditions.GetEntities(EntityType.Quest), q => q.ConfigId == "quest_first_match" && q.Status == EntityStatus.InProgress);
			Assert.True(Await<QuestCampaignEntityResponse>(c => lobby.FinishQuestCampaignEntity("chapter_1", "campaign_1", null, c)).HasError);

			var played = LobbyBackend.Account["gameEvents"]["matchPlayed"];
			played["count"] = (long)played["count"] + 1;
			uint silver = lobby.LocalProfile.silver;
			Assert.False(Await<QuestCampaignEntityResponse>(c => lobby.FinishQuestCampaignEntity("quest_first_match", "campaign_1", "chapter_1", c)).HasError);
			Assert.False(Await<QuestCampaignEntityResponse>(c => lobby.FinishQuestCampaignEntity("chapter_1", "campaign_1", null, c)).HasError);
			Assert.Equal(silver + 100 + 300, lobby.LocalProfile.silver);

			var started = Await<QuestCampaignEntityResponse>(c => lobby.StartQuestCampaignChapter("chapter_2", "campaign_1", c)).questConditions;
			var kills = started.GetEntity(ConditionEntity.CreateId(EntityType.Quest, "quest_kills", "campaign_1", "chapter_2"));
			Assert.Equal(EntityStatus.InProgress, kills.Status);
			Assert.Equal((int)(long)LobbyBackend.Account["gameEvents"]["kill"]["count"], kills.StartEventConditions.Single().amount);
		}
	}

	// A match played from the world map: the game leaves for it and comes back to the menu, its own boot.
	public class MatchEndTests : IClassFixture<BootedGame> {
		readonly ILobbyNetwork lobby;

		public MatchEndTests(BootedGame game) {
			lobby = game.Lobby;
		}

		[Fact]
		public void AMatchEndSendsTheCharacterHomeWithWhatItPickedUpAndScoresTheTournament() {
			bool signedUp = false;
			lobby.WeeklyEventSignUpRequest(r => signedUp = true);
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			LobbyRulesTests.RunUntil(() => signedUp && Main.CurrentState == Main.State.Game && RealTimeSession.Current != null, true);
			var match = LobbyBackend.CurrentMatch;
			int character = (int)match["character"];
			// A secure packet goes out more than once with its serial: the server counts it once.
			for (int i = 0; i < 2; i++) {
				var pickUp = ((IGameNetwork)lobby).CreatePacket(PacketKind.ResourcePickUp, PacketDeliveryIntent.UnreliableSequenced, true);
				pickUp.WriteInt(3 << 16 | 8);
				pickUp.WriteInt(1000);
				pickUp.Send();
			}
			Boot.Program.Tap("HUD(Clone)/SettingsButton(Clone)");
			Boot.Program.Tap("HUD(Clone)/Settings(Clone)/Window/MainMenuButton");
			LobbyRulesTests.RunUntil(() => Main.CurrentState == Main.State.MainMenu && lobby.LocalProfile.characterData[character].anomaliesAmount > 0, true);

			var home = lobby.LocalProfile.characterData[character];
			Assert.Equal((int)match["mapIndex"] + 1, home.moveSourceLocation);
			Assert.Equal(TimeSpan.FromMilliseconds((long)LobbyBackend.Config["locationTravelTimeMs"][(int)match["mapIndex"]]), home.moveFinishTime - home.moveStartTime);
			Assert.Equal(3, home.anomaliesAmount);
			lobby.UpdateWeeklyEventInfo();
			EngineHost.RunFrames(3);
			// Scored by the place and kills the real-time session recorded (alone and without them: first, no kill).
			int place = (int?)match["place"] ?? 1, kills = (int?)match["kills"] ?? 0;
			Assert.Equal(kills * 1 + (place == 1 ? 10 : 0), lobby.LocalProfile.curWeeklyEventInfo.participants[0].score);

			bool? fastTravel = null;
			lobby.SpeedUpCharacterRequest((CharacterType)character, ok => fastTravel = ok);
			ReceiveCharacterResourcesResponse collected = null;
			lobby.ReceiveCharacterResourcesRequest((CharacterType)character, r => collected = r);
			EngineHost.RunFrames(3);
			Assert.True(fastTravel);
			Assert.Equal("AnomalyResource", collected.reward.VGoods.Single().name);
		}
	}

	// A session ended by the server leaves the game inactive for good: its own boot.
	public class SessionEndTests : IClassFixture<BootedGame> {
		[Fact]
		public void SigningInOnAnotherDeviceEndsThisSession() {
			new DeviceAuthenticationRequest().SetDeviceId("another-device").Send(null);
			EngineHost.RunFrames(3);
			Assert.Equal(Main.State.Inactive, Main.CurrentState);
		}
	}
}
