// Stand-in for the Unity engine (UnityEngine.Rigidbody): keeps its switches and velocity (AddForce changes it); its mass is 1; each physics step moves a body that is not kinematic by its velocity, and no more
// (nothing falls or collides); not Unity's code.
namespace UnityEngine {
	public class Rigidbody : Component {
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public Vector3 velocity { get; set; }

		// The body's rotation is its transform's; nothing simulates it apart.
		public Quaternion rotation {
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		// Called by the engine's loop each physics step.
		internal static void MoveBodies(float deltaTime) {
			foreach (Object o in Engine.FindObjectsOfType(typeof(Rigidbody))) {
				Rigidbody body = (Rigidbody)o;
				if (!body.isKinematic && body.velocity != Vector3.zero)
					body.transform.position += body.velocity * deltaTime;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode) {
			if (isKinematic)
				return;
			switch (mode) {
				case ForceMode.Force:
					velocity += force * Time.fixedDeltaTime;
					break;
				case ForceMode.Acceleration:
					velocity += force * Time.fixedDeltaTime;
					break;
				case ForceMode.Impulse:
					velocity += force;
					break;
				case ForceMode.VelocityChange:
					velocity += force;
					break;
			}
		}
	}
}
