// Stand-in for the Unity engine (UnityEngine.AI.NavMeshAgent): keeps its settings and path; paths are straight lines (there is no navigation mesh), it is always on the mesh and never on a link, and nothing steers it along its path; Move and Warp move it; not Unity's code.
namespace UnityEngine.AI {
	public class NavMeshAgent : Behaviour {
		bool followTransform = true;
		Vector3 simulatedPosition;
		NavMeshPath currentPath;

		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float baseOffset { get; set; }
		public bool isStopped { get; set; }
		public bool updateRotation { get; set; } = true;
		public bool autoTraverseOffMeshLink { get; set; } = true;
		public Vector3 velocity { get; set; }
		public bool isOnNavMesh => true;
		public bool isOnOffMeshLink => false;
		public OffMeshLinkData currentOffMeshLinkData => default(OffMeshLinkData);

		// While updatePosition is off the agent moves on its own and the transform stays where it is.
		public bool updatePosition {
			get { return followTransform; }
			set {
				if (followTransform && !value)
					simulatedPosition = transform.position;
				followTransform = value;
			}
		}

		public Vector3 nextPosition {
			get { return followTransform ? transform.position : simulatedPosition; }
			set {
				simulatedPosition = value;
				if (followTransform)
					transform.position = value;
			}
		}

		// The last corner of the current path, or where the agent is when it has none.
		public Vector3 pathEndPosition {
			get {
				if (currentPath == null || currentPath.corners.Length == 0)
					return nextPosition;
				return currentPath.corners[currentPath.corners.Length - 1];
			}
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) {
			path.corners = new[] { nextPosition, targetPosition };
			return true;
		}

		public bool SetPath(NavMeshPath path) {
			currentPath = new NavMeshPath { corners = (Vector3[])path.corners.Clone() };
			return true;
		}

		public bool SetDestination(Vector3 target) {
			NavMeshPath path = new NavMeshPath();
			CalculatePath(target, path);
			return SetPath(path);
		}

		public void ResetPath() {
			currentPath = null;
		}

		public void Move(Vector3 offset) {
			nextPosition += offset;
		}

		public bool Warp(Vector3 newPosition) {
			simulatedPosition = newPosition;
			transform.position = newPosition;
			currentPath = null;
			return true;
		}

		public void CompleteOffMeshLink() {
		}
	}
}
