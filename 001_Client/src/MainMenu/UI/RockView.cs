/*
 * Shows a scene rock object while at least one view flag is set. It hides a scene chest while the
 * Chest or PlaceOfDeath flag is set, so Skin alone leaves the chest visible.
 */
namespace Client.MainMenu.UI
{
	using System;
	using UnityEngine;

	internal sealed class RockView
	{
		private readonly GameObject rockObj;
		private readonly GameObject specialForceChest;

		private ViewFlags viewFlags;
		private ViewFlags hideChestFlags = ViewFlags.Chest | ViewFlags.PlaceOfDeath;

		internal RockView()
		{
			this.rockObj = GameObject.Find("UI_Rock");
			this.specialForceChest = GameObject.Find("Ammo_Box_v1 (2)");
			rockObj.SetActive(false);
		}

		internal void EnableViewFlags(ViewFlags flags)
		{
			// The rock is toggled only when the flag set changes between empty and non-empty.
			var currentVisible = viewFlags != 0;
			viewFlags |= flags;
			if (!currentVisible && viewFlags != 0)
			{
				rockObj.SetActive(true);
			}
			UpdateSpecialForceChest();
		}

		internal void DisableViewFlags(ViewFlags flags)
		{
			var currentVisible = viewFlags != 0;
			viewFlags &= ~flags;
			if (currentVisible && viewFlags == 0)
			{
				rockObj.SetActive(false);
			}
			UpdateSpecialForceChest();
		}

		private void UpdateSpecialForceChest()
		{
			this.specialForceChest.SetActive((viewFlags & hideChestFlags) == 0);
		}

		[Flags]
		internal enum ViewFlags
		{
			Skin = 0x1,
			Chest = 0x2,
			PlaceOfDeath = 0x4
		}
	}
}
