using System;

namespace Client.PushNotifications {
	/// <summary>
	/// One theme's notification: when it fires (delaySeconds after the player leaves the game,
	/// or at hour:minute local time), its texts (one is picked at random) and the menu screen a
	/// click opens.
	/// </summary>
	[Serializable]
	public class NotificationThemeSettings {
		public NotificationTheme theme;
		public NotificationTimeCondition timeCondition;
		public int delaySeconds;
		public int hour;
		public int minute;
		public NotificationText[] texts;
		public string initialScreen;
	}
}
