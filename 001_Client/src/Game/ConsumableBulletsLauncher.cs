/*
 * Times a two-step throw of a consumable item: PrepareLaunch records the item and target point and
 * starts a timer, then Launch hands the trajectory to GrenadeManager once the item's Time has
 * passed. launchAvailableTime marks when the throw may happen; nextLaunchAvailableTime adds
 * DelayAfterUsage and gates the next PrepareLaunch. Reset only clears the prepared flag and leaves
 * both timestamps, so the cooldown keeps running.
 */
using Client.Game.Trajectories;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	public class ConsumableBulletsLauncher
	{
		private float launchAvailableTime;
		private float nextLaunchAvailableTime;

		private int consumableItemId;
		private Items.ConsumableItemData consumableItem;

		private GrenadeManager grenadeManager;

		private bool launchPrepared;
		public bool ReadyToLaunch { get { return launchPrepared && Time.time > launchAvailableTime; } }
		public bool NewLaunchAvailable { get { return Time.time > nextLaunchAvailableTime; } }

        public bool IsDelayAfterUse { get { return Time.time > launchAvailableTime && Time.time < nextLaunchAvailableTime; } }

        public Vector3 TargetOnPrepare { get; private set; }
		public int OwnerAvatarId { get; set; }

		public ConsumableBulletsLauncher(GrenadeManager grenadeManager, int ownerAvatarId)
		{
			this.grenadeManager = grenadeManager;
			OwnerAvatarId = ownerAvatarId;
		}

		public void PrepareLaunch(int consumableItemId, Vector3 targetPoint)
		{
			// A new prepare during the cooldown is ignored, and an id that is not a
			// ConsumableItemData leaves the previous state untouched.
			if (!NewLaunchAvailable)
				return;

			consumableItem = Settings.Instance.itemSettings.GetItem(consumableItemId) as Items.ConsumableItemData;
			if (!consumableItem)
				return;

            TargetOnPrepare = targetPoint;
			this.consumableItemId = consumableItemId;
			// Example: at Time.time 10 with Time 1.5 and DelayAfterUsage 2, Launch works after
			// 11.5 and the next prepare after 13.5.
			launchAvailableTime = Time.time + consumableItem.Time;
			nextLaunchAvailableTime = launchAvailableTime + consumableItem.DelayAfterUsage;
			launchPrepared = true;
		}

		public void Launch(BulletTrajectory trajectory)
		{
			if (!ReadyToLaunch)
				return;

			grenadeManager.Launch(trajectory, consumableItemId, OwnerAvatarId, false);
			launchPrepared = false;
		}

		public void Reset()
		{
			launchPrepared = false;
		}
	}
}
