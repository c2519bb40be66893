using System.Collections.Generic;
using Client.Network;

namespace Client.PushNotifications {
	/// <summary>
	/// Builds the handlers for the local player: VIP players, who see no ads, get no
	/// advertisement notification.
	/// </summary>
	public class NotificationHandlersCreator : INotificationHandlersCreator {
		private readonly Profile profile;

		public NotificationHandlersCreator(Profile profile) {
			this.profile = profile;
		}

		public NotificationHandler BuildHandler(NotificationThemeSettings settings, int id) {
			if (settings.theme == NotificationTheme.AdvertisementAvailable) {
				return new NotificationHandler(settings, id, () => !profile.vipStatusInfo.IsVIPStatusActive);
			}
			return new NotificationHandler(settings, id, () => true);
		}

		public NotificationHandler[] BuildHandlers(NotificationsSettings settings) {
			var handlers = new List<NotificationHandler>();
			for (int i = 0; i < settings.themes.Length; i++) {
				handlers.Add(BuildHandler(settings.themes[i], i));
			}
			return handlers.ToArray();
		}
	}
}
