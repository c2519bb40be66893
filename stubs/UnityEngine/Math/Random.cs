// Stand-in for the Unity engine (UnityEngine.Random): a seedable xorshift128 generator with Unity's range rules (int max exclusive, float max inclusive); not Unity's code.
using System;

namespace UnityEngine {
	public static class Random {
		static uint s0, s1, s2, s3;

		static Random() {
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed) {
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// [0, 1], both ends included.
		public static float value => (Next() & 0x7FFFFF) / 8388607f;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive) {
			if (maxExclusive > minInclusive) return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
			if (maxExclusive < minInclusive) return minInclusive - (int)(Next() % (uint)(minInclusive - maxExclusive));
			return minInclusive;
		}

		public static Vector2 insideUnitCircle {
			get {
				float angle = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
			}
		}

		public static Vector3 onUnitSphere {
			get {
				float z = Range(-1f, 1f);
				float angle = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
	}
}
