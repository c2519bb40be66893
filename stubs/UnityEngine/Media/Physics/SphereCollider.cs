// Stand-in for the Unity engine (UnityEngine.SphereCollider): a ball at its transform that the physics queries test; not Unity's code.
namespace UnityEngine {
	public class SphereCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override bool Cast(Vector3 origin, Vector3 direction, float castRadius, out float distance, out Vector3 normal) {
			return PhysicsShapes.CastSphere(origin, direction, transform.TransformPoint(center), WorldRadius() + castRadius, out distance, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 point) {
			return PhysicsShapes.ClosestOnBall(point, transform.TransformPoint(center), WorldRadius());
		}

		internal override void GetWorldBox(out Vector3 min, out Vector3 max) {
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius();
			min = c - Vector3.one * r;
			max = c + Vector3.one * r;
		}

		// As Unity: the largest scale axis scales the radius.
		float WorldRadius() {
			Vector3 s = PhysicsShapes.Abs(transform.lossyScale);
			return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
		}
	}
}
