/*
 * Buffers received movement states for each remote avatar id and each frame turns them into
 * position and velocity targets for its AvatarController. UpdateAvatarNetworkData writes into a
 * 16-slot ring buffer per id. Update picks a target time of GameTime plus Latency, prunes ids
 * whose avatar no longer exists and calls UpdateAvatar for each remaining one. UpdateAvatar finds
 * the history entries on either side of the target time and interpolates or extrapolates.
 * SetAvatarControllerSettings then either snaps the avatar or steers it with a velocity toward the
 * target.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Client.Game {
	internal class PlayerNetworkPredictionManager {

		private class PlayerNetworkEntry {
			internal Vector3 networkPos;
			internal Vector3 networkWishDirection;
			internal Vector3 networkVelocity;
			internal Buttons buttons;
			internal AvatarController.State state;
			internal float time;
		}

		private class PlayerNetworkData {
			/// <summary>
			/// Ring buffer; entries are created lazily and overwritten in place once the step
			/// wraps.
			/// </summary>
			internal PlayerNetworkEntry[] history = new PlayerNetworkEntry[HistorySize];
			/// <summary>
			/// Starts at -1 so the first pre-increment writes slot 0. It always holds the step of
			/// the newest write.
			/// </summary>
			internal int historyStep = -1;
		}

		const float MaxPredictionTime = 1.0f; // in sec
		/// <summary>
		/// 16 slots. Because this is a power of two, &amp; HistoryMask wraps the index, e.g. step
		/// 17 &amp; 15 = 1.
		/// </summary>
		const int HistorySize = 1 << 4;
		const int HistoryMask = HistorySize - 1;
		/// <summary>
		/// Distance beyond which the avatar is snapped instead of steered. It is compared squared
		/// to avoid a square root, and it also serves as the steering gain.
		/// </summary>
		const float MaxDelta = 4.0f;
		const float MaxDeltaSqr = MaxDelta * MaxDelta;

		readonly MultiplayerGameManager multiplayerGameManager;

		readonly Dictionary<int, PlayerNetworkData> data = new Dictionary<int, PlayerNetworkData>();
		/// <summary>
		/// Ids to remove are collected here because the dictionary cannot be modified while it is
		/// being enumerated.
		/// </summary>
		readonly List<int> cachedIdsForRemove = new List<int>();

		internal PlayerNetworkPredictionManager(MultiplayerGameManager multiplayerGameManager) {
			this.multiplayerGameManager = multiplayerGameManager;
		}

		internal void UpdateAvatarNetworkData(int avatarId, float time, Vector3 position, Vector3 wishDirection, Vector3 velocity, Buttons buttons, AvatarController.State state, bool inStealthMode) {
			var avatar = multiplayerGameManager.AvatarManager.GetAvatar(avatarId);
			if (avatar == null) return;

			avatar.SetRemoteStealthMode(inStealthMode);

			// Stealth mode is still applied to dead avatars, but their packets are not recorded.
			if (avatar.CurrentState == AvatarController.State.Dead) return;

			// try to exit from vehicle if needed
			if (avatar.CurrentState == AvatarController.State.InVehicle) {
				avatar.LeaveFromVehicle();
			}

			PlayerNetworkData playerNetworkData;
			if (!data.TryGetValue(avatarId, out playerNetworkData)) {
				playerNetworkData = data[avatarId] = new PlayerNetworkData();
			}

			// UpdateAvatar walks backward from this newest slot expecting times to decrease, so
			// packets must be stored in time order.
			var index = (++playerNetworkData.historyStep) & HistoryMask;
			if (playerNetworkData.history[index] == null) playerNetworkData.history[index] = new PlayerNetworkEntry();
			playerNetworkData.history[index].networkPos = position;
			playerNetworkData.history[index].networkWishDirection = wishDirection;
			playerNetworkData.history[index].networkVelocity = velocity;
			playerNetworkData.history[index].time = time;
			playerNetworkData.history[index].buttons = buttons;
			playerNetworkData.history[index].state = state;
		}

		internal void Update() {
			var localTime = multiplayerGameManager.GameTime;
			var remoteTime = localTime + multiplayerGameManager.Latency;
			foreach (var item in data) {
				var avatar = multiplayerGameManager.AvatarManager.GetAvatar(item.Key);
				if (avatar == null) {
					cachedIdsForRemove.Add(item.Key);
					continue;
				}
				if (avatar.CurrentState == AvatarController.State.InVehicle) continue;

				var playerNetworkData = item.Value;
				// Bots owned by another peer whose last packet is more than 3 seconds old keep
				// their current state instead of being driven from stale history.
				if (avatar.IsBot && avatar.peerId != multiplayerGameManager.LocalClientId && avatar.lastReceivedTime < localTime - 3.0f) continue;
				UpdateAvatar(remoteTime, avatar, playerNetworkData);
			}

			foreach (var key in cachedIdsForRemove) {
				data.Remove(key);
			}
			cachedIdsForRemove.Clear();
		}

		void UpdateAvatar(float time, AvatarController avatar, PlayerNetworkData playerNetworkData) {
			PlayerNetworkEntry prev = null, next = null;

			// Walks from newest to oldest. next ends up as the oldest entry at or after time, and
			// prev as the first entry before it. An empty slot means the buffer has not filled
			// yet. Example: with times 1.0, 1.1, 1.2 and time 1.15, next = 1.2 and prev = 1.1.
			for (var i = 0; i < HistorySize; i++) {
				var pos = (playerNetworkData.historyStep - i) & HistoryMask;

				if (playerNetworkData.history[pos] == null) break;

				if (playerNetworkData.history[pos].time >= time) {
					next = playerNetworkData.history[pos];
				} else {
					prev = playerNetworkData.history[pos];
					break;
				}
			}

			if (prev != null && next != null) {

				// The divisor cannot be zero because next.time >= time > prev.time. Example: (1.15
				// - 1.1) / (1.2 - 1.1) = 0.5.
				var fraction = (time - prev.time) / (next.time - prev.time);

				// normal
				var position = Vector3.Lerp(prev.networkPos, next.networkPos, fraction);
				var direction = Vector3.Lerp(prev.networkWishDirection, next.networkWishDirection, fraction);
				// Velocity is taken from the later entry, while buttons and state come from the
				// earlier one.
				SetAvatarControllerSettings(avatar, position, direction, next.networkVelocity, prev.buttons, prev.state);

			} else if (prev == null && next != null) {

				// first packet

				SetAvatarControllerSettings(avatar, next.networkPos, next.networkWishDirection, next.networkVelocity, next.buttons, next.state);

			} else if (prev != null && next == null) {

				// end of history: prediction
				var delta = time - prev.time;
				// After more than a second without newer data, local simulation stops and the
				// avatar stays where it is.
				if (delta > MaxPredictionTime) {
					avatar.IsEnabledLocalTransformSimulation = false;
					return;
				}
				// Linear extrapolation, e.g. delta 0.2 with velocity (5,0,0) places the avatar 1
				// unit past the last received position.
				var position = prev.networkPos + delta * prev.networkVelocity;
				SetAvatarControllerSettings(avatar, position, prev.networkWishDirection, prev.networkVelocity, prev.buttons, prev.state);

			} else {
				Debug.LogWarning("Can't find history for avatar " + avatar.id);
			}
		}

		void SetAvatarControllerSettings(AvatarController avatar, Vector3 newPosition, Vector3 newDirection, Vector3 newVelocity, Buttons buttons, AvatarController.State state) {
			avatar.Buttons = buttons;

			// While either the received state or the current state is Dash, Roll or Finishing,
			// only the buttons are applied.
			if (state == AvatarController.State.Dash
			    || avatar.CurrentState == AvatarController.State.Dash
			    || state == AvatarController.State.Roll
			    || avatar.CurrentState == AvatarController.State.Roll
			    || state == AvatarController.State.Finishing
			    || avatar.CurrentState == AvatarController.State.Finishing
			   ) {
				avatar.IsEnabledLocalTransformSimulation = false;
				return;
			}

			var sqrDistance = avatar.character.transform.position.SqrDistance(newPosition);
			if (avatar.CurrentState == AvatarController.State.Parachute && state != AvatarController.State.Parachute) {
				avatar.EndPara();
			}
			// Snap path. Bots are moved with NavMeshAgent.Warp so the agent's own position moves
			// along with them, while players have their transform set directly.
			if (state == AvatarController.State.Parachute || sqrDistance > MaxDeltaSqr) {
				avatar.IsEnabledLocalTransformSimulation = false;
				if (avatar.IsBot) {
					avatar.navMeshAgent.Warp(newPosition);
				} else {
					avatar.character.transform.position = newPosition;
				}
				avatar.WishDirection = newDirection;
				avatar.Velocity = newVelocity;
				avatar.NetworkVelocity = newVelocity;
			} else {
				var currentPosition = avatar.character.transform.position;
				// Steering velocity is proportional to the error, e.g. 1 unit behind gives 4 units
				// per second. Since this branch means the gap is at most 4 units, the speed stays
				// at or below 16.
				var remoteVelocity = (newPosition - currentPosition) * MaxDelta;

				avatar.IsEnabledLocalTransformSimulation = true;
				// Blends the wish direction at a rate of 25 per second; Lerp clamps this at a full
				// step whenever deltaTime is 0.04 or more.
				avatar.WishDirection = Vector3.Lerp(avatar.WishDirection, newDirection, Time.deltaTime * 25.0f);
				avatar.Velocity = remoteVelocity;
				avatar.NetworkVelocity = remoteVelocity;
			}
		}

	}
}
