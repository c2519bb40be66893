using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// The spread a weapon's recoil adds to its shots, in degrees: each shot adds to it up to the
	/// weapon's maximum error, and it returns to zero at the weapon's return speed per second.
	/// </summary>
	internal class RecoilController
	{
		private float recoilReturn;
		private float maxError;

		internal float Recoil { get; private set; }

		internal void SetRecoilParams(float recoilReturn, float maxError)
		{
			this.recoilReturn = recoilReturn;
			this.maxError = maxError;
		}

		internal void AddRecoil(float recoil)
		{
			Recoil = Mathf.Min(Recoil + recoil, maxError);
		}

		internal void Update()
		{
			Recoil = Mathf.MoveTowards(Recoil, 0f, recoilReturn * Time.deltaTime);
		}

		internal void Reset()
		{
			Recoil = 0f;
		}
	}
}
