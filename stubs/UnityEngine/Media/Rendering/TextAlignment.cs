// Stand-in for the Unity engine (UnityEngine.TextAlignment): how lines of text are aligned; not Unity's code.
namespace UnityEngine {
	public enum TextAlignment {
		Left = 0,
		Center = 1,
		Right = 2
	}
}
