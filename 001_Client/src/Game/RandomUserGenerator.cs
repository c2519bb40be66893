namespace Client.Game
{
	/// <summary>
	/// Names for the bots, drawn from the list the server hands out. A seed always gives the
	/// same name, so every client names a bot alike.
	/// </summary>
	internal static class RandomUserGenerator
	{
		private static string[] names = new string[0];

		internal static void SetRandomNames(string[] randomNames)
		{
			names = randomNames;
		}

		/// <summary>
		/// Without a list from the server, a bot is named "Player" and a number.
		/// </summary>
		internal static string GenerateRandomUserName(ulong seed)
		{
			RNGState state = default;
			RandomXoroshiro.Seed(ref state, seed);
			if (names.Length == 0)
			{
				return "Player" + RandomXoroshiro.NextInt(ref state, 100000);
			}
			return names[RandomXoroshiro.NextInt(ref state, names.Length)];
		}
	}
}
