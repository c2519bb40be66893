// Stand-in for the Unity engine (UnityEngine.AnimationClip): a clip's name and length; holds no curves; not Unity's code.
namespace UnityEngine {
	public sealed class AnimationClip : Object {
		internal AnimationClip() {
		}

		public float length { get; internal set; }
	}
}
