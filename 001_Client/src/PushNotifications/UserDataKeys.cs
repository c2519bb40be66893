/*
 * Known keys for notification user data.
 */
namespace Client.PushNotifications {
	public enum UserDataKeys {
		InitialScreen
	}
}
