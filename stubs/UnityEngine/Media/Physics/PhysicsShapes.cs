// Stand-in for the Unity engine's collision tests (internal to this stand-in): sphere-swept rays against spheres, capsules and oriented boxes; not Unity's code.
namespace UnityEngine {
	internal static class PhysicsShapes {
		const float Epsilon = 1e-6f;

		internal static bool CastSphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.zero;
			Vector3 m = origin - center;
			float b = Vector3.Dot(m, dir);
			float c = Vector3.Dot(m, m) - radius * radius;
			if (c <= 0f || b > 0f)
				return false;
			float disc = b * b - c;
			if (disc < 0f)
				return false;
			distance = -b - Mathf.Sqrt(disc);
			normal = (origin + dir * distance - center).normalized;
			return true;
		}

		// A capsule is the points within `radius` of the segment a-b.
		internal static bool CastCapsule(Vector3 origin, Vector3 dir, Vector3 a, Vector3 b, float radius, out float distance, out Vector3 normal) {
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			if ((ClosestOnSegment(origin, a, b) - origin).sqrMagnitude <= radius * radius)
				return false;
			Vector3 d = b - a;
			Vector3 m = origin - a;
			float dd = Vector3.Dot(d, d);
			float md = Vector3.Dot(m, d);
			float nd = Vector3.Dot(dir, d);
			float A = dd - nd * nd;
			if (dd > Epsilon && Mathf.Abs(A) > Epsilon) {
				float B = dd * Vector3.Dot(m, dir) - nd * md;
				float C = dd * (Vector3.Dot(m, m) - radius * radius) - md * md;
				float disc = B * B - A * C;
				if (disc >= 0f) {
					float t = (-B - Mathf.Sqrt(disc)) / A;
					float s = md + t * nd;
					if (t >= 0f && s >= 0f && s <= dd) {
						distance = t;
						Vector3 p = origin + dir * t;
						normal = (p - (a + d * (s / dd))).normalized;
					}
				}
			}
			float capT;
			Vector3 capNormal;
			if (CastSphere(origin, dir, a, radius, out capT, out capNormal) && capT < distance) {
				distance = capT;
				normal = capNormal;
			}
			if (CastSphere(origin, dir, b, radius, out capT, out capNormal) && capT < distance) {
				distance = capT;
				normal = capNormal;
			}
			return !float.IsPositiveInfinity(distance);
		}

		// An oriented box: its centre, rotation and half sizes along its own axes.
		internal static bool CastBox(Vector3 origin, Vector3 dir, Vector3 center, Quaternion rotation, Vector3 half, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.zero;
			Vector3 p = center - origin;
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				Vector3 axis = rotation * Axis(i);
				float e = half[i];
				float ea = Vector3.Dot(axis, p);
				float f = Vector3.Dot(axis, dir);
				if (Mathf.Abs(f) > Epsilon) {
					float t1 = (ea - e) / f;
					float t2 = (ea + e) / f;
					if (t1 > t2) {
						float swap = t1;
						t1 = t2;
						t2 = swap;
					}
					if (t1 > tMin) {
						tMin = t1;
						normal = f > 0f ? -axis : axis;
					}
					tMax = Mathf.Min(tMax, t2);
					if (tMin > tMax || tMax < 0f)
						return false;
				} else if (ea - e > 0f || ea + e < 0f) {
					return false;
				}
			}
			if (tMin < 0f)
				return false;
			distance = tMin;
			return true;
		}

		internal static Vector3 ClosestOnSegment(Vector3 point, Vector3 a, Vector3 b) {
			Vector3 d = b - a;
			float dd = Vector3.Dot(d, d);
			if (dd <= Epsilon)
				return a;
			return a + d * Mathf.Clamp01(Vector3.Dot(point - a, d) / dd);
		}

		internal static Vector3 ClosestOnBox(Vector3 point, Vector3 center, Quaternion rotation, Vector3 half) {
			Vector3 local = Quaternion.Inverse(rotation) * (point - center);
			local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
			return center + rotation * local;
		}

		internal static Vector3 ClosestOnBall(Vector3 point, Vector3 center, float radius) {
			Vector3 d = point - center;
			return d.magnitude <= radius ? point : center + d.normalized * radius;
		}

		internal static void BoxExtents(Quaternion rotation, Vector3 half, out Vector3 extents) {
			extents = Vector3.zero;
			for (int i = 0; i < 3; i++) {
				Vector3 axis = rotation * Axis(i) * half[i];
				extents += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
			}
		}

		internal static Vector3 Axis(int i) {
			return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
		}

		internal static Vector3 Min(Vector3 a, Vector3 b) {
			return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
		}

		internal static Vector3 Max(Vector3 a, Vector3 b) {
			return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
		}

		internal static Vector3 Abs(Vector3 v) {
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}
	}
}
