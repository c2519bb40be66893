using System.Linq;
using Client.MainMenu.UI.Activity;
using Client.MainMenu.UI.PassiveSkills;
using Client.MainMenu.UI.QuestCampaign;
using Client.UI;
using GameSparks.Backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Jobs {
	// The menu's goods as a player taps through them, on the main menu the boot scene builds: the price a window shows is the price charged.
	public class MenuShopJobsTests : IClassFixture<BootedGame> {
		readonly JObject account = LobbyBackend.Account;
		readonly BootedGame game;

		public MenuShopJobsTests(BootedGame game) {
			this.game = game;
		}

		int Currency(string name) => (int)account["currencies"][name];

		static void BackToTheMainScreen() => RunUntil(() => {
			Tap("Head/Content/IconReturn");
			return Menu.characterStatusesView.IsVisible;
		});

		// The reward shows, then Continue closes it once its slots are all out.
		internal static void ContinueFromTheReward() {
			var reward = At("RewardView").GetComponent<CanvasGroup>();
			RunUntil(() => reward.blocksRaycasts);
			RunUntil(() => {
				Tap("RewardView/ContinueButton");
				return !reward.blocksRaycasts;
			});
		}

		// None are owned: Buy, and the booster bought goes into the slot it was chosen in.
		[Fact]
		public void ABoosterSlotShowsTheSilverItsPurchaseCharges() {
			// The slots show from level 2, on the menu built for the level the lobby tells.
			account["level"]["level"] = 2;
			game.Lobby.UpdateProfile();
			RunUntil(() => game.Lobby.LocalProfile.LevelInfo.level == 2);
			var menu = Menu;
			Main.LoadMainMenu(false, false);
			RunUntil(() => Menu != menu && Main.CurrentState == Main.State.MainMenu);
			Menu.ShowLandingPlacePopup(1);
			EngineHost.RunFrame();
			// Each slot shown holds one of the game's boosters: a tap on it opens that booster's purchase.
			Assert.All(At("LandingPlacePopup(Clone)/passiveSkillSet").GetComponentsInChildren<SkillSlot>(), slot => Assert.NotNull(slot.CurrentSkill));
			Tap("LandingPlacePopup(Clone)/passiveSkillSet/Slot1/button");
			Assert.Equal("300", Text("LandingPlacePopup(Clone)/purchaseBoosterPopup/costLabelObj"));
			int silver = Currency("Silver");
			Tap("LandingPlacePopup(Clone)/purchaseBoosterPopup/buyButton");
			RunUntil(() => Currency("Silver") != silver);
			Assert.Equal(silver - 300, Currency("Silver"));
			EngineHost.RunFrames(2);
			Assert.Equal("1", Text("LandingPlacePopup(Clone)/passiveSkillSet/Slot1/countLabelObj"));
		}

		// The drinks held are used first: the card offers to buy only what is not held.
		[Fact]
		public void TheEnergyDrinkCardShowsTheGoldItsPurchaseCharges() {
			const string card = "EnergyDrinkPopup(Clone)/itemsFiller/layout/objPrefab(Clone)/";
			BackToTheMainScreen();
			Tap("CharStatuses(Clone)/statusObjects0/energySliderButton");
			Assert.Equal("5", Text(card + "costLabelObj"));
			RunUntil(() => {
				Tap(card + "useButton");
				return At(card + "buyButton").gameObject.activeSelf;
			});
			int gold = Currency("Gold");
			Tap(card + "buyButton");
			RunUntil(() => Currency("Gold") != gold);
			Assert.Equal(gold - 5, Currency("Gold"));
		}

		// The speed-up's cost shows on its button, there only while a craft runs.
		[Fact]
		public void ACraftsSpeedUpChargesTheGoldItsLabelShows() {
			const string label = "CraftWindow(Clone)/descrBlock/speedUpButton/speedUpCostLabelObj";
			Tap("ButtonsGroup/Buttons/Craft");
			Assert.False(At(label).gameObject.activeInHierarchy);
			Tap("CraftWindow(Clone)/descrBlock/startCraftButton");
			RunUntil(() => At(label).gameObject.activeInHierarchy);
			int gold = Currency("Gold"), shown = int.Parse(Text(label));
			Tap("CraftWindow(Clone)/descrBlock/speedUpButton");
			RunUntil(() => account["craft"]["result"].Type == JTokenType.Null);
			Assert.Equal(gold - shown, Currency("Gold"));
		}

		// The Shop's pack of five tiers is sold at the season's first tier; the head then shows the gold left (the lobby's
		// currenciesInfo), and the season tab the last tier full.
		[Fact]
		public void TheFiveTierPackIsBoughtAndTheSeasonTabShowsTheTierReached() {
			Tap("ButtonsGroup/Buttons/Shop");
			Tap("Shop/FrameHead/SeasonTierButton");
			var content = At("Shop/FrameBody/Scroll View/Viewport/Content");
			var pack = Enumerable.Range(0, content.childCount).Select(content.GetChild).Last(item => item.name == "Season tier item");
			Assert.Equal("40", pack.Find("BuyBtnObj/CostText").GetComponent<ITextMeshProUGUIAdapter>().Text);
			int gold = Currency("Gold");
			Tap("Shop/FrameBody/Scroll View/Viewport/Content/Season tier item[1]/BuyBtnObj");
			RunUntil(() => Currency("Gold") != gold);
			Assert.Equal(gold - 40, Currency("Gold"));
			RunUntil(() => Text("Head/Content/GoldText") == (gold - 40).ToString());

			Menu.activityWindow.SetTab(ActivityWindow.TabType.Season);
			Menu.ShowActivityWindow();
			RunUntil(() => Text("ActivityWindow/SeasonTab/Tier") == "5");
			Assert.Equal("100/100", Text("ActivityWindow/SeasonTab/BattleTokens"));
		}

		// Chapter 1's quest and the chapter claimed, chapter 2 started: its quests' cards show, and the main screen's
		// preview cards each show their own reward.
		[Fact]
		public void TheSecondChapterStartsWithItsQuestCardsAndTheirRewards() {
			const string quest = "QuestCampaignWindow(Clone)/chapterView/activeQuestsView/questCardPrefab(Clone)/button";
			account["gameEvents"]["matchPlayed"]["count"] = 1;
			game.Lobby.UpdateProfile();
			Menu.ShowQuestCampaignWindow("campaign_1");
			RunUntil(() => At(quest).gameObject.activeInHierarchy);
			Tap(quest);
			ContinueFromTheReward();
			Tap("QuestCampaignWindow(Clone)/chapterView/finishChapterScreen/finishButton");
			ContinueFromTheReward();
			Tap("QuestCampaignWindow(Clone)/chapterView/startChapterScreen/startButton");
			var cards = At("QuestCampaignWindow(Clone)/chapterView/activeQuestsView");
			RunUntil(() => cards.GetComponentsInChildren<QuestCard>().Count(card => card.Entity != null) == 2);

			BackToTheMainScreen();
			var rewards = At("QuestsPreviewView/ScrollView/Layout/quest_wins").GetComponentsInChildren<RewardItemView>().Where(item => item.transform.parent.name == "layout");
			Assert.Equal(new[] { "1", "20" }, rewards.Select(item => item.transform.Find("amountLabelObj").GetComponent<ITextMeshProUGUIAdapter>().Text));
		}
	}
}
