// Stand-in for the Unity engine (UnityEngine.Input): the keys, axes and pointer position the host (start program, tests) sets; nothing
// else is pressed; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; private set; }

		public static bool GetKey(KeyCode key) => held.Contains(key);
		// Down in the first frame it is held.
		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

		// Host-facing: the key (or KeyCode.Mouse0.. for a mouse button) is held, or let go, from the next frame on.
		public static void SetKey(KeyCode key, bool down) {
			if (down) held.Add(key); else held.Remove(key);
		}

		// Host-facing: an axis' value (-1..1) and the pointer's screen position from the next frame on.
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;
		public static void SetMousePosition(Vector3 position) => mousePosition = position;

		internal static void EndFrame() {
			heldLastFrame.Clear();
			heldLastFrame.UnionWith(held);
		}

		internal static void Reset() {
			held.Clear();
			heldLastFrame.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
		}
	}
}
