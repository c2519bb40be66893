namespace Client.Game
{
	/// <summary>
	/// The match's shared random generator: every client seeds it from the same match id, so
	/// placements drawn from it agree.
	/// </summary>
	internal class RandomGenerator
	{
		private ulong seed;
		private RNGState state;

		internal ulong GetSeed()
		{
			return seed;
		}

		/// <summary>
		/// The seed is the 64-bit FNV-1a hash of the text, which is the same on every client.
		/// </summary>
		internal void SetSeed(string text)
		{
			ulong hash = 14695981039346656037UL;
			foreach (char c in text)
			{
				hash = (hash ^ c) * 1099511628211UL;
			}
			seed = hash;
			RandomXoroshiro.Seed(ref state, seed);
		}

		/// <summary>
		/// A number from min up to, but not including, max.
		/// </summary>
		internal int NextInt(int min, int max)
		{
			return min + RandomXoroshiro.NextInt(ref state, max - min);
		}
	}
}
