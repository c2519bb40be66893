/*
 * Shows the playable characters as the Skin category. There is one Skin3dView slot per
 * CharacterType, indexed by the enum's numeric value. In multiple mode every character sits at its
 * own scene anchor. In single mode only the target character is shown, in an inspection pose.
 * Skin, weapon and unlock calls go to the target's slot only. Show, Hide and the mode and target
 * setters re-run UpdateCharactersVisibility.
 */
using System;
using System.Linq;
using Client.Lobby.CharCustomization;
using Client.Game;
using Client.MainMenu.UI;
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d.Views {

	internal class CharactersView : CustomizationCategory3dView {
		private CharactersView.SkinPos[] skinPos;
		/// <summary>
		/// Field initializers run before the base constructor, so skinViews already exists when the
		/// base calls SetDefaultPosition and SetItem. The slots are still null at that point, so
		/// those calls do nothing until the loop below fills them.
		/// </summary>
		public CharactersView() : base(ItemType.Skin) {
			skinPos = new SkinPos[skinViews.Length];
			for(int i = 0; i < skinViews.Length; i++) {
				var type = (CharacterType)i;
				// Bandit gets no skin view, so its slot stays null and every loop over skinViews
				// checks for null.
				if(type == CharacterType.Bandit) continue;
				skinViews[i] = new Skin3dView();
				skinViews[i].SetItem(CustomizationItemsInfo.GetDefaultItem(type, ItemType.Skin));
				// Anchors are scene objects named after the type plus "PositionObj". If the object
				// is missing, that slot's skinPos keeps its default value.
				var posObj = GameObject.Find(type.ToString() + "PositionObj");
				if(posObj) {
					skinPos[i] = new SkinPos(posObj.transform.position, posObj.transform.rotation);
				}
			}
			// multipleCharactersMode starts true, so this seats every character at its anchor in
			// the sit pose.
			SetDefaultPosition();
		}

		struct SkinPos {
			public readonly Vector3 pos;
			public readonly Quaternion rot;
			public SkinPos(Vector3 pos, Quaternion rot) {
				this.pos = pos;
				this.rot = rot;
			}
		}

		private CharacterType targetCharacterType;
		private readonly Skin3dView[] skinViews = new Skin3dView[System.Enum.GetValues(typeof(CharacterType)).Length];
		private bool multipleCharactersMode = true;

		protected int TargetCharacterNum { get; private set; }

		internal void SetSelected(params CharacterType[] characterTypes) {
			// Null or empty input deselects all characters. Otherwise a slot is selected only if
			// its type is listed, so SetSelected(X) leaves only X selected.
			if(characterTypes == null || characterTypes.Length == 0) {
				for(int i = 0; i < skinViews.Length; i++) {
					if(skinViews[i]!=null)
						skinViews[i].SetSelected(false);
				}
				return;
			}

			for(int i = 0; i < skinViews.Length; i++) {
				if(skinViews[i] != null) {
					var charType = (CharacterType)i;
					skinViews[i].SetSelected(characterTypes.Contains(charType));
				}
			}
		}

		public virtual CharacterType TargetCharacterType {
			get { return targetCharacterType; }
			set {
				if(value == targetCharacterType) {
					return;
				}
				// This runs before the assignment, so the weapon reset reaches the outgoing
				// character, whose index is still in TargetCharacterNum.
				SetDefaultWeapon();
				targetCharacterType = value;
				TargetCharacterNum = (int)targetCharacterType;
				// In multiple mode all characters stay seated and visible. In single mode the new
				// target is posed for inspection and becomes the only one shown.
				if(!multipleCharactersMode) {
					SetDefaultPosition();
					UpdateCharactersVisibility();
				}
			}
		}

		public bool WeaponUnlocked {
			set {
				if(skinViews[TargetCharacterNum] == null) return;
				skinViews[TargetCharacterNum].WeaponUnlocked = value;
			}
		}

		public bool MultipleCharactersMode {
			get { return multipleCharactersMode; }
			set {
				if(value == multipleCharactersMode) {
					return;
				}

				multipleCharactersMode = value;
				SetDefaultPosition();
				UpdateCharactersVisibility();
				if(value) {
					SetDefaultWeapon();
				}
			}
		}

		public void SetDefaultWeapon() {
			if(skinViews[TargetCharacterNum] == null) return;
			skinViews[TargetCharacterNum].SetDefaultWeapon();
		}

		public void SetWeapon(ItemData itemData) {
			if(skinViews[TargetCharacterNum] == null) return;
			skinViews[TargetCharacterNum].SetWeapon(itemData);
		}

		public override RockView.ViewFlags RockViewFlags {
			get { return Client.MainMenu.UI.RockView.ViewFlags.Skin; }
		}

		private bool enabled;

		/// <summary>
		/// Backed by its own field, which Show and Hide set, rather than by the base property's
		/// setter.
		/// </summary>
		public override bool Enabled {
			get { return enabled; }
		}

		public override bool Unlocked {
			set {
				if(skinViews[TargetCharacterNum] == null) return;
				skinViews[TargetCharacterNum].Unlocked = value;
			}
		}


		public override bool MatchSearchingEnabled {
			get { return base.MatchSearchingEnabled; }
			set {
				base.MatchSearchingEnabled = value;
				for(int i = 0; i < skinViews.Length; i++) {
					if(skinViews[i] != null)
						skinViews[i].MatchSearchingEnabled = value;
				}
			}
		}

		/// <summary>
		/// Matches only itself, so while the skin category is active the knife view is hidden, and
		/// its Hide resets the target's weapon.
		/// </summary>
		public override bool CheckCategoryCompatible(CustomizationCategory3dView view) {
			return this == view;
		}

		public override void Hide() {
			enabled = false;
			UpdateCharactersVisibility();
		}

		public override void SetItem(ItemData itemData) {
			skinViews[TargetCharacterNum]?.SetItem(itemData);
		}

		public override void Show() {
			enabled = true;
			UpdateCharactersVisibility();
		}

		public override void Update() {
			for(int i = 0; i < skinViews.Length; i++) {
				skinViews[i]?.Update();
			}
		}

		public override void SetDefaultPosition() {
			if(!multipleCharactersMode) {
				skinViews[TargetCharacterNum]?.SetDefaultPosition();
				skinViews[TargetCharacterNum]?.SetInspectionPose();
				return;
			}

			for(int i = 0; i < skinViews.Length; i++) {
				skinViews[i]?.SetPosition(skinPos[i].pos, skinPos[i].rot);
				skinViews[i]?.SetSitPose();
			}
		}

		public override void SetPosition(Vector3 position, Quaternion rotation) {
			skinViews[TargetCharacterNum]?.SetPosition(position, rotation);
		}

		private void UpdateCharactersVisibility() {
			var characterTypes = Enum.GetValues(typeof(CharacterType));

			for(int i = 0; i < characterTypes.Length; i++) {
				var skinView = skinViews[i];
				if(skinView != null) {
					// A slot is shown only while this view is enabled, and then either every
					// character (multiple mode) or only the target.
					if(
							Enabled && (
							multipleCharactersMode || i == TargetCharacterNum)
							) {
						skinView.Show();
					}
					else {
						skinView.Hide();
					}
				}
			}
		}
	}
}
