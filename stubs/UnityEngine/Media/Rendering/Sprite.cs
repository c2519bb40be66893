// Stand-in for the Unity engine (UnityEngine.Sprite): a region of a texture, of which only the size is kept; not Unity's code.
namespace UnityEngine {
	public sealed class Sprite : Object {
		internal Sprite() {
		}

		public Rect rect { get; internal set; }
	}
}
