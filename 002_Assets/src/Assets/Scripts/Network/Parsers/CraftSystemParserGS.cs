/*
 * Parses crafting data from GameSparks script data. ParseRecipes turns a config object, keyed by
 * result name, into recipes plus a gold cost per minute of speed-up. ParsePlayerData reads the
 * player's current craft result and finish time into a PlayerCraftData. Both methods log a warning
 * and return empty or unchanged output when the script data is null.
 */
using System;
using System.Collections.Generic;
using Client.Lobby.CraftSystem;
using GameSparks.Core;
using UnityEngine;

namespace Assets.Scripts.Network.Parsers
{
    class CraftSystemParserGS
    {
        private const string featureKey = "CraftSystem";
        private const string recipesKey = "CraftSystemConfig";
        private const string privateDataKey = "CraftSystemPrivateData";
        private const string speedUpCostKey = "CraftSystemSpeedUpCost";

        private static class RecipeSet
        {
            public const string resources = "resources";
            public const string duration = "duration";
            public const string category = "category";
            public const string isUpgradable = "isUpgradable";
            public const string constraintVGood = "constraintVGood";
            public const string constraintVGoodAmount = "constraintVGoodAmount";
        }

        private static class PrivateDataSet
        {
            public const string finishTimestamp = "finishTimestamp";
            public const string result = "result";
        }

        public CraftSystemParserGS() {}

        public CraftRecipes ParseRecipes(GSData scriptData)
        {
            CraftRecipes recipes = new CraftRecipes();

            if (scriptData == null)
            {
                Debug.LogWarning("ScriptData == null!");
                return recipes;
            }

            GSData recipesData = scriptData.GetGSData(recipesKey);

            // An absent or empty config returns a recipe set with no entries and leaves the
            // speed-up cost unset.
            if (recipesData == null || recipesData.BaseData == null || recipesData.BaseData.Keys.Count == 0)
            {
                return recipes;
            }
            
            Type recipeCategoryType = typeof(RecipeCategory);

            foreach (var pair in recipesData.BaseData)
            {
                string key = pair.Key;

                GSData recipeSet = (GSData)pair.Value;
                // Entries that are null or have no resources object are skipped rather than added.
                if (recipeSet == null)
                    continue;

                GSData resourcesSet = recipeSet.GetGSData(RecipeSet.resources);
                if (resourcesSet == null)
                    continue;

                string constraintVGood = recipeSet.GetString(RecipeSet.constraintVGood);
                int constraintVGoodAmount = recipeSet.GetInt(RecipeSet.constraintVGoodAmount) ?? 0;
                Recipe recipe = new Recipe
                {
                    Result = key,
                    Category = (RecipeCategory)Enum.Parse(recipeCategoryType, recipeSet.GetString(RecipeSet.category)),
                    Resources = new KeyValuePair<string, int>[resourcesSet.BaseData.Count],
                    Duration = TimeSpan.FromMilliseconds(recipeSet.GetDouble(RecipeSet.duration) ?? 0),
                    IsUpgradable = recipeSet.GetBoolean(RecipeSet.isUpgradable) ?? false,
                    ConstraintVGood = new KeyValuePair<string, int>(constraintVGood, constraintVGoodAmount)
                };
                
                int res = 0;
                foreach (var resourcePair in resourcesSet.BaseData)
                {
                    // The array is sized to the resource count, so each entry fills one slot.
                    // Every amount is unboxed as a double and truncated, so 2.9 becomes 2.
                    recipe.Resources[res++] = new KeyValuePair<string, int>(resourcePair.Key, (int)(double)resourcePair.Value);
                }

                recipes.AddRecipe(recipe);
            }

            // A missing cost becomes -1, while the other numeric fields default to zero.
            recipes.SpeedUpPerMinuteCostGold = scriptData.GetInt(speedUpCostKey) ?? -1;

            return recipes;
        }

        public PlayerCraftData ParsePlayerData(GSData scriptData)
        {
            PlayerCraftData playerData = new PlayerCraftData();
            // Wraps the ref overload around a fresh object, which is returned untouched when the
            // input is null or the data is missing.
            ParsePlayerData(scriptData, ref playerData);
            return playerData;
        }

        public void ParsePlayerData(GSData scriptData, ref PlayerCraftData playerData)
        {
            if (scriptData == null)
            {
                Debug.LogWarning("ScriptData == null!");
                return;
            }

            // Without the private data object the record is left as it was, and its Version is not
            // bumped.
            GSData features = scriptData.GetGSData(privateDataKey);

            if (features == null)
                return;

            playerData.Result = features.GetString(PrivateDataSet.result);

            long finishTimestamp = features.GetLong(PrivateDataSet.finishTimestamp) ?? 0;
            // The finish timestamp is in Unix epoch milliseconds, UTC: 60000 gives one minute past
            // the epoch, and a missing value gives the epoch itself.
            playerData.FinishTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).
                AddMilliseconds(finishTimestamp);

            // Version goes up by one only when private data was found and applied.
            playerData.Version += 1;
        }
    }
    
    
}
