using UnityEngine;

namespace Client.PushNotifications {
	/// <summary>
	/// Sits on Main's object. While the game is paused or closed the themes' notifications are
	/// scheduled; when it comes back they are cancelled.
	/// </summary>
	public class PushNotifications : MonoBehaviour {
		private INotificationsManager manager;
		private NotificationHandler[] handlers;

		public void Initialize(INotificationsManager manager, INotificationHandlersCreator handlersCreator) {
			this.manager = manager;
			manager.Initialize(true);
			handlers = handlersCreator.BuildHandlers(Resources.Load<NotificationsSettings>("Settings/NotificationsSettings"));
			manager.CancelAllNotifications();
		}

		private void OnApplicationPause(bool paused) {
			if (manager == null) {
				return;
			}
			if (paused) {
				ScheduleAll();
			} else {
				manager.CancelAllNotifications();
			}
		}

		private void OnApplicationQuit() {
			if (manager != null) {
				ScheduleAll();
			}
		}

		private void ScheduleAll() {
			manager.CancelAllNotifications();
			foreach (var handler in handlers) {
				handler.Schedule(manager);
			}
		}
	}
}
