using UnityEngine;

namespace Client.PushNotifications {
	/// <summary>
	/// The configured notification themes, read from Resources/Settings/NotificationsSettings.
	/// </summary>
	public class NotificationsSettings : ScriptableObject {
		public NotificationThemeSettings[] themes;
	}
}
