// Stand-in for the Unity engine's player loop: the host (start program, tests) advances frames through this class; not Unity's code.
namespace UnityEngine {
	public static class EngineHost {
		public static float FrameStep = 1f / 30f;

		public static void RunFrame() => Engine.RunFrame();

		public static void RunFrames(int count) {
			for (int i = 0; i < count; i++) Engine.RunFrame();
		}

		// Destroys every object at once and clears scenes, placeholders, coroutines, invokes, Time and Input.
		public static void Reset() => Engine.Reset();
	}
}
