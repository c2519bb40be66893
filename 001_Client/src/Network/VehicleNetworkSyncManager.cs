using System.Collections.Generic;
using Client.Game;
using Client.Game.Vehicle;
using UnityEngine;

namespace Client.Network {
    /// <summary>
    /// Moves the vehicles this client does not drive to where the network last put them. A driven
    /// vehicle keeps moving at its last velocity between packets; one too far from its network
    /// position jumps there, a nearer one is blended in.
    /// </summary>
    internal class VehicleNetworkSyncManager {
        private class VehicleNetworkData {
            internal Vector3 position;
            internal Quaternion rotation;
            internal Vector3 velocity;
            /// <summary>
            /// The driver's controls as VehicleControls packs them; null for a vehicle nobody drives.
            /// </summary>
            internal int? controls;
        }

        const float MaxDelta = 4.0f;
        const float MaxDeltaSqr = MaxDelta * MaxDelta;
        /// <summary>
        /// Share of the remaining gap closed per second while blending.
        /// </summary>
        const float BlendSpeed = 10.0f;

        readonly MultiplayerGameManager multiplayerGameManager;
        readonly Dictionary<int, VehicleNetworkData> data = new Dictionary<int, VehicleNetworkData>();
        readonly List<int> cachedIdsForRemove = new List<int>();

        internal VehicleNetworkSyncManager(MultiplayerGameManager multiplayerGameManager) {
            this.multiplayerGameManager = multiplayerGameManager;
        }

        internal void UpdateNotControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity) {
            SetNetworkData(vehicleId, position, rotation, velocity, null);
        }

        internal void UpdateControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity, int controls) {
            SetNetworkData(vehicleId, position, rotation, velocity, controls);
        }

        void SetNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity, int? controls) {
            VehicleNetworkData vehicleData;
            if (!data.TryGetValue(vehicleId, out vehicleData)) {
                vehicleData = data[vehicleId] = new VehicleNetworkData();
            }
            vehicleData.position = position;
            vehicleData.rotation = rotation;
            vehicleData.velocity = velocity;
            vehicleData.controls = controls;
        }

        internal void Update() {
            foreach (var item in data) {
                Vehicle vehicle = multiplayerGameManager.VehicleManager.GetVehicle(item.Key);
                if (vehicle == null || vehicle.Destroyed) {
                    cachedIdsForRemove.Add(item.Key);
                    continue;
                }
                UpdateVehicle(vehicle, item.Value);
            }

            foreach (var key in cachedIdsForRemove) {
                data.Remove(key);
            }
            cachedIdsForRemove.Clear();
        }

        void UpdateVehicle(Vehicle vehicle, VehicleNetworkData vehicleData) {
            Transform transform = vehicle.gameObject.transform;

            // The local driver moves the vehicle itself; its state is kept so the vehicle stays
            // where it was left.
            if (vehicle.DriverId != 0 && vehicle.DriverId == multiplayerGameManager.AvatarManager.LocalAvatarId) {
                vehicleData.position = transform.position;
                vehicleData.rotation = transform.rotation;
                vehicleData.velocity = vehicle.rigidBody.velocity;
                vehicleData.controls = null;
                return;
            }

            if (vehicleData.controls.HasValue && vehicle.DriverId != 0) {
                vehicle.controls.LoadFromInt(vehicleData.controls.Value);
                vehicleData.position += vehicleData.velocity * Time.deltaTime;
            } else {
                vehicle.controls.throttle = 0f;
                vehicle.controls.steering = 0f;
                vehicleData.velocity = Vector3.zero;
            }

            if (transform.position.SqrDistance(vehicleData.position) > MaxDeltaSqr) {
                transform.position = vehicleData.position;
                transform.rotation = vehicleData.rotation;
            } else {
                float blend = Mathf.Clamp01(BlendSpeed * Time.deltaTime);
                transform.position = Vector3.Lerp(transform.position, vehicleData.position, blend);
                transform.rotation = Quaternion.Slerp(transform.rotation, vehicleData.rotation, blend);
            }
            vehicle.rigidBody.velocity = vehicleData.velocity;
        }
    }
}
