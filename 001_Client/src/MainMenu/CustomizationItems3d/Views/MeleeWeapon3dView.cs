/*
 * Knife category view with no model of its own. Items, unlock state and visibility are forwarded
 * to the shared characters view, so the knife is shown on the target character. Hiding restores
 * that character's default weapon.
 */
using UnityEngine;
using Client.Lobby.CharCustomization;
using Client.Game;

namespace Client.MainMenu.CustomizationItems3d.Views {

	internal class MeleeWeapon3dView : CustomizationCategory3dView {

		private CharactersView charactersView;

		/// <summary>
		/// The base constructor calls the SetItem override before charactersView is assigned.
		/// Enabled is still false then, so the default knife is only stored.
		/// </summary>
		public MeleeWeapon3dView(CharactersView charactersView) : base(ItemType.Knife) {
			this.charactersView = charactersView;
		}

		public override bool Unlocked {
			set {
				charactersView.WeaponUnlocked = value;
			}
		}

		public override bool CheckCategoryCompatible(CustomizationCategory3dView view) {
			// Also accepting the characters view keeps the character visible while the knife
			// category is active.
			return base.CheckCategoryCompatible(view) || view == charactersView;
		}

		public override void Hide() {
			this.charactersView.SetDefaultWeapon();
			Enabled = false;
		}

		public override void SetItem(ItemData itemData) {
			curItemData = itemData;
			if(this.Enabled) {
				charactersView.SetWeapon(curItemData);
			}
		}

		public override void Show() {
			Enabled = true;
			charactersView.Show();
			charactersView.SetWeapon(curItemData);
		}
	}
}
