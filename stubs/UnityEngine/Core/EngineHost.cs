// Stand-in for the Unity engine's player loop: the host (start program, tests) advances frames and sends the application's messages
// through this class; not Unity's code.
namespace UnityEngine {
	public static class EngineHost {
		public static float FrameStep = 1f / 30f;

		public static void RunFrame() => Engine.RunFrame();

		public static void RunFrames(int count) {
			for (int i = 0; i < count; i++) Engine.RunFrame();
		}

		// The player leaves the app (paused) or comes back to it, as the phone tells Unity: focus, then pause, in the order Android gives them.
		public static void Pause(bool paused) {
			if (paused) {
				Engine.SendToAll("OnApplicationFocus", false);
				Engine.SendToAll("OnApplicationPause", true);
			} else {
				Engine.SendToAll("OnApplicationPause", false);
				Engine.SendToAll("OnApplicationFocus", true);
			}
		}

		// The app closes.
		public static void Quit() => Engine.SendToAll("OnApplicationQuit");

		// Destroys every object at once and clears scenes, placeholders, coroutines, invokes, Time and Input.
		public static void Reset() => Engine.Reset();
	}
}
