// Stand-in for the Unity engine (UnityEngine.WaitForSecondsRealtime): a coroutine waits this many seconds of unscaled time; not Unity's code.
namespace UnityEngine {
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
		readonly float waitUntil;

		public WaitForSecondsRealtime(float time) {
			waitUntil = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting => Time.realtimeSinceStartup < waitUntil;
	}
}
