// Stand-in for the Unity engine (UnityEngine.BoxCollider): a box at its transform that the physics queries test; not Unity's code.
namespace UnityEngine {
	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal) {
			Vector3 half = Half();
			// A swept sphere is taken against the box grown by the radius (its corners square, not rounded).
			return PhysicsShapes.CastBox(origin, direction, transform.TransformPoint(center), transform.rotation, half + Vector3.one * radius, out distance, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 point) {
			return PhysicsShapes.ClosestOnBox(point, transform.TransformPoint(center), transform.rotation, Half());
		}

		internal override void GetWorldBox(out Vector3 min, out Vector3 max) {
			Vector3 c = transform.TransformPoint(center);
			PhysicsShapes.BoxExtents(transform.rotation, Half(), out Vector3 extents);
			min = c - extents;
			max = c + extents;
		}

		Vector3 Half() {
			Vector3 s = transform.lossyScale;
			return PhysicsShapes.Abs(new Vector3(size.x * s.x, size.y * s.y, size.z * s.z)) * 0.5f;
		}
	}
}
