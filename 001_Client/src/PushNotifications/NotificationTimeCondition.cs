/*
 * Whether a notification time is relative to an action or absolute.
 */
namespace Client.PushNotifications {
	public enum NotificationTimeCondition {
		TimeAfterAction,
		AbsoluteTime
	}
}
