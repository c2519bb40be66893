// Stand-in for the Unity engine (UnityEngine.AudioClip): a sound's name and length; holds no samples; not Unity's code.
namespace UnityEngine {
	public sealed class AudioClip : Object {
		internal AudioClip() {
		}

		public float length { get; internal set; }
	}
}
