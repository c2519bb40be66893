// Stand-in for the Unity engine (UnityEngine.AnimationEvent): a clip's call of a function by name at a time of the clip; not Unity's code.
namespace UnityEngine {
	[System.Serializable]
	public sealed class AnimationEvent {
		public float time;
		public string functionName;
	}
}
