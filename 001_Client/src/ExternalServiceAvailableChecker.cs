using UnityEngine;

namespace Client {
	/// <summary>
	/// Whether the device can reach outside services, refreshed by Main each frame outside a match.
	/// </summary>
	public static class ExternalServiceAvailableChecker {
		public static bool IsAvailable { get; private set; }

		public static void Update() {
			IsAvailable = Application.internetReachability != NetworkReachability.NotReachable;
		}
	}
}
