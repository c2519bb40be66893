using UnityEngine;

namespace Client.Network {
	/// <summary>
	/// VK community links. Init runs once from Main.Awake, before any news item can open a group.
	/// </summary>
	public static class VkApi {
		private const string GroupUrl = "https://vk.com/club";
		private static bool initialized;

		public static void Init() {
			initialized = true;
		}

		public static void OpenGroup(int groupId) {
			if (!initialized) {
				Debug.LogWarning("VkApi is not initialized!");
				return;
			}
			Application.OpenURL(GroupUrl + groupId);
		}
	}
}
