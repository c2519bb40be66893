// Stand-in for the Unity engine (UnityEngine.Collider): a shape in the world that the physics queries test against; not Unity's code.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		// The distance along `direction` (a unit vector) at which a sphere of `radius` starting at `origin` first touches this shape, and the shape's outward normal there; false if it misses or starts touching.
		internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}

		// The point of this shape nearest to `point` (the point itself when inside).
		internal virtual Vector3 ClosestPoint(Vector3 point) {
			return new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
		}

		// The world-space box around this shape; empty (min above max) for none.
		internal virtual void GetWorldBox(out Vector3 min, out Vector3 max) {
			min = Vector3.one;
			max = -Vector3.one;
		}
	}
}
