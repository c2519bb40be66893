// Stand-in for the Unity engine (UnityEngine.CapsuleCollider): a capsule at its transform that the physics queries test; not Unity's code.
namespace UnityEngine {
	public class CapsuleCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// The axis the capsule lies along: 0 = X, 1 = Y, 2 = Z.
		public int direction { get; set; } = 1;

		internal override bool Cast(Vector3 origin, Vector3 dir, float castRadius, out float distance, out Vector3 normal) {
			Capsule.World(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
			return PhysicsShapes.CastCapsule(origin, dir, a, b, r + castRadius, out distance, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 point) {
			Capsule.World(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
			return PhysicsShapes.ClosestOnBall(point, PhysicsShapes.ClosestOnSegment(point, a, b), r);
		}

		internal override void GetWorldBox(out Vector3 min, out Vector3 max) {
			Capsule.World(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
			Capsule.Box(a, b, r, out min, out max);
		}
	}
}
