using System.Collections.Generic;
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;

namespace Client.Loading {
	/// <summary>
	/// The loading canvas shown while a scene loads. It sits under Main's object, so it outlives
	/// the scene change until Hide.
	/// </summary>
	public class LoadingScreenManager {
		private GameObject loadingScreen;

		/// <summary>
		/// A skill set shows the tips for the boosters taken into the match; null shows none.
		/// </summary>
		public void Show(Transform parent, Main.GameType gameType, SkillSet skillSet) {
			if (loadingScreen == null) {
				loadingScreen = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Loading/LoadingCanvas"), parent);
			}

			var skillTips = loadingScreen.transform.Find("SkillTips").gameObject;
			skillTips.SetActive(gameType == Main.GameType.Multiplayer && skillSet != null);
			if (skillTips.activeSelf) {
				var names = new List<string>();
				foreach (var skill in skillSet.GetSkills()) {
					if (skill != null) {
						names.Add(LocalizationManager.GetLocalizedValue(skill.Name));
					}
				}
				skillTips.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Text").Text = string.Join(", ", names);
			}
		}

		public void Hide() {
			if (loadingScreen != null) {
				Object.Destroy(loadingScreen);
				loadingScreen = null;
			}
		}
	}
}
