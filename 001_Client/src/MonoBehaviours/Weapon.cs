/*
 * Per-weapon view component that holds its spawn points, effect names and audio sources. It
 * toggles renderers and attached objects for visibility and ammo state, and plays shot and reload
 * sounds on request. In Awake it switches the weapon renderer's materials to the Custom/Character
 * shader and exposes them through materials.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
	public class Weapon : MonoBehaviour
	{
		internal int ItemId;
		
		[Range(0f, 1f)]
		[SerializeField] private float recoilStrength = 1f;

		public Vector3 backBagPositionOffset;
		public Vector3 backBagRotation;

		[SerializeField] private Renderer weaponRenderer;
		[SerializeField] private Renderer weaponRendererLeft;
		[SerializeField] private AudioSource bulletLoadedAudioSource;
		[SerializeField] private AudioSource cancelReloadingAudioSource;
		[SerializeField] private AudioSource reloadingFinishedAudioSource;
		[SerializeField] private AudioSource reloadingStartAudioSource;
		
		[SerializeField] private GameObject[] disableIfIsntVisible = new GameObject[0];
		[SerializeField] private GameObject[] disableIfHasntAmmo = new GameObject[0];

		public Transform leftHandDummy;
		public Transform shellSpawn;
		public Transform bulletSpawn;
		public Transform bulletSpawn2;

		public string shellEffect;
		public string tracerEffect;
		public string muzzleEffect;

		public AudioSource[] shotAudioSources;
		private AudioSource lastShotAudioSource;
		public AudioSource shotLoopAudioSource;

		[HideInInspector]
		public Material[] materials;

		/// <summary>
		/// Reads and writes the main renderer's enabled flag. The setter returns early when nothing
		/// changes. Otherwise it also updates the optional left renderer and activates or
		/// deactivates every object in disableIfIsntVisible to match.
		/// </summary>
		internal bool IsVisible
		{
			get { return weaponRenderer.enabled; }
			set
			{
				if(weaponRenderer.enabled == value) return;

				weaponRenderer.enabled = value;

				if(weaponRendererLeft)
				{
					weaponRendererLeft.enabled = value;
				}

				foreach (var go in disableIfIsntVisible)
				{
					go.SetActive(value);
				}
			}
		}

		public float GetRecoilStrength()
		{
			return recoilStrength;
		}

		private void Awake()
		{
			// Renderer.materials returns instance copies for this renderer, so the shader swap
			// below affects only this weapon, not shared material assets.
			materials = weaponRenderer.materials;

			foreach (Material m in materials)
			{
				m.shader = Shader.Find("Custom/Character");
			}
		}

		/// <summary>
		/// Stops the previous shot sound before starting a new one, so at most one clip from
		/// shotAudioSources plays at a time. The integer form of Random.Range excludes its upper
		/// bound, so the index is always in 0..Length-1.
		/// </summary>
		internal void PlayShot()
		{
			if (shotAudioSources == null || shotAudioSources.Length == 0)
			{
				return;
			}

			if(lastShotAudioSource != null)
			{
				lastShotAudioSource.Stop();
			}

			lastShotAudioSource = shotAudioSources[Random.Range(0, shotAudioSources.Length)];
			lastShotAudioSource.Play();
		}
		internal void PlayReloadingStart()
		{
			if(reloadingStartAudioSource)
			{
				reloadingStartAudioSource.Play();
			}
		}

		internal void PlayCancelReloading()
		{
			if(cancelReloadingAudioSource)
			{
				cancelReloadingAudioSource.Play();
			}
		}

		internal void PlayLoadBulletsSound()
		{
			if(bulletLoadedAudioSource)
			{
				bulletLoadedAudioSource.Play();
			}
		}

		internal void StopReloadingStartSound()
		{
			if(reloadingStartAudioSource && reloadingStartAudioSource.isPlaying)
			{
				reloadingStartAudioSource.Stop();
			}
		}

		internal void PlayReloadingFinished()
		{
			if(reloadingFinishedAudioSource)
			{
				reloadingFinishedAudioSource.Play();
			}
		}
		
		/// <summary>
		/// Shows the objects in disableIfHasntAmmo when loaded is true and hides them otherwise,
		/// skipping null entries.
		/// </summary>
		public void SetLoaded(bool loaded)
		{
			foreach (var g in disableIfHasntAmmo)
			{
				if (g) g.SetActive(loaded);
			}
		}
	}
}
