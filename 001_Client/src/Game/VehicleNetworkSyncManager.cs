using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Moves the vehicles this client does not drive to where the network says they are:
	/// each eases towards its last reported place and heading, keeps its reported speed and,
	/// when someone drives it, that driver's controls.
	/// </summary>
	internal class VehicleNetworkSyncManager
	{
		private const float CatchUpSpeed = 10f;

		private class NetworkData
		{
			internal Vector3 position;
			internal Quaternion rotation;
			internal Vector3 velocity;
			internal int controls;
		}

		private readonly MultiplayerGameManager gameManager;
		private readonly Dictionary<int, NetworkData> networkData = new Dictionary<int, NetworkData>();

		internal VehicleNetworkSyncManager(MultiplayerGameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		internal void UpdateNotControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity)
		{
			UpdateControlledVehicleNetworkData(vehicleId, position, rotation, velocity, 0);
		}

		internal void UpdateControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity, int controls)
		{
			networkData[vehicleId] = new NetworkData { position = position, rotation = rotation, velocity = velocity, controls = controls };
		}

		internal void Update()
		{
			AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
			foreach (KeyValuePair<int, NetworkData> data in networkData)
			{
				Vehicle.Vehicle vehicle = gameManager.VehicleManager.GetVehicle(data.Key);
				if (vehicle == null || vehicle.Destroyed)
				{
					continue;
				}
				// Where the local driver takes it is its place, where it stays once left.
				if (localAvatar != null && vehicle.DriverId == localAvatar.id)
				{
					data.Value.position = vehicle.gameObject.transform.position;
					data.Value.rotation = vehicle.gameObject.transform.rotation;
					data.Value.velocity = Vector3.zero;
					data.Value.controls = 0;
					continue;
				}
				// The reported place moves on with the reported speed until the next report.
				data.Value.position += data.Value.velocity * Time.deltaTime;
				Transform transform = vehicle.gameObject.transform;
				float t = CatchUpSpeed * Time.deltaTime;
				transform.SetPositionAndRotation(Vector3.Lerp(transform.position, data.Value.position, t),
					Quaternion.Slerp(transform.rotation, data.Value.rotation, t));
				vehicle.rigidBody.velocity = data.Value.velocity;
				vehicle.controls.LoadFromInt(data.Value.controls);
			}
		}
	}
}
