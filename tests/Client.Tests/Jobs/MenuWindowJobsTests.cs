using GameSparks.Backend;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Jobs {
	// The menu windows' jobs as a player taps through them, on the main menu the boot scene builds.
	public class MenuWindowJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MenuWindowJobsTests(BootedGame game) {
			this.game = game;
		}

		// The reward shows its slots one by one; Continue closes it once they are all out.
		static void ContinueFromTheReward() {
			var rewardGroup = At("RewardView").GetComponent<CanvasGroup>();
			RunUntil(() => {
				EngineHost.RunFrames(30);
				Tap("RewardView/ContinueButton");
				return !rewardGroup.blocksRaycasts;
			});
		}

		[Fact]
		public void TheCharactersButtonShowsTheCharacterStatsItsEquippedKnifeAndUpgradesItsSpecialization() {
			Tap("ButtonsGroup/Buttons/Characters");
			Assert.True(Menu.customizationWindow.IsVisible);
			Assert.Equal("Health", Text("CustomizationWindow(Clone)/stats/stats0/statNameLabelObj"));
			Assert.Equal("100", Text("CustomizationWindow(Clone)/stats/stats0/statValLabelObj"));

			Tap("CustomizationWindow(Clone)/categories/grid/Knife/button");
			Tap("CustomizationWindow(Clone)/customizationInventory/firstColLayout/itemPrefab(Clone)/button");
			Assert.Equal("Knife equipped", Text("CustomizationWindow(Clone)/equipObj/Button/Text"));
			Assert.True(At("CustomizationWindow(Clone)/equipObj/Button").gameObject.activeSelf);

			// Cards for the tree's last two units: SpecTank2 (30), then SpecTank3 (50).
			LobbyBackend.Account["virtualGoods"]["Character0"] = 80;
			game.Lobby.UpdateProfile();
			RunUntil(() => game.Lobby.VirtualGoodsInfo.GetVirtualGoodInfo("Character0").possessionAmount == 80);
			Tap("CustomizationWindow(Clone)/levelObj/trainButton");
			Assert.True(Menu.charactersUpgradeScreen.IsVisible);
			// The 80 cards cover both units, the last one exactly.
			var upgradeText = typeof(Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade.CharacterUpgradeScreen).GetField("upgradeText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Assert.Equal("Skill points: 2", ((Client.UI.ITextMeshProUGUIAdapter)upgradeText.GetValue(Menu.charactersUpgradeScreen)).Text);
			Assert.Contains(Menu.charactersUpgradeScreen.contentRoot.GetComponentsInChildren<Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade.UpgradeScreenUnit>(), unit => unit.name == "SpecTank1");

			// The next unit the character's cards cover: its popup, then the upgrade; then the last unit.
			Tap("CharacterUpgradeTree(Clone)/contentRoot/SpecTank2/Button");
			Assert.Equal("Tank", Text("CharacterUpgradeTree(Clone)/contentRoot/UpgradePopup(Clone)/Name"));
			Tap("CharacterUpgradeTree(Clone)/contentRoot/UpgradePopup(Clone)/Button");
			RunUntil(() => game.Lobby.LocalProfile.CharactersUpgradeData.GetCharacterData(Client.Game.CharacterType.BigGuy).unlockedItems.Contains("SpecTank2"));
			RunUntil(() => Text("CharacterUpgradeTree(Clone)/levelObj/cardsLabelObj") == "50/50");
			Tap("CharacterUpgradeTree(Clone)/contentRoot/SpecTank3/Button");
			Tap("CharacterUpgradeTree(Clone)/contentRoot/UpgradePopup(Clone)/Button");
			RunUntil(() => game.Lobby.LocalProfile.CharactersUpgradeData.GetCharacterData(Client.Game.CharacterType.BigGuy).unlockedItems.Contains("SpecTank3"));
			// At the last level the Tank's status card offers no level-up.
			var levelUpMarker = typeof(Client.MainMenu.UI.CharacterStatus).GetField("levelUpMarker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			RunUntil(() => !((GameObject)levelUpMarker.GetValue(At("CharStatuses(Clone)/statusObjects0").GetComponent<Client.MainMenu.UI.CharacterStatus>())).activeSelf);
		}

		[Fact]
		public void TheChestSlotsOpenTheReadyChestFreeSpeedTheNextUpForGoldAndSendTooLittleGoldToTheShop() {
			var lobby = game.Lobby;
			uint silver = lobby.LocalProfile.silver, gold = lobby.LocalProfile.gold;
			Assert.Equal("Ready", Text("ChestSlots/Slots/Slot0/TimerText"));
			Assert.True(At("ChestSlots/Slots/Slot2/Empty").gameObject.activeSelf);

			Tap("ChestSlots/Slots/Slot0");
			Tap("ChestView/Group/ButtonOpenFree");
			ContinueFromTheReward();
			Assert.Equal(silver + 100, lobby.LocalProfile.silver);

			Tap("ChestSlots/Slots/Slot1");
			Tap("ChestView/Group/ButtonOpenGold");
			ContinueFromTheReward();
			Assert.True(lobby.LocalProfile.gold < gold);
			Assert.Equal(silver + 300, lobby.LocalProfile.silver);

			// The gold chest's speed-up costs more than the gold left: the Shop opens instead.
			Tap("ChestSlots/Slots/Slot3");
			Tap("ChestView/Group/ButtonOpenGold");
			Assert.True(Menu.shop.IsVisible);
		}

		[Fact]
		public void TheShopsFreeGiftShowsItsRewardAndContinueCloses() {
			uint silver = game.Lobby.LocalProfile.silver;
			Tap("ButtonsGroup/Buttons/Shop");
			Tap("Shop/FrameHead/SilverButton");
			// The gift's slot keeps the name of the Gold tab's first product.
			Tap("Shop/FrameBody/Scroll View/Viewport/Content/gold_pack_1");
			ContinueFromTheReward();
			Assert.True(game.Lobby.LocalProfile.silver > silver);
		}

		[Fact]
		public void AStatusCardShowsItsCharacterAndItsEnergyOpensTheEnergyDrinksOneGivenForAnAd() {
			Assert.Equal("Big Guy", Text("CharStatuses(Clone)/statusObjects0/nameLabelObj"));
			Assert.Equal("100/100", Text("CharStatuses(Clone)/statusObjects0/energySlider/energyLabelObj"));
			Tap("CharStatuses(Clone)/statusObjects0/energySliderButton");
			Assert.Equal("Big Guy", Text("EnergyDrinkPopup(Clone)/nameLabelObj"));
			Assert.True(At("EnergyDrinkPopup(Clone)/itemsFiller/layout/objPrefab(Clone)/useButton").gameObject.activeSelf);

			// The ad's drink: the ad shows and the lobby gives the drink.
			var goods = LobbyBackend.Account["virtualGoods"];
			int drinks = (int?)goods["EnergyDrinkAds"] ?? 0;
			Tap("EnergyDrinkPopup(Clone)/itemsFiller/layout/objPrefab(Clone)[1]/adsButton");
			RunUntil(() => (int?)goods["EnergyDrinkAds"] == drinks + 1);
		}

		// What the main screen's special offer button opens: the offers with their contents.
		[Fact]
		public void TheSpecialOfferWindowShowsTheOffersContents() {
			Menu.ShowSpecialOfferWindow();
			RunUntil(() => Text("SpecialOfferWindow/Offers/Offer1/ContentText") == "Energy drink x3\nAdrenaline x1");
		}

		[Fact]
		public void ASilverPackIsBoughtInTheShopForItsGold() {
			uint gold = game.Lobby.LocalProfile.gold, silver = game.Lobby.LocalProfile.silver;
			Tap("ButtonsGroup/Buttons/Shop");
			Tap("Shop/FrameHead/SilverButton");
			Assert.True(At("Shop/FrameBody/Scroll View/Viewport/Content/silver_pack_5").gameObject.activeSelf);
			Tap("Shop/FrameBody/Scroll View/Viewport/Content/silver_pack_1/BuyBtnObj");
			RunUntil(() => game.Lobby.LocalProfile.silver == silver + 1000);
			Assert.Equal(gold - 250, game.Lobby.LocalProfile.gold);
		}

		// The tournament's info signs the player up; once the tournament has ended (its timer asks the lobby), its window pays the reward.
		[Fact]
		public void TheWeeklyTournamentsWindowPaysItsRewardOnceItHasEnded() {
			var weekly = LobbyBackend.Account["weekly"];
			Tap("WeeklyEventInfo/InfoButton");
			RunUntil(() => weekly["current"].HasValues);
			weekly["current"]["endTime"] = 0;
			game.Lobby.UpdateWeeklyEventInfo();
			uint gold = game.Lobby.LocalProfile.gold;
			Tap("Head/Content/IconReturn");
			RunUntil(() => At("WeeklyEventInfo/GetRewardButton").gameObject.activeInHierarchy);
			Tap("WeeklyEventInfo/GetRewardButton");
			RunUntil(() => game.Lobby.LocalProfile.gold == gold + 10);
		}

		[Fact]
		public void TheLandingPopupSelectsOnlyAnOwnedCharacter() {
			Menu.ShowLandingPlacePopup(1);
			EngineHost.RunFrame();
			Tap("LandingPlacePopup(Clone)/characterSelect/buttons1/button");
			Assert.False(At("LandingPlacePopup(Clone)/readyButton").gameObject.activeSelf);
			Tap("LandingPlacePopup(Clone)/characterSelect/buttons0/button");
			EngineHost.RunFrames(31);
			Assert.True(At("LandingPlacePopup(Clone)/characterSelect/buttons0/selectedObj").gameObject.activeSelf);
			Assert.True(At("LandingPlacePopup(Clone)/readyButton").gameObject.activeSelf);
		}

		[Fact]
		public void TheQuestCampaignOpensOnItsChapterInProgressWithTheQuest() {
			// What a tap on the quest's preview card calls once the quest can be finished.
			Menu.ShowQuestCampaignWindow("campaign_1");
			EngineHost.RunFrame();
			Assert.Equal("Chapter 1: The landing", Text("QuestCampaignWindow(Clone)/chapterView/chapterNameLabelObj"));
			Assert.Equal("First match", Text("QuestCampaignWindow(Clone)/chapterView/activeQuestsView/questCardPrefab(Clone)/nameLabelObj"));
		}

		[Fact]
		public void TheMusicSwitchMutesTheMixerAndIsKept() {
			Tap("Head/Content/IconSettings");
			Tap("Settings/Window/MusicButton");
			Main.MasterAudioMixer.GetFloat("MusicVolume", out float music);
			Assert.Equal(-100f, music);
			Assert.Equal(0, PlayerPrefs.GetInt("MusicVolume", 1));
			Tap("Settings/Window/MusicButton");
			Main.MasterAudioMixer.GetFloat("MusicVolume", out music);
			Assert.Equal(0f, music);
		}

		[Fact]
		public void TheNewsWindowSwitchesTabsAndTheFeedOpensItsScreen() {
			Tap("ButtonsGroup/Buttons/Messages");
			Tap("NewsWindow/Buttons/RatingSystem");
			Assert.True(At("NewsWindow/Buttons/RatingSystem/Selected").gameObject.activeSelf);
			Assert.True(At("NewsWindow/Screens/RatingSystem").gameObject.activeSelf);
			Assert.False(At("NewsWindow/Screens/News").gameObject.activeSelf);

			Assert.True(At("Newsfeed/welcome").gameObject.activeSelf);
			Tap("Newsfeed/welcome");
			Assert.True(At("NewsWindow/Screens/News").gameObject.activeSelf);
			Assert.True(Menu.GetNewsScreenSeen(Client.MainMenu.UI.NewsWindow.NewsScreenTheme.News));
		}
	}

	// A level reached in a match: its window opens over the match result, on a boot of its own (two matches are played).
	public class MatchLevelUpJobTests : IClassFixture<BootedGame> {
		public MatchLevelUpJobTests(BootedGame game) {
		}

		internal static void PlayAndLeaveForTheResult() {
			RunUntil(() => Main.CurrentState == Main.State.Game, true);
			EngineHost.RunFrames(30);
			Boot.Program.Tap("HUD(Clone)/SettingsButton(Clone)");
			Boot.Program.Tap("HUD(Clone)/Settings(Clone)/Window/MainMenuButton");
			RunUntil(() => Main.CurrentState == Main.State.MainMenu, true);
		}

		[Fact]
		public void TheSecondMatchsLevelUpWindowTakesItsOkOverTheResult() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			PlayAndLeaveForTheResult();
			// Continue: a player with fewer than three matches goes on into the next search.
			RunUntil(() => {
				EngineHost.RunFrames(30);
				Boot.Program.Tap("MainCanvas/MatchResultView/WindowBg/DefaultRewardButton");
				return Main.CurrentState != Main.State.MainMenu;
			}, true);
			PlayAndLeaveForTheResult();

			RunUntil(() => Text("MatchResultView/LevelUpWindow/Window/LevelText") == "2", true);
			var result = At("MatchResultView").GetComponent<CanvasGroup>();
			Assert.False(result.blocksRaycasts);
			Boot.Program.Tap("MainCanvas/MatchResultView/LevelUpWindow/Window/OkButton");
			EngineHost.RunFrame();
			Assert.True(result.blocksRaycasts);
		}
	}

	// A match's experience that reaches the top level: Back skips the result's cards, and the level's window opens.
	public class MatchTopLevelJobTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchTopLevelJobTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void BackSkipsTheExperienceUpToTheTopLevel() {
			LobbyBackend.Account["level"]["level"] = 4;
			LobbyBackend.Account["level"]["experience"] = 990;
			game.Lobby.UpdateProfile();
			RunUntil(() => game.Lobby.LocalProfile.LevelInfo.level == 4, true);
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			MatchLevelUpJobTests.PlayAndLeaveForTheResult();
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			object result = typeof(Client.MainMenu.MainMenuManager).GetField("matchResultView", flags).GetValue(Menu);
			RunUntil(() => (bool)result.GetType().GetField("showAnimPlaying", flags).GetValue(result), true);
			// Each tap skips a card; the taps run on a thread the test waits for, as a skip that never ends would hold the test.
			Assert.True(System.Threading.Tasks.Task.Run(() => {
				for (int i = 0; i < 5; i++) {
					Boot.Program.Tap("MainCanvas/MatchResultView/Back");
					EngineHost.RunFrames(10);
				}
			}).Wait(30000));
			RunUntil(() => Text("MatchResultView/LevelUpWindow/Window/LevelText") == "5", true);
		}
	}

	// An achievement the first match completes: its reward, then Continue back to the achievements.
	public class MatchAchievementJobTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchAchievementJobTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void AMatchsAchievementPaysItsRewardAndContinueReturnsToTheAchievements() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			MatchLevelUpJobTests.PlayAndLeaveForTheResult();
			RunUntil(() => game.Lobby.MatchResultInfo != null, true);
			EngineHost.RunFrames(60);
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/Achievements");
			Assert.True(Menu.achievementsWindow.IsVisible);
			EngineHost.RunFrames(20);
			var rewardGroup = At("RewardView").GetComponent<CanvasGroup>();
			Boot.Program.Tap("MainCanvas/AchievementsWindow/Body/AchievementScrollView/Viewport/Content/Achievement(Clone)/ReceiveRewardButton");
			RunUntil(() => rewardGroup.blocksRaycasts, true);
			Assert.False(Menu.achievementsWindow.IsVisible);
			RunUntil(() => {
				EngineHost.RunFrames(30);
				Boot.Program.Tap("MainCanvas/RewardView/ContinueButton");
				return !rewardGroup.blocksRaycasts;
			}, true);
			Assert.True(Menu.achievementsWindow.IsVisible);
		}
	}
}
