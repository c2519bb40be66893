// Stand-in for the Unity engine (UnityEngine.Ray): an origin and a unit direction; not Unity's code.
namespace UnityEngine {
	public struct Ray {
		Vector3 dir;

		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			dir = direction.normalized;
		}

		public Vector3 origin { get; set; }

		public Vector3 direction {
			get { return dir; }
			set { dir = value.normalized; }
		}
	}
}
