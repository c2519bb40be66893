/*
 * Builds the main-menu character model for a skin item. It instantiates the prefab for the item's
 * character type once, then swaps skins on that same instance until the character type changes.
 */
namespace Client.MainMenu.CustomizationItems3d.Builders
{
	using System;
	using Game;
	using Lobby.CharCustomization;
	using UnityEngine;
	using Object = UnityEngine.Object;

	internal class Character3dBuilder : ItemBuilder
	{
		private static string prefabsPath = "Prefabs/Characters/MainMenu/";

		private CharacterSkinnedMeshCreator.ISkinnedMeshCreateOperation skinOperation;
		private CharacterType                                           curCharacterType;

		public Character3dBuilder()
		{
			// clean level prefab cache
			var values = (CharacterType[])Enum.GetValues(typeof(CharacterType));
			// Each character prefab is instantiated and destroyed at once, once per enum value;
			// types with no prefab are skipped.
			foreach(var value in values)
			{
				var tr = this.CreateInstance(value);
				if(tr)
					Object.Destroy(tr.gameObject);
			}
		}

		#region Overrides of ItemBuilder

		protected override Transform Create(ItemData itemData)
		{
			var info = itemData as SkinItemData;
			if(!info)
				throw new ArgumentException("Skin item must have "+typeof(SkinItemData)+" type");

			Transform newInstance = instance;
			if(!newInstance)
			{
				newInstance = this.CreateInstance(info.characterType);
				// The mesh operation is kept so later skin changes on this instance can go through
				// RequestReplace.
				this.skinOperation = CharacterSkinnedMeshCreator.RequestCreate(newInstance, itemData.name);
				this.curCharacterType = info.characterType;
			}
			else
			{
				CharacterSkinnedMeshCreator.RequestReplace(this.skinOperation, info.skinName);
			}

			return newInstance;
		}

		private Transform CreateInstance(CharacterType type)
		{
			var go = Resources.Load<Transform>(prefabsPath + type);
			if(!go)
				return null;

			return Object.Instantiate(go);
		}

		protected override bool CheckDestroyCurInstance(ItemData newItemData)
		{
			if(!(newItemData is SkinItemData))
				return false;

			var skinItemData = (SkinItemData)newItemData;
			// The old model is destroyed only when the character type differs, so same-type skin
			// changes reuse it; non-skin data never destroys it.
			return this.curCharacterType != skinItemData.characterType && base.CheckDestroyCurInstance(newItemData);
		}

		#endregion
	}
}
