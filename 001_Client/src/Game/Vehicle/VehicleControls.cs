using UnityEngine;

namespace Client.Game.Vehicle
{
	/// <summary>
	/// The driver's input to a vehicle: throttle (backwards -1 to forwards 1) and steering (left
	/// -1 to right 1).
	/// </summary>
	internal class VehicleControls
	{
		internal float throttle;
		internal float steering;

		/// <summary>
		/// Packs both into one number for the network, a byte each: -1 is 0, 0 is 127, 1 is 254.
		/// </summary>
		internal int SaveToInt()
		{
			return ToByte(throttle) | ToByte(steering) << 8;
		}

		internal void LoadFromInt(int value)
		{
			throttle = FromByte(value & 0xFF);
			steering = FromByte(value >> 8 & 0xFF);
		}

		private static int ToByte(float value)
		{
			return Mathf.RoundToInt((Mathf.Clamp(value, -1f, 1f) + 1f) * 127f);
		}

		private static float FromByte(int value)
		{
			return value / 127f - 1f;
		}
	}
}
