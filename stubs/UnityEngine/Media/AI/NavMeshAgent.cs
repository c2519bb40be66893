// Stand-in for the Unity engine (UnityEngine.AI.NavMeshAgent): keeps its settings and path; paths are straight lines (there is no navigation mesh), it is always on the mesh and never on a link; each frame, after the behaviours' Update, an enabled agent walks its path at its speed; Move and Warp move it; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.AI {
	public class NavMeshAgent : Behaviour {
		static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

		bool followTransform = true;
		Vector3 simulatedPosition;
		NavMeshPath currentPath;
		int nextCorner;

		public NavMeshAgent() {
			agents.Add(this);
		}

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
			nextCorner = 1;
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

		// Every live agent takes its step of the frame.
		internal static void MoveAgents(float deltaTime) {
			agents.RemoveAll(a => a.isDestroyed);
			foreach (NavMeshAgent agent in agents.ToArray()) agent.Walk(deltaTime);
		}

		// Toward the path's next corners, speed × deltaTime along them; its velocity is the step taken.
		void Walk(float deltaTime) {
			if (!isActiveAndEnabled || deltaTime <= 0) return;
			Vector3 start = nextPosition, position = start;
			float distance = isStopped ? 0 : speed * deltaTime;
			while (currentPath != null && nextCorner < currentPath.corners.Length && distance > 0) {
				Vector3 corner = currentPath.corners[nextCorner];
				float toCorner = Vector3.Distance(position, corner);
				position = Vector3.MoveTowards(position, corner, distance);
				distance -= toCorner;
				if (distance >= 0) nextCorner++;
			}
			velocity = (position - start) / deltaTime;
			nextPosition = position;
		}
	}
}
