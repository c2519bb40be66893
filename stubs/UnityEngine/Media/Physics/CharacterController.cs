// Stand-in for the Unity engine (UnityEngine.CharacterController): an upright capsule moved by Move/SimpleMove; it stops on ground below it and is grounded there, and short of a wall in its way (it doesn't slide along it);
// a move into or out of a trigger collider sends OnTriggerEnter/OnTriggerExit to both objects, as Unity's physics does (a controller that its transform has placed elsewhere
// since its last move starts its contacts afresh, with no exits); not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public class CharacterController : Collider {
		const float skinWidth = 0.08f;

		float fallSpeed;
		List<Collider> triggers = new List<Collider>();
		Vector3 movedTo;

		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public bool isGrounded { get; private set; }

		// Moves by `motion`; a sideways part stops short of a collider in its way, a downward part where the capsule's bottom meets a collider below.
		public void Move(Vector3 motion) {
			float down = Mathf.Max(0f, -motion.y);
			isGrounded = false;
			if (transform.position != movedTo)
				triggers.Clear();
			Capsule.World(transform, center, radius, height, 1, out Vector3 bottom, out Vector3 top, out float r);
			Vector3 side = new Vector3(motion.x, 0f, motion.z);
			if (side.sqrMagnitude > 0f && Physics.CastExcluding(this, (bottom + top) * 0.5f, r, side, side.magnitude + skinWidth, out RaycastHit wall)) {
				side = side.normalized * Mathf.Max(0f, wall.distance - skinWidth);
				motion = new Vector3(side.x, motion.y, side.z);
			}
			if (down > 0f && Physics.CastExcluding(this, bottom, r, Vector3.down, down + skinWidth, out RaycastHit hit)) {
				motion.y = -Mathf.Max(0f, hit.distance - skinWidth);
				isGrounded = true;
			}
			transform.position += motion;
			UpdateTriggers();
		}

		void UpdateTriggers() {
			Capsule.World(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
			List<Collider> touching = Physics.TriggersTouching(this, a, b, r);
			foreach (Collider t in touching) {
				if (!triggers.Contains(t))
					Physics.SendTrigger(t, this, "OnTriggerEnter");
			}
			foreach (Collider t in triggers) {
				if (t != null && !touching.Contains(t))
					Physics.SendTrigger(t, this, "OnTriggerExit");
			}
			triggers = touching;
			movedTo = transform.position;
		}

		// Moves at `speed` (its y is not used) for this frame, falling under gravity while not grounded.
		public bool SimpleMove(Vector3 speed) {
			float dt = Time.deltaTime;
			fallSpeed = (isGrounded ? 0f : fallSpeed) + Physics.gravity.y * dt;
			Move(new Vector3(speed.x * dt, fallSpeed * dt, speed.z * dt));
			return isGrounded;
		}

		internal override bool Cast(Vector3 origin, Vector3 dir, float castRadius, out float distance, out Vector3 normal) {
			Capsule.World(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
			return PhysicsShapes.CastCapsule(origin, dir, a, b, r + castRadius, out distance, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 point) {
			Capsule.World(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
			return PhysicsShapes.ClosestOnBall(point, PhysicsShapes.ClosestOnSegment(point, a, b), r);
		}

		internal override void GetWorldBox(out Vector3 min, out Vector3 max) {
			Capsule.World(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
			Capsule.Box(a, b, r, out min, out max);
		}
	}
}
