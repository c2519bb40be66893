/*
 * Read-only view of a delivered notification, with the same fields a post takes, plus the delegate
 * types for the manager's four events; received notifications arrive together as one list.
 */
using System.Collections.Generic;

namespace Client.PushNotifications  {
    public interface IReceivedNotification {
        string Title { get; }
        string Text { get; }
        int Id { get; }
        IDictionary<string, string> UserData { get; }
        string NotificationProfile { get; }
        int BadgeNumber { get; }
    }

    public delegate void OnInitializedHandler();

    public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
    
    public delegate void OnNotificationsReceivedHandler(IList<IReceivedNotification> receivedNotifications);

	public delegate void OnNotificationClickedHandler(IReceivedNotification notification);
}
