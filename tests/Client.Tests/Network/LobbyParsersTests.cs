/*
 * Verifies that the GameSparks lobby parsers fall back to defaults on empty data: zero gold, level
 * 1 with no rewards, no recipes and a craft data version of 0.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Network.Parsers;
using GameSparks.Core;
using Xunit;

namespace Client.Tests.Network {
	public class LobbyParsersTests {
		[Fact]
		public void ParsersFallBackWhenFieldsAreMissing() {
			var empty = new GSData();
			Assert.Equal(0, new CurrenciesParserGS(empty).GoldAmount);
			var level = new LevelInfoParserGS().GetProfileLevelInfo(empty);
			Assert.Equal(1, level.level);
			Assert.Empty(level.availableLevelRewards);
			Assert.Empty(new CraftSystemParserGS().ParseRecipes(empty).GetRecipes());
			// Null input to the recipe parser is expected to behave like empty data.
			Assert.Empty(new CraftSystemParserGS().ParseRecipes(null).GetRecipes());
			var craft = new CraftSystemParserGS().ParsePlayerData(empty);
			Assert.Equal(0, craft.Version);
		}
	}
}
