/*
 * Animates two cloud layers on the world map. Each frame, both renderers' texture offsets scroll
 * at their own velocities, and both get the same shader color multiplier, blended from the
 * previous random direction toward a new one. The blend speed eases toward a random target, and a
 * new direction and target are chosen each time the blend passes 1. Unscaled time keeps this
 * moving when the time scale is 0.
 */
using UnityEngine;

namespace Client.MainMenu.UI.WorldMap
{
	public sealed class WorldMapCloudManager : MonoBehaviour
	{
		public Vector2 velocity1 = new Vector2(-0.03f, -0.04f);
		public Vector2 velocity2 = new Vector2(-0.03f, -0.04f);

		public float minLerpSpeed = 0.3f;
		public float maxLerpSpeed = 0.7f;

		public MeshRenderer r1;
		public MeshRenderer r2;

		private Vector4 currentVector = new Vector4(0.6f, 0.3f, 0.1f, 0);
		private Vector4 lastVector = new Vector4(0.3f, 0.6f, 0.1f, 0);

		private float targetLerpSpeed;
		private float lerpSpeed;

		private const float Dec = 1f;
		private const float Ac = 0.4f;
		private float lastRndTime = 0;

		private float currentLerp;

		private void Awake()
		{
			lerpSpeed = targetLerpSpeed = minLerpSpeed;
			// Starting at 1 makes the first Update pick a fresh direction at once.
			currentLerp = 1;
		}

		private void Update()
		{
			// Speed rises toward the target at 0.4 per second and falls at 1 per second, stopping
			// exactly at the target.
			if (targetLerpSpeed > lerpSpeed)
			{
				lerpSpeed += Time.unscaledDeltaTime * Ac;
				if (lerpSpeed > targetLerpSpeed)
					lerpSpeed = targetLerpSpeed;
			}
			else
			{
				lerpSpeed -= Time.unscaledDeltaTime * Dec;
				if (lerpSpeed < targetLerpSpeed)
					lerpSpeed = targetLerpSpeed;
			}

			currentLerp += Time.unscaledDeltaTime * lerpSpeed;
			if (currentLerp > 1)
			{
				Vector3 sph = Random.onUnitSphere;
				// Absolute values capped at 0.8 and then renormalized give a unit direction with
				// no negative component.
				sph.x = Mathf.Min(Mathf.Abs(sph.x), 0.8f);
				sph.y = Mathf.Min(Mathf.Abs(sph.y), 0.8f);
				sph.z = Mathf.Min(Mathf.Abs(sph.z), 0.8f);
				sph = sph.normalized;

				lastVector = currentVector;
				currentVector = new Vector4(sph.x, sph.y, sph.z, 0);

				currentLerp = 0;

				targetLerpSpeed = Random.Range(minLerpSpeed, maxLerpSpeed);
			}
			Vector4 lerp = Vector4.LerpUnclamped(lastVector, currentVector, currentLerp);

			Material curM;
			Vector2 curMainTextureOffset;

			curM = r1.material;
			curMainTextureOffset = curM.mainTextureOffset;
			curMainTextureOffset += velocity1 * Time.unscaledDeltaTime;
			// The remainder keeps each offset between -1 and 1 without changing the tiled image.
			curMainTextureOffset = new Vector2(curMainTextureOffset.x % 1, curMainTextureOffset.y % 1);
			curM.mainTextureOffset = curMainTextureOffset;
			curM.SetVector("_WorldMapMaskColorMultiplier", lerp);

			curM = r2.material;
			curMainTextureOffset = curM.mainTextureOffset;
			curMainTextureOffset += velocity2 * Time.unscaledDeltaTime;
			curMainTextureOffset = new Vector2(curMainTextureOffset.x % 1, curMainTextureOffset.y % 1);
			curM.mainTextureOffset = curMainTextureOffset;
			curM.SetVector("_WorldMapMaskColorMultiplier", lerp);
		}
	}
}
