/*
 * Collects localized HUD notifications for one-off game events in a FIFO queue and releases them
 * one at a time from Update. Each event method except AnomalyDanger checks its own flag, so its
 * messages are queued at most once for the life of this instance. Update shows a message only when
 * the DelayTime gap since the last one has passed, the queue is non-empty, a local avatar exists
 * and IsEasyMode is set. Showing a message also plays the notification sound.
 */
using UnityEngine;
using System.Collections.Generic;
using Client.Game.HUD;

namespace Client.Game {
	internal class NotificationManager {

		/// <summary>
		/// Minimum gap in seconds between two shown messages. Each message is displayed for 5
		/// seconds, so one shown at t=10 disappears at 15 and the next can appear at 17 at the
		/// earliest.
		/// </summary>
		private const float DelayTime = 7.0f;

		readonly GameManager gameManager;

		/// <summary>
		/// One-shot flags: once a flag is set, its method returns without queuing anything. Nothing
		/// in this class clears them.
		/// </summary>
		private bool firstWeaponPickup;
		private bool secondWeaponPickup;
		private bool grenadePickup;
		private bool minePickup;
		private bool medkitPickup;
		private bool enemyDetected;
		private bool zoneDetected;
		private bool zoneMoved;
		private bool zoneMoveComplete;
		/// <summary>
		/// Update shows nothing while Time.time is below this value. It starts at 0, so the first
		/// qualifying Update can show a message at once.
		/// </summary>
		private float nextMessageTime;

		readonly Queue<Notification> messageQueue = new Queue<Notification>();

		struct Notification {
			internal string text;
			internal HUDView.NotificationType type;
		}

		#region Constructor

		internal NotificationManager(GameManager gameManager) {
			this.gameManager = gameManager;
		}

		#endregion

		#region Public API

		internal void ShowFirstChestMessage() {
		}

		/// <summary>
		/// Queues two messages of the same type; Update releases them DelayTime apart rather than
		/// together.
		/// </summary>
		internal void FirstWeaponPickedUp() {
			if (firstWeaponPickup) return;

			firstWeaponPickup = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationFirstWeaponPickedUp1"), type = HUDView.NotificationType.FirstWeaponPickedUp });
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationFirstWeaponPickedUp2"), type = HUDView.NotificationType.FirstWeaponPickedUp });
		}

		internal void SecondWeaponPickedUp() {
			if (secondWeaponPickup) return;

			secondWeaponPickup = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationSecondWeaponPickedUp"), type = HUDView.NotificationType.SecondWeaponPickedUp });
		}

		internal void GrenadePickedUp() {
			if (grenadePickup) return;

			grenadePickup = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationGrenadePickedUp"), type = HUDView.NotificationType.GrenadePickedUp });
		}

		internal void MedkitPickedUp() {
			if (medkitPickup) return;

			medkitPickup = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationMedkitPickedUp"), type = HUDView.NotificationType.MedkitPickedUp });
		}

		internal void MinePickedUp() {
			if (minePickup) return;

			minePickup = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationMinePickedUp"), type = HUDView.NotificationType.MinePickedUp });
		}

		internal void EnemyDetected() {
			if (enemyDetected) return;

			enemyDetected = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationEnemyDetected"), type = HUDView.NotificationType.EnemyDetected });
		}

		internal void ZoneDetected() {
			if (zoneDetected) return;

			zoneDetected = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationZoneDetected"), type = HUDView.NotificationType.ZoneDetected });
		}

		internal void ZoneMoved() {
			if (zoneMoved) return;

			zoneMoved = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationZoneMoved"), type = HUDView.NotificationType.ZoneMoved });
		}

		internal void ZoneMoveComplete() {
			if (zoneMoveComplete) return;

			zoneMoveComplete = true;
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificationZoneMoveComplete"), type = HUDView.NotificationType.ZoneMoveComplete });
		}

		/// <summary>
		/// No flag guards this method, so every call adds another message. Repeated calls build a
		/// backlog that drains at one message per DelayTime.
		/// </summary>
		internal void AnomalyDanger() {
			messageQueue.Enqueue(new Notification { text = LocalizationManager.GetLocalizedValue("notificalionAnomalyDanger"), type = HUDView.NotificationType.Default });
		}

		#endregion

		#region Private API

		internal void Update() {
			// The timer moves only when a message is actually shown, so returning early here or
			// for the conditions below never postpones the next attempt.
			if (nextMessageTime > Time.time) return;

			if (messageQueue.Count == 0) return;

			// Without a local avatar or outside a training match, queued messages are held rather than
			// dropped. They are shown later if those conditions become true.
			if (gameManager.AvatarManager.LocalAvatar == null) return;

			if (!gameManager.IsEasyMode) return;

			nextMessageTime = Time.time + DelayTime;
			var notification = messageQueue.Dequeue();
			// The display time passed here is 5 seconds, shorter than DelayTime, so two messages
			// never overlap on screen.
			gameManager.HUD.ShowNotification(notification.type, notification.text, 5.0f);
			gameManager.GameAudioManager.notificationAudioSource.Play();
		}

		#endregion
	}
}
