// Stand-in for the Unity engine (UnityEngine.Screen): a fixed 1920x1080 screen; not Unity's code.
namespace UnityEngine {
	public static class Screen {
		public static int width => 1920;
		public static int height => 1080;
		public static int sleepTimeout { get; set; } = -2;
	}
}
