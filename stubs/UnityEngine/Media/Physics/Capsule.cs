// Stand-in for the Unity engine's capsule shape (internal to this stand-in), shared by CapsuleCollider and CharacterController; not Unity's code.
namespace UnityEngine {
	internal static class Capsule {
		// The world segment and radius of a capsule given in its transform's space, scaled as Unity scales it.
		internal static void World(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r) {
			Vector3 s = PhysicsShapes.Abs(t.lossyScale);
			float along = s[direction];
			float across = Mathf.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
			r = radius * across;
			float half = Mathf.Max(0f, height * along * 0.5f - r);
			Vector3 axis = t.rotation * PhysicsShapes.Axis(direction);
			Vector3 c = t.TransformPoint(center);
			a = c - axis * half;
			b = c + axis * half;
		}

		internal static void Box(Vector3 a, Vector3 b, float r, out Vector3 min, out Vector3 max) {
			min = PhysicsShapes.Min(a, b) - Vector3.one * r;
			max = PhysicsShapes.Max(a, b) + Vector3.one * r;
		}
	}
}
