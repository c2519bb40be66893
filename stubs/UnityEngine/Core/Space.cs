// Stand-in for the Unity engine (UnityEngine.Space): the frame Transform.Rotate/Translate work in; not Unity's code.
namespace UnityEngine {
	public enum Space {
		World = 0,
		Self = 1
	}
}
