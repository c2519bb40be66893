// Stand-in for the Unity engine (UnityEngine.Animator): keeps the parameters set on it; runs no state machine and poses nothing; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		public bool applyRootMotion { get; set; }

		// A stable hash of the parameter name (FNV-1a), so names and their hashes address the same parameter.
		public static int StringToHash(string name) {
			unchecked {
				uint hash = 2166136261;
				foreach (char c in name) hash = (hash ^ c) * 16777619;
				return (int)hash;
			}
		}

		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) => parameters[id] = value;
		public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
		public void SetInteger(int id, int value) => parameters[id] = value;
		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
		public void SetFloat(int id, float value) => parameters[id] = value;
		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id) => parameters[id] = true;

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
