// Stand-in for the game's real-time server's match rules: the match size and the knock-down, read from the game data the
// client ships (Resources "Settings", its totalPlayerCount and kneeStateSettings), so the server counts as the client does;
// not the game's server code.
using System;
using UnityEngine;

namespace GameSparks.Backend {
	public class MatchRules : ScriptableObject {
		// Players and bots a match holds, the count a match is filled to.
		public int totalPlayerCount;
		public KneeState kneeStateSettings;

		[Serializable]
		public class KneeState {
			// A knocked-down player has -deathHealth left, and stands up with kneeStateMaxHealth unless finished first.
			public int kneeStateMaxHealth;
			public int deathHealth;
		}
	}
}
