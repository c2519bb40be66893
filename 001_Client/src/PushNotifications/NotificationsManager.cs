/*
 * Implements INotificationsManager inside the running game. Scheduled notifications wait in the
 * scheduled list with their trigger time. Each frame, Update moves the due ones into shown;
 * repeating ones stay scheduled and move forward by their interval. Show reports received
 * notifications only when Initialize asked for it. A launch notification is kept until Initialize
 * reports it as a click. While disabled, nothing is scheduled or shown, and disabling clears both
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.PushNotifications {
	/// <summary>
	/// The notifications manager on Main's object: it keeps the notifications posted and
	/// scheduled on this device, and when one falls due while the game runs it is shown and,
	/// if the game handles received notifications, reported through OnNotificationsReceived.
	/// The phone (the start program) reports a tap on one through Click, and a launch from one
	/// through Launch; the game hears of it through OnNotificationClicked.
	/// </summary>
	public class NotificationsManager : MonoBehaviour, INotificationsManager {
		/// <summary>
		/// Title through BadgeNumber form the received notification. triggerTime and
		/// intervalSeconds only drive scheduling, and an interval of 0 means fire once.
		/// </summary>
		private class Notification : IReceivedNotification {
			public string Title { get; set; }
			public string Text { get; set; }
			public int Id { get; set; }
			public IDictionary<string, string> UserData { get; set; }
			public string NotificationProfile { get; set; }
			public int BadgeNumber { get; set; }
			public DateTime triggerTime;
			public int intervalSeconds;
		}

		/// <summary>
		/// Holds at most one entry per id, because Schedule cancels that id first.
		/// </summary>
		private readonly List<Notification> scheduled = new List<Notification>();
		/// <summary>
		/// Also holds one entry per id, because Show hides any earlier one with that id first.
		/// </summary>
		private readonly List<Notification> shown = new List<Notification>();
		private bool willHandleReceivedNotifications;
		private bool notificationsEnabled = true;
		private bool pushNotificationsEnabled = true;
		private int badge;
		/// <summary>
		/// Held from Launch until Initialize reports it, then cleared.
		/// </summary>
		private Notification launchNotification;

		public bool Initialized { get; private set; }
		public bool LaunchedByNotification { get; private set; }

		public event OnInitializedHandler OnInitialized;
		public event OnSendRegistrationIdHandler OnSendRegistrationId;
		public event OnNotificationClickedHandler OnNotificationClicked;
		public event OnNotificationsReceivedHandler OnNotificationsReceived;

		/// <summary>
		/// Always returns true. OnInitialized fires before any pending launch click is reported.
		/// </summary>
		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false) {
			this.willHandleReceivedNotifications = willHandleReceivedNotifications;
			Initialized = true;
			OnInitialized?.Invoke();
			if (launchNotification != null) {
				OnNotificationClicked?.Invoke(launchNotification);
				launchNotification = null;
			}
			return true;
		}

		/// <summary>
		/// The app was launched by a tap on a notification carrying this data: the click is
		/// reported once the game initializes notifications.
		/// </summary>
		public void Launch(IDictionary<string, string> userData) {
			// A launch notification has no title or text, id 0 and badge -1; only its user data
			// matters.
			launchNotification = Create(DateTime.Now, 0, null, null, 0, userData, null, -1);
			LaunchedByNotification = true;
		}

		/// <summary>
		/// The player taps the notification of this id, shown or waiting to fall due; false if
		/// there is none.
		/// </summary>
		public bool Click(int id) {
			// The shown list is searched first. A repeating notification can be in both lists, and
			// clicking it removes it from both, so it stops repeating.
			var notification = shown.Find(n => n.Id == id) ?? scheduled.Find(n => n.Id == id);
			if (notification == null) {
				return false;
			}
			HideNotification(id);
			CancelNotification(id);
			OnNotificationClicked?.Invoke(notification);
			return true;
		}

		public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null,
			string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null) {
			// Shown at once, without going through the scheduled list.
			Show(new[] { Create(DateTime.Now, 0, title, text, id, userData, notificationProfile, badgeNumber) });
		}

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null,
			string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null) {
			// The delay becomes an absolute time from now, so 60 seconds at 12:00:00 gives
			// 12:01:00.
			ScheduleNotification(DateTime.Now.AddSeconds(triggerInSeconds), title, text, id, userData, notificationProfile, badgeNumber, buttons);
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null,
			string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null) {
			Schedule(Create(triggerDateTime, 0, title, text, id, userData, notificationProfile, badgeNumber));
		}

		public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id,
			IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null) {
			ScheduleNotificationRepeating(DateTime.Now.AddSeconds(firstTriggerInSeconds), intervalSeconds, title, text, id, userData, notificationProfile, badgeNumber, buttons);
		}

		public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id,
			IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null) {
			Schedule(Create(firstTriggerDateTime, intervalSeconds, title, text, id, userData, notificationProfile, badgeNumber));
		}

		public bool NotificationsEnabled() {
			return notificationsEnabled;
		}

		public bool NotificationsAllowed() {
			return true;
		}

		public void SetNotificationsEnabled(bool enabled) {
			notificationsEnabled = enabled;
			// Disabling drops everything pending and shown. Enabling again does not bring any of
			// it back.
			if (!enabled) {
				CancelAllNotifications();
				HideAllNotifications();
			}
		}

		public bool PushNotificationsEnabled() {
			return pushNotificationsEnabled;
		}

		public bool SetPushNotificationsEnabled(bool enable) {
			// The value is only stored and returned.
			pushNotificationsEnabled = enable;
			return true;
		}

		public void CancelNotification(int id) {
			scheduled.RemoveAll(n => n.Id == id);
		}

		public void HideNotification(int id) {
			shown.RemoveAll(n => n.Id == id);
		}

		public void CancelAllNotifications() {
			scheduled.Clear();
		}

		public void HideAllNotifications() {
			shown.Clear();
		}

		public int GetBadge() {
			return badge;
		}

		public void SetBadge(int bandgeNumber) {
			badge = bandgeNumber;
		}

		private void Update() {
			// Due notifications are gathered first, because removing from scheduled inside its own
			// foreach would throw.
			var due = new List<Notification>();
			foreach (var notification in scheduled) {
				if (notification.triggerTime <= DateTime.Now) {
					due.Add(notification);
				}
			}
			foreach (var notification in due) {
				// A repeating notification moves forward one interval per frame. If several
				// intervals have passed, it stays due and fires on each following frame until its
				// trigger time passes now. For example, with a 60-second interval, a 12:00 trigger
				// seen at 12:03 fires four frames in a row.
				if (notification.intervalSeconds > 0) {
					notification.triggerTime = notification.triggerTime.AddSeconds(notification.intervalSeconds);
				} else {
					scheduled.Remove(notification);
				}
			}
			if (due.Count > 0) {
				Show(due);
			}
		}

		private static Notification Create(DateTime triggerTime, int intervalSeconds, string title, string text, int id,
			IDictionary<string, string> userData, string notificationProfile, int badgeNumber) {
			return new Notification {
				Title = title,
				Text = text,
				Id = id,
				UserData = userData,
				NotificationProfile = notificationProfile,
				BadgeNumber = badgeNumber,
				triggerTime = triggerTime,
				intervalSeconds = intervalSeconds
			};
		}

		private void Schedule(Notification notification) {
			if (!notificationsEnabled) {
				return;
			}
			// Replaces any notification already scheduled with the same id.
			CancelNotification(notification.Id);
			scheduled.Add(notification);
			Debug.Log("Notification " + notification.Id + " scheduled for " + notification.triggerTime + ": " + notification.Title);
		}

		private void Show(IList<Notification> notifications) {
			if (!notificationsEnabled) {
				return;
			}
			var received = new List<IReceivedNotification>();
			foreach (var notification in notifications) {
				// Any earlier shown notification with this id is replaced by the new one.
				HideNotification(notification.Id);
				shown.Add(notification);
				// A negative badge number, including the default of -1, leaves the badge
				// unchanged.
				if (notification.BadgeNumber >= 0) {
					badge = notification.BadgeNumber;
				}
				received.Add(notification);
			}
			// Notifications enter shown either way; the event fires only when Initialize asked for
			// received notifications.
			if (willHandleReceivedNotifications) {
				OnNotificationsReceived?.Invoke(received);
			}
		}
	}
}
