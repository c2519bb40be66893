// Stand-in for the Unity engine (UnityEngine.GL): the low-level clear the game makes; nothing is drawn; not Unity's code.
namespace UnityEngine {
	public static class GL {
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) {
		}
	}
}
