// Stand-in for the Unity engine (UnityEngine.AvatarIKGoal): the limbs an IK target can be set for; not Unity's code.
namespace UnityEngine {
	public enum AvatarIKGoal {
		LeftFoot = 0,
		RightFoot = 1,
		LeftHand = 2,
		RightHand = 3
	}
}
