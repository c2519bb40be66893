/*
 * Switches a model between its locked and unlocked look by setting the _grayscale shader float on
 * each material of the assigned renderers: 0 when unlocked, 1 when locked. Selection has no effect
 * here.
 */
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d {

	internal class ItemUnlockedSwitch : MonoBehaviour, IMenu3dItemEffects {
		[SerializeField]
		Renderer[] renderers;

		public void SetSelected(bool selected) {
		}

		public void SetUnlocked(bool value) {
			if(renderers == null) {
				return;
			}
			var grayscale = value ? 0f : 1f;
			foreach(var r in renderers) {
				if(r == null) {
					continue;
				}
				foreach(var material in r.materials) {
					if(material == null) continue;
					material.SetFloat("_grayscale", grayscale);
				}
			}
		}
	}
}
