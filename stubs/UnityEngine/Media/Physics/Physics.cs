// Stand-in for the Unity engine (UnityEngine.Physics): rays, lines, swept spheres and overlaps tested against the enabled colliders on active objects, by layer mask; simulates nothing; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		const int IgnoreRaycastLayer = 1 << 2;
		const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			return Cast(null, origin, direction, 0f, maxDistance, layerMask, true, out RaycastHit hit);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return Cast(null, origin, direction, 0f, maxDistance, layerMask, true, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return Cast(null, ray.origin, ray.direction, 0f, maxDistance, layerMask, true, out hitInfo);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask) {
			return Linecast(start, end, out RaycastHit hit, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) {
			Vector3 d = end - start;
			return Cast(null, start, d, 0f, d.magnitude, layerMask, true, out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return Cast(null, origin, direction, radius, maxDistance, layerMask, true, out hitInfo);
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) {
			int count = 0;
			foreach (Collider c in Colliders(null, layerMask, true)) {
				if (count >= results.Length)
					break;
				if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
					results[count++] = c;
			}
			return count;
		}

		// The box is compared with each collider's world bounding box (an approximation for turned boxes and round shapes).
		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask) {
			PhysicsShapes.BoxExtents(orientation, halfExtents, out Vector3 extents);
			Vector3 min = center - extents;
			Vector3 max = center + extents;
			foreach (Collider c in Colliders(null, layermask, true)) {
				c.GetWorldBox(out Vector3 cMin, out Vector3 cMax);
				if (cMin.x <= max.x && cMax.x >= min.x && cMin.y <= max.y && cMax.y >= min.y && cMin.z <= max.z && cMax.z >= min.z)
					return true;
			}
			return false;
		}

		// Bodies are not simulated here, so there are no collisions to ignore.
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) {
		}

		// A sphere cast that does not see `self` (used by CharacterController for its own moves).
		internal static bool CastExcluding(Collider self, Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hitInfo) {
			return Cast(self, origin, direction, radius, maxDistance, DefaultRaycastLayers, false, out hitInfo);
		}

		// The trigger colliders a capsule (the points within r of the segment a-b) touches, `self` aside.
		internal static List<Collider> TriggersTouching(Collider self, Vector3 a, Vector3 b, float r) {
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Colliders(self, ~0, true)) {
				if (!c.isTrigger)
					continue;
				Vector3 q = PhysicsShapes.ClosestOnSegment(c.ClosestPoint((a + b) * 0.5f), a, b);
				if ((c.ClosestPoint(q) - q).sqrMagnitude <= r * r)
					result.Add(c);
			}
			return result;
		}

		// A trigger message (OnTriggerEnter, OnTriggerExit) to the behaviours of both objects, each given the other's collider.
		internal static void SendTrigger(Collider trigger, Collider other, string message) {
			SendTrigger(trigger.gameObject, other, message);
			SendTrigger(other.gameObject, trigger, message);
		}

		static void SendTrigger(GameObject target, Collider other, string message) {
			foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
				Engine.Call(b, MessageTable.Find(b.GetType(), message, typeof(Collider)), other);
		}

		// The nearest collider that a sphere of `radius` (0 for a ray) meets moving from origin along direction within maxDistance.
		static bool Cast(Collider self, Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool hitTriggers, out RaycastHit hitInfo) {
			hitInfo = default(RaycastHit);
			if (direction.sqrMagnitude == 0f)
				return false;
			Vector3 dir = direction.normalized;
			float best = maxDistance;
			bool found = false;
			foreach (Collider c in Colliders(self, layerMask, hitTriggers)) {
				if (!c.Cast(origin, dir, radius, out float distance, out Vector3 normal) || distance > best)
					continue;
				best = distance;
				found = true;
				hitInfo = new RaycastHit {
					point = origin + dir * distance - normal * radius,
					normal = normal,
					distance = distance,
					collider = c
				};
			}
			return found;
		}

		// Queries hit trigger colliders too, as Unity's do by default.
		static List<Collider> Colliders(Collider self, int layerMask, bool hitTriggers) {
			List<Collider> result = new List<Collider>();
			foreach (Object o in Engine.FindObjectsOfType(typeof(Collider))) {
				Collider c = (Collider)o;
				if (c == self || !c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				if (c.isTrigger && !hitTriggers)
					continue;
				result.Add(c);
			}
			return result;
		}
	}
}
