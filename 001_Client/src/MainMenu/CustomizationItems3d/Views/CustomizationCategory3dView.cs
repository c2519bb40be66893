/*
 * Base 3D view for one customization category. An ItemBuilder chosen by the category spawns the
 * current item's instance on Show and destroys it on Hide. SetItem accepts only items of the
 * category and rebuilds while the view is visible. Positions come from a scene anchor and are kept
 * on the builder. The unlocked flag is reapplied to every new instance.
 */
using Client.Lobby.CharCustomization;
using Client.Game;
using Client.MainMenu.CustomizationItems3d.Builders;
using Client.MainMenu.UI;
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d.Views {

	internal class CustomizationCategory3dView {

		protected Client.Lobby.CharCustomization.ItemData curItemData;

		public virtual RockView.ViewFlags RockViewFlags { get; set; }

		protected Vector3 defaultPosition;

		protected Quaternion defaultRotation;

		public virtual bool Enabled {
			get;
			protected set;
		}

		protected ItemBuilder itemBuilder;

		public ItemType TargetItemType {
			get;
			private set;
		}

		public CustomizationCategory3dView(ItemType itemType) {
			TargetItemType = itemType;

			// Only Skin, Parachute and PlaceOfDeath get a builder. Other types leave itemBuilder
			// null, which SetPosition and InitDefaultPosition check for.
			switch(TargetItemType) {
				case ItemType.Skin:
					itemBuilder = new Character3dBuilder();
					break;
				case ItemType.Parachute:
					itemBuilder = new Parachute3dBuilder();
					break;
				case ItemType.PlaceOfDeath:
					itemBuilder = new PlaceOfDeathBuilder();
					break;
			}

			// These virtual calls run before any derived constructor body and go to the derived
			// overrides. The first item is the SpecialForce default for this category.
			InitDefaultPosition();
			SetDefaultPosition();
			SetItem(CustomizationItemsInfo.GetDefaultItem(CharacterType.SpecialForce, TargetItemType));
		}

		IMenu3dItemEffects unlockedSwitch;
		protected bool unlocked;
		public virtual bool Unlocked {
			set {
				unlocked = value;
				if(unlockedSwitch != null) {
					unlockedSwitch.SetUnlocked(value);
				}
			}
		}
		public virtual bool MatchSearchingEnabled { get; set; }

		public virtual bool CheckCategoryCompatible(CustomizationCategory3dView view) {
			return view == this;
		}

		public virtual void Show() {
			itemBuilder.Build(curItemData);
			// The effects component is looked up on each new instance and given the stored
			// unlocked flag, so a rebuilt item keeps its locked look.
			unlockedSwitch = itemBuilder.GetInstance().GetComponent<IMenu3dItemEffects>();
			if(unlockedSwitch != null) {
				unlockedSwitch.SetUnlocked(unlocked);
			}
			Enabled = true;
		}

		public virtual void Hide() {
			if(itemBuilder.GetInstance())
				GameObject.Destroy(itemBuilder.GetInstance().gameObject);

			Enabled = false;
		}

		public virtual void SetItem(ItemData itemData) {
			if(!itemData) { return; }

			// Passing an item of another category throws an ArgumentException.
			if(itemData.type != TargetItemType) {
				throw new System.ArgumentException("Can work with target (" + TargetItemType.ToString() + ") item type only");
			}

			// An item with the same type and name counts as the current one, so nothing is
			// rebuilt.
			if(curItemData && itemData.type == curItemData.type && itemData.name == curItemData.name) {
				return;
			}

			curItemData = itemData;

			// Only a visible view rebuilds. A hidden view just keeps the item for its next Show.
			if(Enabled) {//update
				Show();
			}
		}

		public virtual void Update() {

		}

		public virtual void SetDefaultPosition() {
			SetPosition(defaultPosition, defaultRotation);
		}

		public virtual void SetPosition(Vector3 position, Quaternion rotation) {
			if(itemBuilder == null) {
				return;
			}

			// The position is stored on the builder for later builds, and an existing instance is
			// moved right away.
			itemBuilder.TargetPosition = position;
			itemBuilder.TargetRotation = rotation;

			if(itemBuilder.GetInstance() != null) {
				itemBuilder.GetInstance().SetPositionAndRotation(position, rotation);
			}
		}

		protected virtual string GetDefaultPositionObjName() {
			return TargetItemType.ToString() + "PositionObj";
		}

		protected void InitDefaultPosition() {
			var positionObj = GameObject.Find(GetDefaultPositionObjName());
			if(positionObj) {
				defaultPosition = positionObj.transform.position;
				defaultRotation = positionObj.transform.rotation;
			}

			if(itemBuilder != null) {
				// Without a scene anchor, the builder is told not to apply positions, and the
				// default position and rotation keep their zero values.
				itemBuilder.SetPositionAndRotation = positionObj != null;
			}
		}
	}
}
