using System.Reflection;
using Client.MainMenu;
using Client.MainMenu.UI;
using GameSparks.Backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Jobs {
	// The access goods the menu buys by itself at their level, on the main menu the boot scene builds.
	public class MenuCurrencyJobsTests : IClassFixture<BootedGame> {
		readonly JObject account = LobbyBackend.Account;
		readonly BootedGame game;

		public MenuCurrencyJobsTests(BootedGame game) {
			this.game = game;
		}

		int Silver => (int)account["currencies"]["Silver"];

		// At level 3 the rating's access is bought for no silver; the level's reward, taken on the levels map, adds its silver, and its Continue opens the rating.
		[Fact]
		public void AtLevelThreeTheRatingAccessIsFreeAndTheLevelsRewardOpensTheRating() {
			int silver = Silver;
			account["level"]["level"] = 3;
			account["level"]["levelRewards"] = new JArray(3);
			game.Lobby.UpdateProfile();
			RunUntil(() => game.Lobby.LocalProfile.LevelInfo.level == 3);
			// The menu built for that level (its levels map is built once for a profile's level).
			var menu = Menu;
			Main.LoadMainMenu(false, false);
			RunUntil(() => Menu != menu && Main.CurrentState == Main.State.MainMenu && game.Lobby.IsRatingAccessed);
			EngineHost.RunFrames(30);
			Assert.Equal(silver, Silver);
			Tap("Head/Content/LevelBlock/button");
			Tap("LevelsMap/ScrollView/Viewport/Content/Level(Clone)[2]/GetRewardButton");
			RunUntil(() => Silver == silver + 300);
			MenuShopJobsTests.ContinueFromTheReward();
			var rating = (MenuView)typeof(MainMenuManager).GetField("ratingWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menu);
			Assert.True(rating.IsVisible);
		}
	}
}
