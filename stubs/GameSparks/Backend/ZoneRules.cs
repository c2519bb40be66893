// Stand-in for the game's real-time server's zone rules: the map's zone steps, read from the game data the client ships
// (Resources "Settings", its mapZoneSettings), so the server's zone is the one the client draws; not the game's server code.
using System;
using UnityEngine;

namespace GameSparks.Backend {
	public class ZoneRules : ScriptableObject {
		public MapZones mapZoneSettings;

		[Serializable]
		public class MapZones {
			public Zone[] zoneSettings;
		}

		[Serializable]
		public class Zone {
			public float zoneFreezeTime;
			public Step[] zoneSteps;
		}

		[Serializable]
		public class Step {
			public float radius;
			public int damage;
			public float staticTime;
			public float dynamicTime;
		}

		// The zone damage a second at a point (relative to the map's offset) the given seconds after the zone started, with
		// the map's centres. The whole map is safe until the first circle has closed: the server doesn't know the map's bounds.
		internal int DamageAt(int mapIndex, Vector2[] centres, float time, Vector2 point) {
			Zone zone = mapZoneSettings.zoneSettings[Mathf.Clamp(mapIndex, 0, mapZoneSettings.zoneSettings.Length - 1)];
			time -= zone.zoneFreezeTime;
			if (time < 0) return 0;
			Step previous = null;
			for (int i = 0; i < zone.zoneSteps.Length && i < centres.Length; i++) {
				Step step = zone.zoneSteps[i];
				if (time < step.staticTime + step.dynamicTime) {
					if (previous == null) return 0;
					float t = Mathf.Clamp01((time - step.staticTime) / step.dynamicTime);
					Vector2 centre = Vector2.Lerp(centres[i - 1], centres[i], t);
					return (point - centre).magnitude > Mathf.Lerp(previous.radius, step.radius, t) ? step.damage : 0;
				}
				time -= step.staticTime + step.dynamicTime;
				previous = step;
			}
			if (previous == null) return 0;
			int last = Mathf.Min(zone.zoneSteps.Length, centres.Length) - 1;
			return (point - centres[last]).magnitude > previous.radius ? previous.damage : 0;
		}
	}
}
