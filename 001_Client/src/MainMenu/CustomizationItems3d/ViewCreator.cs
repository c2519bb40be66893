/*
 * Maps each ItemType to its 3D view. Each creator makes one CharactersView and returns it for
 * Skin. The knife view wraps that same instance, so knives are shown on the character.
 * PlaceOfDeath gets the matching ground flag, and every other type gets a plain category view.
 */
using Client.Lobby.CharCustomization;
using Client.MainMenu.CustomizationItems3d.Views;

namespace Client.MainMenu.CustomizationItems3d {

	internal class ViewCreator {

		private CharactersView charactersView;

		public ViewCreator() {
			charactersView = new CharactersView();
		}

		public CustomizationCategory3dView Create(ItemType type) {
			switch(type) {
				case ItemType.Skin:
					return charactersView;
				case ItemType.Knife:
					return new MeleeWeapon3dView(charactersView);
				case ItemType.PlaceOfDeath:
					return new CustomizationCategory3dView(type) { RockViewFlags = UI.RockView.ViewFlags.PlaceOfDeath };
				default:
					return new CustomizationCategory3dView(type);
			}
		}
	}
}
