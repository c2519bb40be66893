using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Plays the match's sounds: the notification, win and lose jingles, pickups, and the hits,
	/// heals and deaths heard where they happen. Positional sounds farther than HearingDistance
	/// from the camera are skipped.
	/// </summary>
	internal class GameAudioManager
	{
		private const string AudioPath = "Prefabs/Audio/Game/";
		private const float HearingDistance = 40f;

		internal readonly AudioSource notificationAudioSource;
		private readonly AudioSource winAudioSource;
		private readonly AudioSource loseAudioSource;
		private readonly AudioSource pickupAudioSource;

		/// <summary>
		/// Idle sources of each positional sound, reused once they finish playing.
		/// </summary>
		private readonly Dictionary<string, Stack<AudioSource>> freeSources = new Dictionary<string, Stack<AudioSource>>();
		private readonly List<KeyValuePair<string, AudioSource>> playingSources = new List<KeyValuePair<string, AudioSource>>();

		internal GameAudioManager(GameManager gameManager)
		{
			notificationAudioSource = CreateSource("Notification");
			winAudioSource = CreateSource("Win");
			loseAudioSource = CreateSource("Lose");
			pickupAudioSource = CreateSource("Pickup");
		}

		internal void PlayWin()
		{
			winAudioSource.Play();
		}

		internal void PlayLose()
		{
			loseAudioSource.Play();
		}

		internal void PlayItemPickup(int itemId)
		{
			ItemData itemData = Settings.Instance.itemSettings.GetItem(itemId);
			if (itemData != null && itemData.pickupAudioClip != null)
			{
				pickupAudioSource.PlayOneShot(itemData.pickupAudioClip);
			}
		}

		/// <summary>
		/// The sound of a bullet striking the named surface; an unnamed one sounds as "Default".
		/// Forced sounds play at any distance.
		/// </summary>
		internal void PlayHitSound(string materialName, Vector3 position, bool force = false)
		{
			PlayAt("Hit/" + (materialName ?? "Default"), position, force);
		}

		internal void PlayHealSound(Vector3 position, CharacterType characterType)
		{
			PlayAt("Heal/" + characterType, position, false);
		}

		internal void PlayEnemyDeathSound(Vector3 position, CharacterType characterType)
		{
			PlayAt("Death/" + characterType, position, false);
		}

		/// <summary>
		/// The local player's own death is heard at the camera, at any distance.
		/// </summary>
		internal void PlayLocalPlayerDeathSound(CharacterType characterType)
		{
			PlayAt("Death/" + characterType, Camera.main.transform.position, true);
		}

		/// <summary>
		/// Returns the positional sources that have finished to their pools.
		/// </summary>
		internal void Update()
		{
			for (int i = playingSources.Count - 1; i >= 0; i--)
			{
				if (!playingSources[i].Value.isPlaying)
				{
					freeSources[playingSources[i].Key].Push(playingSources[i].Value);
					playingSources.RemoveAt(i);
				}
			}
		}

		private void PlayAt(string sound, Vector3 position, bool force)
		{
			if (!force && (Camera.main.transform.position - position).sqrMagnitude > HearingDistance * HearingDistance)
			{
				return;
			}
			Stack<AudioSource> sources;
			if (!freeSources.TryGetValue(sound, out sources))
			{
				sources = new Stack<AudioSource>();
				freeSources.Add(sound, sources);
			}
			AudioSource source = sources.Count > 0 ? sources.Pop() : CreateSource(sound);
			source.transform.position = position;
			source.Play();
			playingSources.Add(new KeyValuePair<string, AudioSource>(sound, source));
		}

		private static AudioSource CreateSource(string sound)
		{
			return Object.Instantiate(Resources.Load<GameObject>(AudioPath + sound)).GetComponent<AudioSource>();
		}
	}
}
