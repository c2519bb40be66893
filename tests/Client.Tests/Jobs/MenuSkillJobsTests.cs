using System.Reflection;
using Client.MainMenu;
using GameSparks.Backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Jobs {
	// The boosters and skills jobs as a player taps through them, on the main menu the boot scene builds.
	public class MenuSkillJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;
		readonly JObject account = LobbyBackend.Account;

		public MenuSkillJobsTests(BootedGame game) {
			this.game = game;
		}

		// The Characters window's open passive slot takes the skill the character holds; its info upgrades it with the silver
		// and parts the account holds, and the next level, which costs more than that, opens the purchase of what is missing.
		[Fact]
		public void ASkillIsEquippedIntoItsSlotAndUpgradedUntilResourcesRunShort() {
			var tank = account["characterUpgradeData"]["0"];
			Tap("ButtonsGroup/Buttons/Characters");
			Tap("CustomizationWindow(Clone)/passiveSkills/layout/slotsPrefab(Clone)/button");
			Tap("CustomizationWindow(Clone)/skillsInventory/layout/itemPrefab(Clone)/equipButton");
			RunUntil(() => (string)tank["specializations"]["SpecTank"]["skills"][0] == "skill_ExtraHealth");
			EngineHost.RunFrame();
			Assert.True(At("CustomizationWindow(Clone)/passiveSkills/layout/slotsPrefab(Clone)/skillIcon").gameObject.activeSelf);

			Tap("CustomizationWindow(Clone)/skillsInventory/layout/itemPrefab(Clone)/infoButton");
			Assert.Equal("Extra health", Text("SkillUpgradeWindow(Clone)/skillName"));
			Tap("SkillUpgradeWindow(Clone)/button", true);
			RunUntil(() => (int?)tank["skillLevels"]["skill_ExtraHealth"] == 2);
			EngineHost.RunFrames(60);
			Assert.Equal("Lvl 2", Text("SkillUpgradeWindow(Clone)/left"));

			var purchase = (Client.MainMenu.UI.MenuViewMonoBehaviour)typeof(MainMenuManager).GetField("purchaseResourcesPopup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menu);
			Tap("SkillUpgradeWindow(Clone)/button", true);
			Assert.True(purchase.IsVisible);
		}
	}

	// A character's gathered resources, brought home from a match and taken from its status card: a boot of its own.
	public class CharacterResourcesJobTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public CharacterResourcesJobTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void TheAnomalyACharacterGatheredIsTakenHomeAndFromItsStatusCard() {
			var goods = LobbyBackend.Account["virtualGoods"];
			int anomalies = (int)goods["AnomalyResource"];
			JoinFromWorldMap();
			// Dropped at once, the player lands beside the anomaly and gathers it standing there.
			Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => LobbyBackend.CurrentMatch["resources"] != null, true);
			Boot.Program.Tap("HUD(Clone)/SettingsButton(Clone)");
			Boot.Program.Tap("HUD(Clone)/Settings(Clone)/Window/MainMenuButton");
			RunUntil(() => Main.CurrentState == Main.State.MainMenu && game.Lobby.MatchResultInfo != null, true);

			// The result, the trip home fast-travelled, the world map's next search cancelled, and back to the main screen.
			var takeReward = At("CharStatuses(Clone)/statusObjects0/takeRewardButton").gameObject;
			RunUntil(() => {
				EngineHost.RunFrames(15);
				foreach (string path in new[] { "MatchResultView/LevelUpWindow/Window/OkButton", "MatchResultView/WindowBg/DefaultRewardButton",
					"MatchResourcesResultPopup(Clone)/fastTravelButton", "WorldMapWindow/Matchmaking/CancelButton", "Head/Content/IconReturn" })
					Boot.Program.Tap("MainCanvas/" + path);
				return takeReward.activeInHierarchy && Menu.characterStatusesView.IsVisible;
			}, true);
			var rewardGroup = At("RewardView").GetComponent<CanvasGroup>();
			Boot.Program.Tap("MainCanvas/CharStatuses(Clone)/statusObjects0/takeRewardButton");
			RunUntil(() => rewardGroup.blocksRaycasts);
			Assert.True((int)goods["AnomalyResource"] > anomalies);
		}
	}
}
