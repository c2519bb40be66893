using UnityEngine;

namespace Client.Network {
	/// <summary>
	/// VK community links. Init runs once from Main.Awake; no VK SDK is linked into this build, so
	/// there is nothing for it to set up.
	/// </summary>
	public static class VkApi {
		private const string GroupUrl = "https://vk.com/club";

		public static void Init() {
		}

		public static void OpenGroup(int groupId) {
			Application.OpenURL(GroupUrl + groupId);
		}
	}
}
