using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game.Vehicle
{
	/// <summary>
	/// The vehicles of the match by id: creating and wrecking them, driving them each frame,
	/// and telling the match when one is shot or crashes.
	/// </summary>
	internal class VehicleManager
	{
		/// <summary>
		/// A drop in speed of at least this much in one frame counts as a crash.
		/// </summary>
		private const float CollisionSpeedDrop = 3f;

		internal readonly Dictionary<int, Vehicle> vehicles = new Dictionary<int, Vehicle>();

		private readonly GameManager gameManager;
		private readonly Dictionary<int, float> lastSpeeds = new Dictionary<int, float>();

		/// <summary>
		/// Raised with the shooter's id, the vehicle's id, the damage and where the vehicle was.
		/// </summary>
		internal event Action<int, int, int, Vector3> OnVehicleHit;

		/// <summary>
		/// Raised with the vehicle's id and the speed it lost.
		/// </summary>
		internal event Action<int, float> OnVehicleCollision;

		internal VehicleManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		internal void CreateVehicle(int id, Vector3 position, Quaternion rotation, int health)
		{
			vehicles[id] = new Vehicle(id, position, rotation, health);
		}

		internal Vehicle GetVehicle(int id)
		{
			Vehicle vehicle;
			vehicles.TryGetValue(id, out vehicle);
			return vehicle;
		}

		/// <summary>
		/// Blows the vehicle up: everyone inside gets out and the wreck stays.
		/// </summary>
		internal void DestroyVehicle(int id)
		{
			Vehicle vehicle = GetVehicle(id);
			if (vehicle == null || vehicle.Destroyed)
			{
				return;
			}
			foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
			{
				if (avatar.CurrentState == AvatarController.State.InVehicle && avatar.VehicleId == id)
				{
					avatar.LeaveFromVehicle();
				}
			}
			vehicle.Destroy();
			gameManager.EffectManager.CreateVehicleExplosion(vehicle.gameObject.transform.position, vehicle.gameObject.transform.rotation);
		}

		/// <summary>
		/// The nearest vehicle within range that is whole and has a free seat, or null.
		/// </summary>
		internal Vehicle GetNearestVehicleInRange(Vector3 position, float range)
		{
			Vehicle nearest = null;
			float nearestDistance = range;
			foreach (Vehicle vehicle in vehicles.Values)
			{
				float distance = Vector3.Distance(position, vehicle.gameObject.transform.position);
				if (!vehicle.Destroyed && distance <= nearestDistance && vehicle.TryGetEmptySeat() != null)
				{
					nearest = vehicle;
					nearestDistance = distance;
				}
			}
			return nearest;
		}

		/// <summary>
		/// A shot that strikes a vehicle is reported as a hit on it.
		/// </summary>
		internal bool ProcessVehicleHit(GameObject hitObject, int shooterId, int damage)
		{
			foreach (Vehicle vehicle in vehicles.Values)
			{
				if (!vehicle.Destroyed && BelongsTo(hitObject.transform, vehicle.gameObject.transform))
				{
					OnVehicleHit?.Invoke(shooterId, vehicle.Id, damage, vehicle.gameObject.transform.position);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Drives the vehicles this client's avatar drives (the others follow the network) and
		/// reports those that lost speed suddenly.
		/// </summary>
		internal void Update()
		{
			foreach (Vehicle vehicle in vehicles.Values)
			{
				if (vehicle.Destroyed)
				{
					continue;
				}
				AvatarController driver = vehicle.DriverId != 0 ? gameManager.AvatarManager.GetAvatar(vehicle.DriverId) : null;
				if (driver != null && driver.peerId == gameManager.AvatarManager.LocalAvatarId)
				{
					vehicle.Drive();
				}
				float speed = vehicle.rigidBody.velocity.magnitude;
				float lastSpeed;
				if (lastSpeeds.TryGetValue(vehicle.Id, out lastSpeed) && lastSpeed - speed >= CollisionSpeedDrop)
				{
					OnVehicleCollision?.Invoke(vehicle.Id, lastSpeed - speed);
				}
				lastSpeeds[vehicle.Id] = speed;
			}
		}

		private static bool BelongsTo(Transform transform, Transform root)
		{
			for (; transform != null; transform = transform.parent)
			{
				if (transform == root)
				{
					return true;
				}
			}
			return false;
		}
	}
}
