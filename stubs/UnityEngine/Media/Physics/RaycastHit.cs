// Stand-in for the Unity engine (UnityEngine.RaycastHit): where a physics query hit which collider; not Unity's code.
namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}
}
