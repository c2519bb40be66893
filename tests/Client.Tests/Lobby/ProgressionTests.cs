/*
 * Tests lobby progression data on its own, with no booted game: level tables, profile level
 * rewards, craft recipes, and rating ranks and leagues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Lobby;
using Client.Lobby.CharLevel;
using Client.Lobby.CraftSystem;
using Xunit;

namespace Client.Tests.Lobby {
	public class ProgressionTests {
		[Fact]
		public void LevelsArePaddedAndFoundByExperience() {
			var levels = new LevelsInfo();
			levels.SetLevelInfo(new LevelInfo { level = 1, expRequirement = 0 });
			// Level 2 is never set, so the table pads it. Asking for it, or for a level past the
			// maximum, gives an entry whose level is 0, while asking for 0 gives level 1.
			levels.SetLevelInfo(new LevelInfo { level = 3, expRequirement = 300 });

			Assert.Equal(3, levels.MaxLevel);
			Assert.Equal(0, levels.GetLevelInfo(2).level);
			Assert.Equal(1, levels.GetLevelInfo(0).level);
			Assert.Equal(0, levels.GetLevelInfo(4).level);
			// Experience 299 lies below level 3's requirement of 300, so the match is the padded
			// level 2, reported with level 0.
			Assert.Equal(3, levels.GetLevelByExp(300).level);
			Assert.Equal(0, levels.GetLevelByExp(299).level);
			// Level 0 is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => levels.SetLevelInfo(new LevelInfo { level = 0 }));

			var profile = new ProfileLevelInfo { availableLevelRewards = new[] { 2, 3 } };
			Assert.True(profile.IsRewardAvailable(3));
			Assert.False(profile.IsRewardAvailable(4));
			// A profile with no reward list has no reward available.
			Assert.False(new ProfileLevelInfo().IsRewardAvailable(1));
		}

		[Fact]
		public void RecipesAreFoundByNameAndCategoryFlags() {
			var recipes = new CraftRecipes();
			recipes.AddRecipe(new Recipe { Result = "Drink", Category = RecipeCategory.EnergyDrink, Resources = new[] { new KeyValuePair<string, int>("Herb", 3) } });
			recipes.AddRecipe(new Recipe { Result = "Plate", Category = RecipeCategory.Base | RecipeCategory.Resource });
			// A second recipe with the same Result replaces the first, so two recipes remain and
			// the Base|Resource Plate is gone.
			recipes.AddRecipe(new Recipe { Result = "Plate", Category = RecipeCategory.Base, ConstraintVGood = new KeyValuePair<string, int>("Workshop", 1) });

			Assert.Equal(2, recipes.GetRecipes().Length);
			// A category mask matches recipes that share any flag with it: Base|Skill finds the
			// Base Plate, while Resource now finds nothing.
			Assert.Equal(new[] { "Plate" }, recipes.GetRecipes(RecipeCategory.Base | RecipeCategory.Skill).Select(r => r.Result));
			Assert.Empty(recipes.GetRecipes(RecipeCategory.Resource));
			Assert.Null(recipes.GetRecipe(""));
			// Only the replacing Plate has a constraint good, so it alone reports constraints.
			Assert.True(recipes.GetRecipe("Plate").GetHasConstraints());
			Assert.False(recipes.GetRecipe("Drink").GetHasConstraints());

			int amount;
			Assert.True(recipes.GetRecipe("Drink").GetHasResource("Herb", out amount));
			Assert.Equal(3, amount);
			Assert.False(recipes.GetRecipe("Plate").GetHasResource("Herb", out amount));
		}

		static RatingSystemInfo Rating() {
			// Rank 0 has leagues at 100–199 and 200–299. Rank 1 has one league from 300 whose
			// maxPoints is -1, and the tests place 5000 in it.
			return new RatingSystemInfo {
				ranksInfo = new[] {
					new RankInfo { leagues = new[] { new LeagueInfo { minPoints = 100, maxPoints = 199 }, new LeagueInfo { minPoints = 200, maxPoints = 299 } } },
					new RankInfo { leagues = new[] { new LeagueInfo { minPoints = 300, maxPoints = -1, rewardName = "top" } } }
				}
			};
		}

		[Fact]
		public void RatingFindsTheLeagueAndItsNeighbours() {
			var rating = Rating();
			// 250 is rank 0, league 1. The next league is rank 1's league 0, and the previous is
			// rank 0's league 0.
			var details = rating.GetUserRatingDetails(250);
			Assert.Equal(0, details.currentRankNum);
			Assert.Equal(1, details.currentLeagueNum);
			Assert.Equal(1, details.nextRankNum);
			Assert.Equal(0, details.nextLeagueNum);
			Assert.Equal(0, details.prevLeagueNum);
			Assert.False(details.IsMaxScore);

			// 5000 is in the last league, so IsMaxScore holds and the previous league is rank 0's
			// league 1.
			var top = rating.GetUserRatingDetails(5000);
			Assert.True(top.IsMaxScore);
			Assert.Equal(0, top.prevRankNum);
			Assert.Equal(1, top.prevLeagueNum);

			// A score of 40 is below every league, so the rank is -1 and the next rank is 0. The
			// league reported for rank -1 ends at 99, one below the first league's 100.
			rating.score = 40;
			var unranked = rating.GetUserRatingDetails();
			Assert.Equal(-1, unranked.currentRankNum);
			Assert.Equal(0, unranked.nextRankNum);
			Assert.Equal(99, rating.GetCurrentLeagueInfo().maxPoints);
			Assert.Equal(99, rating.GetLeagueInfo(-1, 0).maxPoints);
			// An out-of-range rank gives a league with no reward name, not null.
			Assert.Null(rating.GetLeagueInfo(5, 0).rewardName);
			Assert.Equal("top", rating.GetLeagueInfo(1, 0).rewardName);
		}
	}
}
