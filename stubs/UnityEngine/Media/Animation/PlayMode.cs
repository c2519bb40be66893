// Stand-in for the Unity engine (UnityEngine.PlayMode): which animations Animation.Play stops; not Unity's code.
namespace UnityEngine {
	public enum PlayMode {
		StopSameLayer = 0,
		StopAll = 4
	}
}
