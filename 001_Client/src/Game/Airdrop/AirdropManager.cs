/*
 * Spawns airdrop crates in waves and handles opening them, but only in Normal and SoundTest modes.
 * Each wave creates its crates once GameTime passes the wave's message delay and releases them
 * once it passes the drop delay, with a notification each time. Spawn points come from the
 * children of AirdropSpawnPoints and are claimed by moving them in front of
 * minAirdropAvailableSpawnPoint, so no point is handed out twice. Each Update advances every crate
 * and lets landed crates destroy vehicles beneath them. It also picks the crate the local player
 * can open and the nearest crate for a world marker, and fills the open progress while the player
 * holds still.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Game.Vehicle;
using Client.Game.Zone;
using static Client.MonoBehaviours.Settings;
using UnityEngine;
using Random = System.Random;

namespace Client.Game.Airdrop
{
	internal class AirdropManager
	{
		private readonly Dictionary<int, Airdrop> airdrops = new Dictionary<int, Airdrop>();

		/// <summary>
		/// Points before minAirdropAvailableSpawnPoint are used or excluded; the rest are free.
		/// </summary>
		private Vector3[] airdropSpawnPoints;

        private int minAirdropAvailableSpawnPoint;
        private int airdropSequenceId;

		private Airdrop nearestAvailableForOpenAirdrop;

		private Vector3 lastPlayerPos;

		private bool message1Showed;

		private int currentAirdropWaveIndex;

		internal readonly GameManager gameManager;

		internal Airdrop NearestAirdrop
		{
			get;
			private set;
		}

		internal ICollection<Airdrop> Airdrops
		{
			get
			{
				return this.airdrops.Values;
			}
		}

		/// <summary>
		/// True from the moment a wave's crates are created until they are released.
		/// </summary>
		internal bool DropInProgress
		{
			get
			{
				return this.message1Showed;
			}
		}

		/// <summary>
		/// With a messageDelay of 60, a dropDelay of 90 and a GameTime of 75, DropTimeLeft is 15
		/// and DropTimeTotal is 30.
		/// </summary>
		internal float DropTimeLeft
		{
			get
			{
				return this.gameManager.airdropSettings.airdropWaves[this.currentAirdropWaveIndex].dropDelay - this.gameManager.GameTime;
			}
		}

		internal float DropTimeTotal
		{
			get
			{
				AirdropWaveSettings airdropWaveSettings = this.gameManager.airdropSettings.airdropWaves[this.currentAirdropWaveIndex];
				return airdropWaveSettings.dropDelay - airdropWaveSettings.messageDelay;
			}
		}

		internal AirdropManager(GameManager gameManager)
		{
			this.gameManager = gameManager;

			// In other modes no spawn points are read, and Update returns early under the same
			// check.
			if (gameManager.gameMode != GameManager.GameMode.Normal && gameManager.gameMode != GameManager.GameMode.SoundTest)
			{
				return;
			}
			Transform transform = GameObject.Find("AirdropSpawnPoints").transform;
			this.airdropSpawnPoints = new Vector3[transform.childCount];
			for (int i = 0; i < this.airdropSpawnPoints.Length; i++)
			{
				this.airdropSpawnPoints[i] = transform.GetChild(i).position;
			}
		}

		internal void OpenAirdrop(int id)
		{
			Airdrop airdrop;
			if (!this.airdrops.TryGetValue(id, out airdrop))
			{
				return;
			}
			airdrop.Open();
		}

		internal void Update()
		{
			if (this.gameManager.gameMode != GameManager.GameMode.Normal && this.gameManager.gameMode != GameManager.GameMode.SoundTest)
			{
				return;
			}
			AvatarController avatarInSector = this.gameManager.AvatarManager.LocalAvatar;
			// The previous candidate is kept so its progress can be reset if it stops being the
			// candidate this frame.
			Airdrop airdrop = this.nearestAvailableForOpenAirdrop;
			this.nearestAvailableForOpenAirdrop = null;
			this.NearestAirdrop = null;
			float nearestSqrDistance = float.MaxValue;
			foreach (Airdrop airdrop2 in this.airdrops.Values)
			{
				airdrop2.Update();
				// A landed crate destroys at most one vehicle within vehicleCrashDistance per
				// frame. vehicleChecked is set only on a frame with no vehicle in range, so a
				// crate keeps crushing on later frames until none are left.
				if (airdrop2.CurrentState == Airdrop.State.Dropped && !airdrop2.vehicleChecked)
				{
					bool vehicleCrushed = false;
					foreach (Client.Game.Vehicle.Vehicle vehicle in this.gameManager.VehicleManager.vehicles.Values)
					{
						if (!vehicle.Destroyed)
						{
							if ((vehicle.gameObject.transform.position - airdrop2.airdropBox.transform.position).sqrMagnitude <= this.gameManager.airdropSettings.vehicleCrashDistance * this.gameManager.airdropSettings.vehicleCrashDistance)
							{
								this.gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
								// The local avatar is read again after a vehicle is destroyed.
								avatarInSector = this.gameManager.AvatarManager.LocalAvatar;
								vehicleCrushed = true;
								break;
							}
						}
					}
					if (!vehicleCrushed)
					{
						airdrop2.vehicleChecked = true;
					}
				}
				if (!airdrop2.IsOpened)
				{
					if (avatarInSector != null)
					{
						float sqrMagnitude = (avatarInSector.character.transform.position - airdrop2.airdropBox.transform.position).sqrMagnitude;
						// When several landed crates are within openDistance, the last one in
						// dictionary order wins and the earlier one's progress is reset.
						if (airdrop2.CurrentState == Airdrop.State.Dropped && sqrMagnitude < this.gameManager.airdropSettings.openDistance * this.gameManager.airdropSettings.openDistance)
						{
							if (this.nearestAvailableForOpenAirdrop != null && this.nearestAvailableForOpenAirdrop != airdrop2)
							{
								this.nearestAvailableForOpenAirdrop.OpenProgress = 0f;
							}
							this.nearestAvailableForOpenAirdrop = airdrop2;
						}
						// The marker target is the nearest unopened crate, in any state, whose
						// lifetime is still within worldMarkerMaxTime.
						if (airdrop2.LifeTime <= this.gameManager.airdropSettings.worldMarkerMaxTime && sqrMagnitude < nearestSqrDistance)
						{
							nearestSqrDistance = sqrMagnitude;
							this.NearestAirdrop = airdrop2;
						}
					}
					else
					{
						this.nearestAvailableForOpenAirdrop = null;
					}
				}
			}
			if (airdrop != null && airdrop != this.nearestAvailableForOpenAirdrop)
			{
				airdrop.OpenProgress = 0f;
			}
			if (avatarInSector != null && this.nearestAvailableForOpenAirdrop != null)
			{
				Vector3 position = avatarInSector.character.transform.position;
				// Compares the distance moved since the previous frame against
				// maxMoveSpeedForOpen, not a speed per second. Progress fills while the player
				// stays under it and resets otherwise. With an openTime of 3, progress reaches 1
				// after 3 seconds of standing still. lastPlayerPos is updated only while a
				// candidate exists.
				if ((position - this.lastPlayerPos).sqrMagnitude < this.gameManager.airdropSettings.maxMoveSpeedForOpen * this.gameManager.airdropSettings.maxMoveSpeedForOpen)
				{
					this.nearestAvailableForOpenAirdrop.OpenProgress += Time.deltaTime / this.gameManager.airdropSettings.openTime;
					if (this.nearestAvailableForOpenAirdrop.OpenProgress >= 1f)
					{
						// On completion the crate is opened locally, the open is requested by id,
						// and chest items are dropped at the crate.
						this.gameManager.gameEventManager.AirdropOpen();
						this.nearestAvailableForOpenAirdrop.Open();
						this.gameManager.RequestAirdropOpen(this.nearestAvailableForOpenAirdrop.id);
						this.GetAirdropItems(this.nearestAvailableForOpenAirdrop.airdropBox.transform.position);
						this.nearestAvailableForOpenAirdrop = null;
					}
				}
				else
				{
					this.nearestAvailableForOpenAirdrop.OpenProgress = 0f;
				}
				this.lastPlayerPos = position;
			}
			AirdropWaveSettings[] airdropWaves = this.gameManager.airdropSettings.airdropWaves;
			if (this.currentAirdropWaveIndex < airdropWaves.Length)
			{
				AirdropWaveSettings airdropWaveSettings = airdropWaves[this.currentAirdropWaveIndex];
				// If GameTime passes both delays in one frame, the crates are created and released
				// in the same Update.
				if (!this.message1Showed && this.gameManager.GameTime > airdropWaveSettings.messageDelay)
				{
					this.message1Showed = true;
					this.RefreshSpawnPoints();
					for (int i = 0; i < airdropWaveSettings.amount; i++)
					{
						this.CreateAirdrop();
					}
					this.gameManager.HUD.ShowNotification(HUDView.NotificationType.Airdrop, LocalizationManager.GetLocalizedValue("notificationAirdrop1"), 5f);
				}
				if (this.gameManager.GameTime > airdropWaveSettings.dropDelay)
				{
					foreach (Airdrop airdrop3 in this.airdrops.Values)
					{
						if (airdrop3.CurrentState == Airdrop.State.Prepare)
						{
							airdrop3.Drop();
						}
					}
					// Advancing the index ends this wave; once the index reaches the wave count,
					// no more crates spawn.
					this.currentAirdropWaveIndex++;
					this.message1Showed = false;
					this.gameManager.HUD.ShowNotification(HUDView.NotificationType.AirdropReady, LocalizationManager.GetLocalizedValue("notificationAirdrop2"), 5f);
				}
			}
		}

		/// <summary>
		/// Partitions free points so those outside the green zone come first and are claimed by
		/// advancing the minimum index; points in it stay free for the crates.
		/// </summary>
		private void RefreshSpawnPoints()
		{
			ZoneInfoProcessor zoneInfoProcessor = this.gameManager.ZoneInfoProcessor;
			int greenZoneCount = 0;
			for (int i = this.minAirdropAvailableSpawnPoint; i < this.airdropSpawnPoints.Length; i++)
			{
				Vector3 spawnPoint = this.airdropSpawnPoints[i];
				if (zoneInfoProcessor.IsPointInGreenZone(spawnPoint))
				{
					greenZoneCount++;
				}
				else
				{
					// A positive greenZoneCount means the slot at the minimum index holds a
					// green-zone point, so the swap moves the non-green point in front. Example:
					// free points [G, N, G] from index 0 become [N, G, G] with the minimum index
					// at 1.
					if (greenZoneCount > 0)
					{
						this.airdropSpawnPoints[i] = this.airdropSpawnPoints[this.minAirdropAvailableSpawnPoint];
						this.airdropSpawnPoints[this.minAirdropAvailableSpawnPoint] = spawnPoint;
					}
					this.minAirdropAvailableSpawnPoint++;
				}
			}
		}

		private Vector3 GetRandomSpawnPoint()
		{
			int freePointCount = this.airdropSpawnPoints.Length - this.minAirdropAvailableSpawnPoint;
			// When every point is claimed, this logs an error and returns Vector3.zero, so the
			// crate spawns at the world origin.
			if (freePointCount == 0)
			{
				Debug.LogError("Could not get airdrop spawn point!");
				return Vector3.zero;
			}
			// The seed combines the game RNG's seed with the free point count, so the same game
			// seed and count always pick the same point.
			ulong hashCode = (ulong)(this.gameManager.random.GetSeed() + (ulong)((long)freePointCount));
			RNGState rnd = new RNGState();
            RandomXoroshiro.Seed(ref rnd, hashCode);
			int pointIndex = RandomXoroshiro.NextInt(ref rnd,freePointCount) + this.minAirdropAvailableSpawnPoint;

			// The chosen point is swapped to the minimum index and claimed, so later calls draw
			// only from the points that remain.
			Vector3 result = this.airdropSpawnPoints[pointIndex];
			this.airdropSpawnPoints[pointIndex] = this.airdropSpawnPoints[this.minAirdropAvailableSpawnPoint];
			this.airdropSpawnPoints[this.minAirdropAvailableSpawnPoint] = result;
			this.minAirdropAvailableSpawnPoint++;
			return result;
		}

		private void CreateAirdrop()
		{
			UnityEngine.Vector3 position = GetRandomSpawnPoint();
			// Ids start at 0 and are never reused. They are the ids used by OpenAirdrop and
			// RequestAirdropOpen.
			int airdropId = this.airdropSequenceId++;
            Airdrop airdrop = new Airdrop(airdropId, position, this.gameManager.airdropSettings, OnAirdropCollision);
            this.airdrops[airdropId] = airdrop;
		}

		private void OnAirdropCollision(GameObject gameObject)
		{
			// Runs only while a crate has not landed. An avatar hit by the crate gets a hit
			// request naming itself as the source, with one request for bots and another for
			// players. If no avatar matches, a live vehicle whose game object was hit is
			// destroyed.
			AvatarController avatarController = this.gameManager.AvatarManager.avatars.FirstOrDefault((AvatarController a) => a.character.gameObject == gameObject);
			if (avatarController != null)
			{
				if (avatarController.IsBot)
				{
					this.gameManager.RequestHitBot(avatarController.id, avatarController.id, -5, 500, 1, false);
				}
				else
				{
					this.gameManager.RequestHitPlayer(avatarController.id, avatarController.id, -5, 500, false);
				}
			}
			else
			{
				Client.Game.Vehicle.Vehicle vehicle = (from v in this.gameManager.VehicleManager.vehicles.Values
				where !v.Destroyed && v.gameObject == gameObject
				select v).FirstOrDefault<Client.Game.Vehicle.Vehicle>();
				if (vehicle != null)
				{
					this.gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
				}
			}
		}

		private void GetAirdropItems(Vector3 pos)
		{
			// Drops chest items of Epic rarity at the crate's position.
			this.gameManager.ChestManager.DropChestItems(0, Rarity.Epic, pos);
		}
	}
}
