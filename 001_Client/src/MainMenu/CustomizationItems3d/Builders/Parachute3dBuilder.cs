/*
 * Shows parachutes by keeping a single prefab instance and retexturing it with the texture named
 * after the item.
 */
namespace Client.MainMenu.CustomizationItems3d.Builders
{
	using System;
	using Lobby.CharCustomization;
	using UnityEngine;


	internal class Parachute3dBuilder : ItemBuilder
	{
		private const string prefabPath = "Prefabs/parachuteMenu";
		private const string materialsPath = "Textures/Parachutes/";
		protected override Transform Create(ItemData itemData)
		{
			var newInstance = this.instance;
			if(!newInstance)
			{
				newInstance = Resources.Load<Transform>(prefabPath);
				newInstance = UnityEngine.Object.Instantiate(newInstance);
			}

			// A missing texture loads as null and is assigned as is.
			var texture = Resources.Load<Texture>(materialsPath + itemData.name);
			newInstance.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture = texture;
			return newInstance;
		}

		protected override bool CheckDestroyCurInstance(ItemData newItemData)
		{
			// Never destroying lets Create reuse the existing instance for every parachute.
			return false;
		}
	}
}
