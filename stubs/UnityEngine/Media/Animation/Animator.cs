// Stand-in for the Unity engine (UnityEngine.Animator): keeps the parameters set on it; runs no state machine and poses nothing; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public void SetTrigger(string name) => parameters[name] = true;

		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

		// Inverse kinematics only moves bones while a pose is computed; there is none here.
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) {
		}

		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) {
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value) {
		}

		public void SetIKRotationWeight(AvatarIKGoal goal, float value) {
		}
	}
}
