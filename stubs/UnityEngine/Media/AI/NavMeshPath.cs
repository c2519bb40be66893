// Stand-in for the Unity engine (UnityEngine.AI.NavMeshPath): the corner points of a path; not Unity's code.
namespace UnityEngine.AI {
	public sealed class NavMeshPath {
		public NavMeshPath() {
		}

		public Vector3[] corners { get; internal set; } = new Vector3[0];
	}
}
