/*
 * Upgrade screen that holds a set of unit buttons and a close button. The setters store the
 * upgrade points and virtual-goods info for ApplyConfig. ApplyConfig clears the selection first
 * and returns early while no goods info has been set.
 */
using System;
using Client.Game;
using Client.Game.Items;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade {
	class UpgradeScreen : MenuViewMonoBehaviour {
		[SerializeField]
		UpgradeScreenUnit[] units = new UpgradeScreenUnit[0];

		[SerializeField]
		Button closePopupBtn;

		public event Action<string> OnUpgradeClick;

		int upgradePoints;

		VirtualGoodsInfo vGoodsInfo;
		public void SetVGoods(VirtualGoodsInfo vgoods) {
			vGoodsInfo = vgoods;
		}

		public void SetUpgradePoints(int upgradePoints) {
			this.upgradePoints = upgradePoints;
		}

		public void ApplyConfig() {
			SetUnitSelected(null);

			if(vGoodsInfo == null) {
				return;
			}

			for(int i = 0; i < units.Length; i++) {
				var unit = units[i];
			}
		}

		void InitUnits() {
		}

		void Awake() {
			InitUnits();
			// Clicking close clears the selection, and clearing the selection hides the button
			// again. The button starts hidden.
			closePopupBtn.onClick.AddListener(() => { SetUnitSelected(null); });
			closePopupBtn.gameObject.SetActive(false);
		}

		void SetUnitSelected(UpgradeScreenUnit unit) {
			closePopupBtn.gameObject.SetActive(false);
		}
	}
}
