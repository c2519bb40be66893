/*
 * Creates the shared click AudioSource from a Resources prefab; it persists across scene loads and
 * is hidden from the hierarchy.
 */
using System;
using UnityEngine;

namespace Client
{
	internal static class GeneralAudioManager
	{
		private static bool initialzied;
		internal static AudioSource ClickAudioSource { get; private set; }

		internal static void Init()
		{
			// A second Init call throws instead of creating a duplicate source.
			if (initialzied) throw new Exception("GeneralAudioManager already initialized!");

			initialzied = true;

			ClickAudioSource = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/General/Click")).GetComponent<AudioSource>();
			UnityEngine.Object.DontDestroyOnLoad(ClickAudioSource.gameObject);
			ClickAudioSource.gameObject.hideFlags = HideFlags.HideInHierarchy;
		}
	}
}
