// Stand-in for the Unity engine (UnityEngine.MeshCollider): its mesh (or else its MeshFilter's, as Unity sets it) is taken as the box around the mesh's vertices; not Unity's code.
namespace UnityEngine {
	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }

		internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.zero;
			if (!LocalBox(out Vector3 center, out Vector3 half))
				return false;
			return PhysicsShapes.CastBox(origin, direction, transform.TransformPoint(center), transform.rotation, half + Vector3.one * radius, out distance, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 point) {
			if (!LocalBox(out Vector3 center, out Vector3 half))
				return base.ClosestPoint(point);
			return PhysicsShapes.ClosestOnBox(point, transform.TransformPoint(center), transform.rotation, half);
		}

		internal override void GetWorldBox(out Vector3 min, out Vector3 max) {
			if (!LocalBox(out Vector3 center, out Vector3 half)) {
				base.GetWorldBox(out min, out max);
				return;
			}
			Vector3 c = transform.TransformPoint(center);
			PhysicsShapes.BoxExtents(transform.rotation, half, out Vector3 extents);
			min = c - extents;
			max = c + extents;
		}

		// The mesh's bounds in the transform's space (centre and scaled half size); false with no mesh or no vertices.
		bool LocalBox(out Vector3 center, out Vector3 half) {
			center = Vector3.zero;
			half = Vector3.zero;
			Mesh mesh = sharedMesh;
			if (mesh == null) {
				MeshFilter filter = GetComponent<MeshFilter>();
				mesh = filter != null ? filter.sharedMesh : null;
			}
			Vector3[] vertices = mesh != null ? mesh.vertices : null;
			if (vertices == null || vertices.Length == 0)
				return false;
			Vector3 min = vertices[0];
			Vector3 max = vertices[0];
			foreach (Vector3 v in vertices) {
				min = PhysicsShapes.Min(min, v);
				max = PhysicsShapes.Max(max, v);
			}
			center = (min + max) * 0.5f;
			Vector3 s = transform.lossyScale;
			Vector3 size = max - min;
			half = PhysicsShapes.Abs(new Vector3(size.x * s.x, size.y * s.y, size.z * s.z)) * 0.5f;
			return true;
		}
	}
}
