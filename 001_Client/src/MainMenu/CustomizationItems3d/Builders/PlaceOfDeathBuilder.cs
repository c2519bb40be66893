/*
 * Builds a new chest model for each item from the prefab whose resource name matches the item
 * name; the base class destroys the previous model first.
 */
namespace Client.MainMenu.CustomizationItems3d.Builders
{
	using System;
	using UnityEngine;
	using Lobby.CharCustomization;


	internal class PlaceOfDeathBuilder : ItemBuilder
	{
		private const string prefabsPath = "Prefabs/Chest/MainMenu/";

		protected override Transform Create(ItemData itemData)
		{
			return UnityEngine.Object.Instantiate(Resources.Load<Transform>(prefabsPath + itemData.name));
		}
	}
}
