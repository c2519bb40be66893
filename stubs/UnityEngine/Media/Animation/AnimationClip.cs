// Stand-in for the Unity engine (UnityEngine.AnimationClip): a clip's name and length; holds no curves; not Unity's code.
namespace UnityEngine {
	public sealed class AnimationClip : Object {
		internal AnimationClip() {
		}

		// The clip's length in seconds, as its curves would give it (a prefab's JSON may write it).
		[SerializeField]
		float m_Length;

		public float length => m_Length;
	}
}
