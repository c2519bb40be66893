using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Collects the noises the local player hears (shots, explosions, steps, rustling bushes) so
	/// the HUD can mark where they came from.
	/// </summary>
	internal class AudibilityManager
	{
		/// <summary>
		/// The upper four bits are the marker group a noise is drawn with: loud noises, steps and
		/// stealth.
		/// </summary>
		internal enum NoiseType : byte
		{
			Explosion = 0x00,
			Shot = 0x01,
			Run = 0x10,
			Crouch = 0x11,
			Stealth = 0x20
		}

		internal struct Noise
		{
			internal NoiseType type;
			internal Vector3 position;
			/// <summary>
			/// The direction from the local avatar, in degrees around the vertical axis.
			/// </summary>
			internal float angle;
			/// <summary>
			/// The width of the marker in degrees: the farther the noise, the less exact.
			/// </summary>
			internal float arcLength;
			/// <summary>
			/// When the marker starts to fade out.
			/// </summary>
			internal float endTime;
		}

		internal readonly List<Noise> noises = new List<Noise>();
		private readonly AvatarManager avatarManager;

		internal AudibilityManager(AvatarManager avatarManager)
		{
			this.avatarManager = avatarManager;
		}

		/// <summary>
		/// The local player's own noises and those beyond hearing distance are not marked. A noise
		/// of the same kind close to a marked one refreshes that marker.
		/// </summary>
		internal void AddNoise(NoiseType type, Vector3 position, bool isLocal)
		{
			AvatarController localAvatar = avatarManager.LocalAvatar;
			if (isLocal || localAvatar == null)
			{
				return;
			}
			Settings.AudibilitySettings settings = Settings.Instance.audibilitySettings;
			Vector3 direction = position - localAvatar.character.transform.position;
			direction.y = 0;
			float hearingDistance = GetHearingDistance(type, settings);
			if (direction.magnitude > hearingDistance)
			{
				return;
			}
			float endTime = Time.time + settings.noiseMarkerShowTime + settings.noiseMarkerVisibleTime;
			for (int i = 0; i < noises.Count; i++)
			{
				Noise noise = noises[i];
				if (noise.type == type && (noise.position - position).magnitude < settings.minDistanceBetweenSounds)
				{
					noise.endTime = endTime;
					noises[i] = noise;
					return;
				}
			}
			noises.Add(new Noise
			{
				type = type,
				position = position,
				angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg,
				arcLength = Mathf.Lerp(settings.minArcLength, settings.maxArcLength, direction.magnitude / hearingDistance),
				endTime = endTime
			});
		}

		/// <summary>
		/// Drops the noises whose markers have faded out.
		/// </summary>
		internal void Update()
		{
			float hideTime = Settings.Instance.audibilitySettings.noiseMarkerHideTime;
			noises.RemoveAll(noise => Time.time > noise.endTime + hideTime);
		}

		private static float GetHearingDistance(NoiseType type, Settings.AudibilitySettings settings)
		{
			switch (type)
			{
				case NoiseType.Explosion:
					return settings.explosionNoiseDistance;
				case NoiseType.Shot:
					return settings.shotNoiseDistance;
				case NoiseType.Run:
					return settings.runNoiseDistance;
				default:
					return settings.crouchNoiseDistance;
			}
		}
	}
}
