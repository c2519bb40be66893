/*
 * Menu effects for a character model. SetUnlocked tints the _Color of each material on the
 * assigned renderers, white when unlocked and lockedColor otherwise. SetSelected turns an outline
 * on or off through _OutlineWidth.
 */
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d {

	internal class MenuCharacterEffects : MonoBehaviour, IMenu3dItemEffects {
		[SerializeField]
		float outlineWidth = 0.038f;

		[SerializeField]
		Color outlineColor = new Color32(255, 0, 0, 128);

		[SerializeField]
		Color lockedColor = new Color32(70, 70, 70, 255);

		[SerializeField]
		Renderer[] renderers;

		public void SetUnlocked(bool unlocked) {
			if(renderers == null) {
				return;
			}
			var color = unlocked ? Color.white : lockedColor;
			if(renderers == null) {
				return;
			}
			// Null renderers and null material slots are skipped, so inspector arrays with gaps
			// are accepted.
			for(int i = 0; i < renderers.Length; i++) {
				if(renderers[i] == null) continue;
				for(int r = 0; r < renderers[i].materials.Length; r++) {
					if(renderers[i].materials[r] == null) continue;
					renderers[i].materials[r].SetColor("_Color", color);
				}
			}
		}

		public void SetSelected(bool selected) {
			if(renderers == null) {
				return;
			}
			// Selecting shows the outline at outlineWidth (0.038 by default). Deselecting sets the
			// width to 0, which removes it.
			var width = selected ? outlineWidth : 0;
			var color = selected ? outlineColor : Color.clear;
			if(renderers == null) {
				return;
			}
			for(int i = 0; i < renderers.Length; i++) {
				if(renderers[i] == null) continue;
				for(int r = 0; r < renderers[i].materials.Length; r++) {
					if(renderers[i].materials[r] == null) continue;
					renderers[i].materials[r].SetFloat("_OutlineWidth", width);
				}
			}
		}
	}
}
