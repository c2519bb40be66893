// Stand-in for the Unity engine (UnityEngine.Input): nothing is pressed unless a test presses a key for one frame with SetKeyDown; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		public static Vector3 mousePosition => Vector3.zero;

		public static bool GetKey(KeyCode key) => down.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
		public static float GetAxis(string axisName) => 0f;

		// Test-facing: the key (or KeyCode.Mouse0.. for a mouse button) is down during the next frame.
		public static void SetKeyDown(KeyCode key) => queued.Add(key);

		internal static void BeginFrame() {
			down.Clear();
			down.UnionWith(queued);
			queued.Clear();
		}

		internal static void EndFrame() => down.Clear();

		internal static void Reset() {
			queued.Clear();
			down.Clear();
		}
	}
}
