using Client.UI;
using GameSparks.Backend;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Jobs {
	// The menu's goods and upgrades as a player taps through them, on the main menu the boot scene builds: the price shown
	// is the price charged.
	public class MenuGoodsJobsTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MenuGoodsJobsTests(BootedGame game) {
			this.game = game;
		}

		// The Characters window's second skin is a lobby good at the silver price shown: bought and equipped. The parachute
		// then costs more than the silver left, and the Shop opens.
		[Fact]
		public void ASkinIsBoughtForSilverAndEquippedAndTooLittleSilverOpensTheShop() {
			Tap("ButtonsGroup/Buttons/Characters");
			Menu.customizationWindow.SetCharacter(Client.Game.CharacterType.BigGuy);
			Tap("CustomizationWindow(Clone)/skinsButton");
			Tap("CustomizationWindow(Clone)/customizationInventory/secondColLayout/itemPrefab(Clone)/button");
			Assert.Equal("600", Text("CustomizationWindow(Clone)/equipObj/Button/CostObject/Text"));
			Tap("CustomizationWindow(Clone)/equipObj/Button");
			RunUntil(() => game.Lobby.LocalProfile.CharactersUpgradeData.GetCharacterData(Client.Game.CharacterType.BigGuy).specializationDict["SpecTank"].skin == "BigGuySkin");
			EngineHost.RunFrame();
			Assert.Equal(400u, game.Lobby.LocalProfile.silver);
			Assert.Equal("Equipped", Text("CustomizationWindow(Clone)/equipObj/Button/Text"));

			Tap("CustomizationWindow(Clone)/categories/grid/Parachute/button");
			Tap("CustomizationWindow(Clone)/customizationInventory/secondColLayout/itemPrefab(Clone)/button");
			Tap("CustomizationWindow(Clone)/equipObj/Button");
			Assert.True(Menu.shop.IsVisible);
		}

		// The second character's upgrade tree: its skill unit, locked, opens its popup with the skill's name, its button
		// unavailable.
		[Fact]
		public void ALockedSkillUnitOfTheUpgradeTreeShowsItsPopup() {
			Tap("ButtonsGroup/Buttons/Characters");
			Tap("CustomizationWindow(Clone)/characterSwitch/btnRight/button");
			Tap("CustomizationWindow(Clone)/levelObj/trainButton");
			Tap("CharacterUpgradeTree(Clone)/contentRoot/skill_ExtraHealth/Button");
			Assert.Equal("Extra health", Text("CharacterUpgradeTree(Clone)/contentRoot/UpgradePopup(Clone)/Name"));
			Assert.Equal("Unavailable", At("CharacterUpgradeTree(Clone)/contentRoot/UpgradePopup(Clone)/Button").GetComponentInChildren<ITextMeshProUGUIAdapter>(true).Text);
		}
	}

	// A character taken from its status card, on the main screen of a boot of its own.
	public class CharacterUnlockJobTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public CharacterUnlockJobTests(BootedGame game) {
			this.game = game;
		}

		// A character taken from its status card with 10 of the 5 cards it needs keeps the other 5.
		[Fact]
		public void ACharacterTakenFromItsStatusCardSpendsItsCards() {
			LobbyBackend.Account["virtualGoods"]["Character1"] = 10;
			game.Lobby.UpdateProfile();
			RunUntil(() => game.Lobby.VirtualGoodsInfo.GetVirtualGoodInfo("Character1").possessionAmount == 10);
			EngineHost.RunFrames(2);
			Tap("CharStatuses(Clone)/statusObjects1/takeCharacterButton");
			RunUntil(() => game.Lobby.LocalProfile.CharactersUpgradeData.GetCharacterData(Client.Game.CharacterType.SpecialForce).unlockedItems.Count == 1);
			Assert.Equal(5, game.Lobby.VirtualGoodsInfo.GetVirtualGoodInfo("Character1").possessionAmount);
		}
	}
}
