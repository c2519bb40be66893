/*
 * Schedules one theme's notification under a fixed id, but only while the theme's condition holds.
 * Schedule picks a random text and, when set, adds the initial screen to the user data. It then
 * schedules either a delay from now or the next occurrence of a daily clock time.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace Client.PushNotifications {
	/// <summary>
	/// Schedules the notification of one theme under its own id, while its condition holds.
	/// </summary>
	public class NotificationHandler {
		private readonly NotificationThemeSettings settings;
		private readonly int id;
		private readonly Func<bool> condition;

		public NotificationHandler(NotificationThemeSettings settings, int id, Func<bool> condition) {
			this.settings = settings;
			this.id = id;
			this.condition = condition;
		}

		public void Schedule(INotificationsManager manager) {
			// A false condition, or a theme without texts, schedules nothing.
			if (!condition() || settings.texts.Length == 0) {
				return;
			}

			// The int overload excludes the upper bound, so any index from 0 to Length - 1 can be
			// picked.
			var notificationText = settings.texts[Random.Range(0, settings.texts.Length)];
			var userData = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(settings.initialScreen)) {
				userData[UserDataKeys.InitialScreen.ToString()] = settings.initialScreen;
			}

			if (settings.timeCondition == NotificationTimeCondition.TimeAfterAction) {
				manager.ScheduleNotification(settings.delaySeconds, notificationText.title, notificationText.text, id, userData);
			} else {
				// Today's time is built from hour and minute. If it is already past, or equal to
				// now, it moves to tomorrow. For example, 18:30 seen at 19:00 fires tomorrow at
				// 18:30.
				var trigger = DateTime.Today.AddHours(settings.hour).AddMinutes(settings.minute);
				if (trigger <= DateTime.Now) {
					trigger = trigger.AddDays(1);
				}
				manager.ScheduleNotification(trigger, notificationText.title, notificationText.text, id, userData);
			}
		}
	}
}
