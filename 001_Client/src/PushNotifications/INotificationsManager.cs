/*
 * Defines the platform notification service. After Initialize, callers post local notifications,
 * schedule them by a delay in seconds or by a DateTime (optionally repeating at an interval in
 * seconds), and cancel or hide them by id. Every post takes optional user data, profile, badge and
 * buttons, with null and a badgeNumber of -1 as defaults. Events report initialization, push
 * registration, clicks and batches of received notifications.
 */
using System;
using System.Collections.Generic;
// ReSharper disable once CheckNamespace

namespace Client.PushNotifications {
    public interface INotificationsManager {
        bool Initialized { get; }
        bool LaunchedByNotification { get; }
        /// <summary>
        /// startId defaults to 0 and incrementalId to false; the result is a bool return, and
        /// OnInitialized exists as a separate event.
        /// </summary>
        bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false);
        void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null,
            string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null);
		void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null,
            string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null);
		void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null,
            string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null);
		void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id,
            IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null);
        void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id,
            IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<ButtonArgs> buttons = null);
        /// <summary>
        /// NotificationsEnabled, NotificationsAllowed and PushNotificationsEnabled are three
        /// separate checks; only the push setter returns a bool.
        /// </summary>
        bool NotificationsEnabled();
        bool NotificationsAllowed();
        void SetNotificationsEnabled(bool enabled);
        bool PushNotificationsEnabled();
        bool SetPushNotificationsEnabled(bool enable);
        /// <summary>
        /// Cancel and Hide each come in single-id and all forms, so clearing everything needs no
        /// list of ids.
        /// </summary>
        void CancelNotification(int id);
        void HideNotification(int id);
        void CancelAllNotifications();
        void HideAllNotifications();
        int GetBadge();
        void SetBadge(int bandgeNumber);
        event OnInitializedHandler OnInitialized;
        event OnSendRegistrationIdHandler OnSendRegistrationId;
		event OnNotificationClickedHandler OnNotificationClicked;
        event OnNotificationsReceivedHandler OnNotificationsReceived;
    }
}
