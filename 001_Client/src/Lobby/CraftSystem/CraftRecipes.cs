/*
 * Stores crafting recipes keyed by result name and answers lookups by name or by category flags. A
 * Recipe lists resource costs as name/amount pairs, plus an optional constraining virtual good.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Lobby.CraftSystem
{
	public class Recipe
	{
		public string Result { get; set; }
		public KeyValuePair<string,int>[] Resources { get; set; }
		public KeyValuePair<string,int> ConstraintVGood { get; set; }
		public TimeSpan Duration { get; set; }
		public RecipeCategory Category { get; set; }
		public Boolean IsUpgradable { get; set; }

		/// <summary>
		/// Linear search for the first matching resource key; amount is 0 when the key is absent or
		/// Resources is null.
		/// </summary>
		public Boolean GetHasResource(string resource, out int amount)
		{
			amount = 0;
			if (Resources == null)
				return false;
			for (int i = 0; i < Resources.Length; i++) {
				if (Resources [i].Key.Equals (resource)) {
					amount = Resources [i].Value;
					return true;
				}
			}
			return false;
		}

		public Boolean GetHasConstraints()
		{
			// ConstraintVGood is a struct pair, so an unset one has a null key and yields false.
			return !String.IsNullOrEmpty (ConstraintVGood.Key);
		}
	}

	public class CraftRecipes
	{
		private Dictionary<string,Recipe> recipes = new Dictionary<string, Recipe>();

		public int SpeedUpPerMinuteCostGold{ get; set; }

		public void Clear()
		{
			recipes.Clear ();
		}

		/// <summary>
		/// A recipe with an existing result replaces the stored one; a null Result throws from the
		/// dictionary.
		/// </summary>
		public void AddRecipe(Recipe recipe){
			if (recipes.ContainsKey (recipe.Result)) {
				recipes [recipe.Result] = recipe;
				return;
			}
			recipes.Add (recipe.Result, recipe);
		}

		public Recipe GetRecipe(string name){
			if (string.IsNullOrEmpty (name))
				return null;
			Recipe result;
			if (recipes.TryGetValue(name, out result)) {
				return result;
			}
			return null;
		}

		public Recipe[] GetRecipes()
		{
			return recipes.Values.ToArray ();
		}

		public Recipe[] GetRecipes(RecipeCategory category)
		{
			// Category is tested as a bit flag: a recipe matches when it shares any bit with the
			// given mask.
			return recipes.Where (pair => pair.Value != null && (pair.Value.Category & category) != 0).Select (pair => pair.Value).ToArray ();
		}
	}
}
