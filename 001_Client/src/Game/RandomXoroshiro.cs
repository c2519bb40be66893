namespace Client.Game
{
	/// <summary>
	/// The xoroshiro128+ generator over an RNGState, so clients that share a seed draw the same
	/// numbers in the same order.
	/// </summary>
	internal static class RandomXoroshiro
	{
		/// <summary>
		/// Fills the state from the seed with splitmix64, so even a zero seed gives a usable
		/// state.
		/// </summary>
		internal static void Seed(ref RNGState state, ulong seed)
		{
			state.s0 = SplitMix(ref seed);
			state.s1 = SplitMix(ref seed);
		}

		/// <summary>
		/// A number from 0 up to, but not including, max.
		/// </summary>
		internal static int NextInt(ref RNGState state, int max)
		{
			return (int)(Next(ref state) % (ulong)max);
		}

		/// <summary>
		/// A number from 0 up to, but not including, 1.
		/// </summary>
		internal static float NextFloat(ref RNGState state)
		{
			return (Next(ref state) >> 40) / (float)(1 << 24);
		}

		private static ulong Next(ref RNGState state)
		{
			ulong s0 = state.s0;
			ulong s1 = state.s1;
			ulong result = s0 + s1;
			s1 ^= s0;
			state.s0 = RotateLeft(s0, 24) ^ s1 ^ (s1 << 16);
			state.s1 = RotateLeft(s1, 37);
			return result;
		}

		private static ulong SplitMix(ref ulong x)
		{
			x += 0x9E3779B97F4A7C15UL;
			ulong z = x;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}

		private static ulong RotateLeft(ulong x, int k)
		{
			return (x << k) | (x >> (64 - k));
		}
	}
}
