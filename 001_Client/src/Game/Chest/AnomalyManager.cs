/*
 * Tracks the anomalies placed in the scene and runs a timed gathering process for the local
 * player. ResetAnomalies builds one Anomaly for each child of the "AnomalyPoints" object, keyed by
 * child index, and collects the danger positions. Update is then called every frame: it finds the
 * anomaly whose radius contains the local avatar and fills that anomaly's OpenProgress while the
 * avatar stays still. When progress reaches 1, it asks GameManager to gather the anomaly.
 * GatherAnomaly removes the anomaly from the dictionary and hands its parts over to physics. Each
 * Anomaly clamps its own progress and keeps its progress ring and gather particles in step with
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game.Chest
{

	delegate void GatherAnomalyAction(int id);

	/// <summary>
	/// Wraps one anomaly scene object: its progress ring material, its child particle systems,
	/// animators, rigidbodies and mesh colliders, and a gather effect instantiated under it.
	/// </summary>
	class Anomaly
	{
		internal readonly int id;
		internal readonly GameObject anomalyObject;
		readonly GameObject progressObject;
		readonly Material progressMaterial;
		Animation animation;

		float openProgress = 0;
		/// <summary>
		/// The setter clamps the value to 0..1; for example, 1.3 is stored as 1. The ring is hidden
		/// at 0, and the shader receives 0 at full progress. Gather particles play only while
		/// progress is strictly between 0 and 1. isPlayingGathering makes Play and Stop run only on
		/// transitions, not on every assignment.
		/// </summary>
		internal float OpenProgress
		{
			get { return openProgress; }
			set {
				openProgress = value;
				if (openProgress > 1)
				{
					openProgress = 1;
				}
				if (openProgress < 0)
				{
					openProgress = 0;
				}

				// progressMaterial stays null when the Progress child was missing, so the ring
				// update is skipped for such anomalies.
				if (progressMaterial != null)
				{
					this.progressObject.SetActive(openProgress != 0);
					progressMaterial.SetFloat("_Progress", openProgress == 1 ? 0 : openProgress);
				}
				if (openProgress > 0 && openProgress < 1)
				{
					if (!isPlayingGathering)
					{
						isPlayingGathering = true;
						foreach (var p in gatherEffects)
						{
							p.Play();
						}
					}
				}
				else if (isPlayingGathering)
				{
					isPlayingGathering = false;
					foreach (var p in gatherEffects)
					{
						p.Stop();
					}
				}
			}
		}

		internal ParticleSystem[] particleSystems;
		internal Animator[] animators;
		internal Rigidbody[] rigids;
		internal MeshCollider[] colliders;
		/// <summary>
		/// Derived in the constructor as half of (largest lossy scale axis of Progress + 2). For
		/// example, scale (4, 1, 6) gives (6 + 2) * 0.5 = 4 world units. Without a Progress child
		/// it is 1.
		/// </summary>
		internal float radius = 0;
		internal bool isPlayingGathering;
		internal ParticleSystem[] gatherEffects;

		internal Anomaly(int id, GameObject anomalyObject)
		{
			this.id = id;
			this.anomalyObject = anomalyObject;
			var progressTransform = anomalyObject.transform.Find("Progress");
			if (progressTransform == null)
			{
				Debug.LogError("Anomaly must contain Progress object: " + anomalyObject.name);
			}
			else
			{
				progressObject = progressTransform.gameObject;
				var mr = this.progressObject.GetComponent<MeshRenderer>();
				progressMaterial = mr.material;
				var size = progressObject.transform.lossyScale;
				radius = Mathf.Max(radius, size.x);
				radius = Mathf.Max(radius, size.y);
				radius = Mathf.Max(radius, size.z);
			}

			radius += 2;
			radius *= 0.5f;

			// This runs before gatherEffects is assigned. With progress 0 and isPlayingGathering
			// false, the setter only hides the ring and never touches the effect array.
			OpenProgress = 0;

			particleSystems = anomalyObject.GetComponentsInChildren<ParticleSystem>();
			animators = anomalyObject.GetComponentsInChildren<Animator>();
			rigids = anomalyObject.GetComponentsInChildren<Rigidbody>();

			if (particleSystems == null)
			{
				Debug.LogWarning("Anomaly does not contain particle systems: " + anomalyObject.name);
				particleSystems = new ParticleSystem[0];
			}
			if (animators == null)
			{
				Debug.LogWarning("Anomaly does not contain animators: " + anomalyObject.name);
				animators = new Animator[0];
			}
			if (rigids == null)
			{
				Debug.LogWarning("Anomaly does not contain rigid bodies: " + anomalyObject.name);
				rigids = new Rigidbody[0];
			}
			else
			{
				// Rigidbodies start kinematic without collisions and colliders start disabled, so
				// the anomaly stays static until Gather releases them.
				foreach (var r in rigids)
				{
					r.isKinematic = true;
					r.detectCollisions = false;
				}
			}

			colliders = anomalyObject.GetComponentsInChildren<MeshCollider>();
			if (colliders == null)
			{
				Debug.LogWarning("Anomaly does not contain mesh colliders: " + anomalyObject.name);
				colliders = new MeshCollider[0];
			}
			else
			{
				foreach (var c in colliders)
				{
					c.enabled = false;
				}
			}

			// The gather effect is parented one unit above the anomaly's origin and stopped, so it
			// plays only through OpenProgress changes.
			var egPrefab = Resources.Load<GameObject>("Prefabs/Effects/AnomalyExtinction");
			var eg = Object.Instantiate(egPrefab);
			this.gatherEffects = eg.transform.GetComponentsInChildren<ParticleSystem>();
			eg.transform.SetParent(anomalyObject.transform, false);
			eg.transform.localPosition = Vector3.up;
			eg.transform.localRotation = Quaternion.identity;
			foreach (var p in this.gatherEffects)
			{
				p.Stop();
			}
		}

		/// <summary>
		/// Stops the ambient particles and animators and gives the rigidbodies to physics with
		/// collisions on. It destroys the rigidbody components after 5 seconds and the colliders
		/// after 6. Replacing gatherEffects with an empty array means later OpenProgress changes no
		/// longer start or stop the gather effect.
		/// </summary>
		internal void Gather()
		{
			foreach (ParticleSystem ps in particleSystems)
			{
				ps.Stop();
			}

			foreach (var a in animators)
			{
				a.enabled = false;
			}

			foreach (Rigidbody r in rigids)
			{
				r.isKinematic = false;
				r.detectCollisions = true;

				Object.Destroy(r, 5);
			}

			foreach (MeshCollider c in colliders)
			{
				c.enabled = true;
				Object.Destroy(c, 6);
			}

			this.gatherEffects = new ParticleSystem[0];
		}
	}

	class AnomalyManager
	{
		internal readonly GameManager gameManager;
		internal readonly Dictionary<int, Anomaly> anomalies = new Dictionary<int, Anomaly>();
		internal readonly List<Vector3> bigAnomalies = new List<Vector3>();

		internal event GatherAnomalyAction OnLocalPlayerGatherAnomaly;

		internal AnomalyManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		/// <summary>
		/// An unknown id is ignored, so a second call for the same id does nothing.
		/// </summary>
		internal void GatherAnomaly(int id)
		{
			if (anomalies.ContainsKey(id))
			{
				anomalies[id].Gather();
				anomalies.Remove(id);
			}
		}

		/// <summary>
		/// nearestAvailableAnomaly carries the local player's target between frames. lastPlayerPos
		/// is the avatar position from the previous frame. lastNotificationTime limits how often
		/// danger notifications fire.
		/// </summary>
		private Anomaly nearestAvailableAnomaly;
		private Vector3 lastPlayerPos;
		private float lastNotificationTime;

		internal void Update()
		{
			bool isGameMode = this.gameManager.gameMode == GameManager.GameMode.Normal ||
			                  this.gameManager.gameMode == GameManager.GameMode.SoundTest;
			// Nothing runs outside Normal and SoundTest modes, or once the local gathered count
			// equals the maximum.
			if (!isGameMode || this.gameManager.localResourceDrop.GatheredAnomaliesCount == 
				this.gameManager.localResourceDrop.GetMaxAnomaliesAmount())
			{
				return;
			}

			var avatarController = gameManager.AvatarManager.LocalAvatar;

			// Last frame's target is kept so it can skip the check for other avatars and be reset
			// if it is no longer chosen.
			var nearestAvailableAnomalyChest = nearestAvailableAnomaly;
			nearestAvailableAnomaly = null;

			foreach (Anomaly anomaly in anomalies.Values)
			{
				if (avatarController != null)
				{
					if ((avatarController.character.transform.position - anomaly.anomalyObject.transform.position)
					    .sqrMagnitude < anomaly.radius * anomaly.radius)
					{
						// When several anomalies contain the avatar, the last one iterated wins
						// and the earlier candidate's progress drops to 0.
						if (nearestAvailableAnomaly != null && nearestAvailableAnomaly != anomaly)
						{
							nearestAvailableAnomaly.OpenProgress = 0;
						}

						nearestAvailableAnomaly = anomaly;
					}
				}
				else
				{
					nearestAvailableAnomaly = null;
				}

				// Anomalies already in progress, or targeted by the local player last frame, keep
				// their state. Since 0.0001 is not greater than 0.0001, an anomaly marked by
				// another avatar is checked again every frame.
				if (anomaly.OpenProgress > 0.0001f || anomaly == nearestAvailableAnomalyChest)
				{
					continue;
				}

				// Any living, non-local, non-bot avatar slower than about 0.71 units per second
				// (squared speed below 0.5) inside the radius sets progress to 0.0001. That value
				// lies between 0 and 1, so the gather particles start as a visual cue. Otherwise
				// progress is reset to 0.
				bool avatarAround = false;
				foreach (var avatar in gameManager.AvatarManager.avatars)
				{
					if (avatar.isLocalAvatar || avatar.IsBot || avatar.CurrentState == AvatarController.State.Dead)
					{
						continue;
					}
					if (avatar.Velocity.sqrMagnitude >= 0.5f)
					{
						continue;
					}
					if ((avatar.character.transform.position - anomaly.anomalyObject.transform.position)
					    .sqrMagnitude < anomaly.radius * anomaly.radius)
					{
						anomaly.OpenProgress = 0.0001f;
						avatarAround = true;
						break;
					}
				}
				if (!avatarAround)
				{
					anomaly.OpenProgress = 0;
				}
			}

			if (nearestAvailableAnomalyChest != null && nearestAvailableAnomalyChest != nearestAvailableAnomaly)
			{
				nearestAvailableAnomalyChest.OpenProgress = 0;
			}

			if (avatarController != null && nearestAvailableAnomaly != null)
			{
				Vector3 pos = avatarController.character.transform.position;
				// Stillness is measured as displacement per frame, not per second. Each still
				// frame adds deltaTime / 2, so a gather takes about 2 seconds; at 60 fps each
				// frame adds about 0.0083.
				if ((pos - lastPlayerPos).sqrMagnitude <
				    gameManager.chestLootSettings.maxMoveSpeedForOpen * gameManager.chestLootSettings.maxMoveSpeedForOpen)
				{
					nearestAvailableAnomaly.OpenProgress += Time.deltaTime / 2;
					if (nearestAvailableAnomaly.OpenProgress >= 1)
					{
						int n;
						// Update does not remove the anomaly itself; it stays in the dictionary
						// until GatherAnomaly is called for its id.
						gameManager.RequestGatherAnomaly(nearestAvailableAnomaly.id, out n);
						gameManager.gameEventManager.AnomalyGathered();
						nearestAvailableAnomaly = null;
					}
				}
				else
				{
					nearestAvailableAnomaly.OpenProgress = 0;
				}
				lastPlayerPos = pos;
			}
			// Fires at most once every 5 seconds of level time, while the avatar is within 7 units
			// of a danger point. The inner loop does not stop at the first match, so every nearby
			// point notifies in that frame.
			if (avatarController != null && Time.timeSinceLevelLoad - lastNotificationTime > 5)
			{
				foreach (var p in this.bigAnomalies)
				{
					if ((avatarController.character.transform.position - p).sqrMagnitude < 7 * 7)
					{
						this.lastNotificationTime = Time.timeSinceLevelLoad;
						this.gameManager.NotificationManager.AnomalyDanger();
					}
				}
			}
		}

		/// <summary>
		/// Ids are child indices 0..count-1. Old Anomaly objects are only dropped from the
		/// dictionary. If AnomalyPoints is missing, the method returns before bigAnomalies is
		/// cleared.
		/// </summary>
		internal void ResetAnomalies()
		{
			anomalies.Clear();
			nearestAvailableAnomaly = null;
			var rootGo = GameObject.Find("AnomalyPoints");
			if (rootGo == null)
			{
				Debug.LogWarning("No anomalies found");
				return;
			}
			Transform root = rootGo.transform;

			int count = root.childCount;
			for (int i = 0; i < count; i++)
			{
				var anomaly = new Anomaly(i, root.GetChild(i).gameObject);
				anomalies[i] = anomaly;
			}

			this.bigAnomalies.Clear();
			var dangerAnomalies = GameObject.Find("DangerAnomalyPoints");
			if (dangerAnomalies != null)
			{
				var dangerRoot = dangerAnomalies.transform;
				count = dangerRoot.childCount;
				for (int i = 0; i < count; i++)
				{
					var p = dangerRoot.GetChild(i).transform.position;
					this.bigAnomalies.Add(p);
				}
			}
		}
	}
}
