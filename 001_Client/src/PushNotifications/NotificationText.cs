/*
 * Serializable title and body text pair for a notification.
 */
using System;

namespace Client.PushNotifications {
	[Serializable]
	public struct NotificationText {
		public string title;
		public string text;
	}
}
