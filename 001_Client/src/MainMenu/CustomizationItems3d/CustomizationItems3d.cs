/*
 * Drives the main-menu 3D display of customization items. One view per item category is built up
 * front. The category of the last item passed to SetItem decides which views are on screen.
 * SetItem, Show and Hide update that state and call UpdateVisibility, which shows each view that
 * the active category's view accepts as compatible and toggles that view's flags on the ground
 * object. The Skin view is kept as charactersView so character calls reach it directly. Update has
 * to be called each frame to forward per-frame work.
 */
using Client.Lobby.CharCustomization;
using Client.Game;
using Client.MainMenu.CustomizationItems3d.Views;
using Client.MainMenu.UI;
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d {
	internal class CustomizationItems3d {
		public bool IsEnabled { get; private set; }

		/// <summary>
		/// Sized to the number of ItemType values. views[i] holds the view for (ItemType)i, so the
		/// category enum's values must run from 0 to n-1.
		/// </summary>
		private readonly CustomizationCategory3dView[] views = new CustomizationCategory3dView[System.Enum.GetValues(typeof(global::Client.Lobby.CharCustomization.ItemType)).Length];

		private CharactersView charactersView;

		/// <summary>
		/// Service itemType, if items with same type are set, these items WON'T be destroyed but REPLACED by new one
		/// </summary>
		private ItemType curItemType;

		private RockView groundObj;

		public CustomizationItems3d(RockView ground) {
			groundObj = ground;

			var viewCreator = new ViewCreator();
			for(int i = 0; i < views.Length; i++) {
				views[i] = viewCreator.Create((ItemType)i);
			}

			charactersView = views[((int)ItemType.Skin)] as CharactersView;
		}

		public bool MultipleCharactersMode {
			get { return charactersView.MultipleCharactersMode; }
			set { charactersView.MultipleCharactersMode = value; }
		}

		public CharacterType CharacterType {
			get { return charactersView.TargetCharacterType;  } 
		}

		public void SetTargetCharacter(CharacterType charType) {
			charactersView.TargetCharacterType = charType;
		}

		public void SetSelectedCharacters(params CharacterType[] type) {
			charactersView.SetSelected(type);
		}

		public void Show() {
			IsEnabled = true;
			UpdateVisibility();
		}

		public void Hide() {
			IsEnabled = false;
			UpdateVisibility();
		}

		public void SetItem(ItemData item, bool isUnlocked) {
			if(item == null) {
				return;
			}

			// The target character is set first because the characters view applies a skin item to
			// the slot of its current target.
			if(item is SkinItemData)
				charactersView.TargetCharacterType = (item as SkinItemData).characterType;

			if(curItemType != item.type) {
				curItemType = item.type;
				UpdateVisibility();
			}

			foreach(var view in views) {
				if(view != null && view.TargetItemType == item.type) {
					view.SetItem(item);
					view.Unlocked = isUnlocked;
				}
			}
		}

		public void SetMatchmakingEnabled(bool enabled) {
			foreach(var view in views) {
				if(view == null) return;
				view.MatchSearchingEnabled = enabled;
			}
		}

		public void Update() {
			for(int i = 0; i < views.Length; i++) {
				views[i]?.Update();
			}
		}

		private void UpdateVisibility() {
			var viewToShow = views[((int)curItemType)];

			foreach(var view in views) {
				// For example, with the knife category active, both the knife view and the
				// characters view pass this test, so the character is shown holding the knife.
				if(IsEnabled && viewToShow.CheckCategoryCompatible(view)) {
					view.Show();
					groundObj.EnableViewFlags(view.RockViewFlags);
				} else {
					groundObj.DisableViewFlags(view.RockViewFlags);
					view.Hide();
				}
			}
		}

		internal void PlayCharUnlock(CharacterType type) {
			Debug.Log("Play character unlock");
		}
	}
}
