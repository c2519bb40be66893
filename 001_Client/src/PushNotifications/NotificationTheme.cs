/*
 * Kinds of notification, from a finished tournament to special offers.
 */
namespace Client.PushNotifications {
	public enum NotificationTheme {
		            TournamentFinished,
		            DailyNotification,
					LevelUpReward,
					AdvertisementAvailable,
					SpecialOfferAvailable,
					}
}
