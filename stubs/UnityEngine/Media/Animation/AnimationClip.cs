// Stand-in for the Unity engine (UnityEngine.AnimationClip): a clip's name and length, what its curves leave set and its events; holds no curves; not Unity's code.
namespace UnityEngine {
	public sealed class AnimationClip : Object {
		internal AnimationClip() {
		}

		// The clip's length in seconds, as its curves would give it (a prefab's JSON may write it).
		[SerializeField]
		float m_Length;

		public float length => m_Length;

		// The values its curves leave on the object's components once it has played, as a prefab's JSON may write them:
		// "m_EndValues": [{"m_Script": "UnityEngine.CanvasGroup", "blocksRaycasts": false}]; set as the clip starts.
		internal Newtonsoft.Json.Linq.JArray endValues;

		// The functions it calls by name as it plays past their times, as a scene's or prefab's JSON may write them:
		// "m_Events": [{"time": 1.5, "functionName": "ChestAnimationCompleteEvent"}].
		[SerializeField]
		internal AnimationEvent[] m_Events;
	}
}
