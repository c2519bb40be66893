/*
 * Builds notification handlers, either one from a theme's settings and an id, or all of them from
 * the settings.
 */
namespace Client.PushNotifications {
	public interface INotificationHandlersCreator {
		NotificationHandler BuildHandler(NotificationThemeSettings settings, int id);
		NotificationHandler[] BuildHandlers(NotificationsSettings settings);
	}
}
