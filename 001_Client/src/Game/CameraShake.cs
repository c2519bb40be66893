using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Shakes the match camera for a while. A stronger shake replaces a weaker one; the strength
	/// fades out over the duration.
	/// </summary>
	internal static class CameraShake
	{
		private static float startTime;
		private static float endTime;
		private static float strength;

		internal static void Shake(float duration, float power)
		{
			if (Time.time < endTime && CurrentStrength >= power)
			{
				return;
			}
			startTime = Time.time;
			endTime = Time.time + duration;
			strength = power;
		}

		/// <summary>
		/// The displacement to add to the camera this frame; zero once the shake is over.
		/// </summary>
		internal static Vector3 Offset
		{
			get { return Random.insideUnitSphere * CurrentStrength; }
		}

		private static float CurrentStrength
		{
			get
			{
				if (Time.time >= endTime)
				{
					return 0f;
				}
				return strength * (endTime - Time.time) / (endTime - startTime);
			}
		}
	}
}
