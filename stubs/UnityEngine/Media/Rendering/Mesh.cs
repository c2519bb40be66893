// Stand-in for the Unity engine (UnityEngine.Mesh): keeps its vertices; not Unity's code.
namespace UnityEngine {
	public sealed class Mesh : Object {
		Vector3[] points = new Vector3[0];

		public Mesh() {
		}

		public Vector3[] vertices {
			get { return (Vector3[])points.Clone(); }
			set { points = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}
	}
}
