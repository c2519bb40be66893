// Stand-in for the Unity engine (UnityEngine.U2D.SpriteAtlas): sprites by name; with no atlas assets, each name gives a blank sprite of that name; not Unity's code.
namespace UnityEngine.U2D {
	public class SpriteAtlas : Object {
		internal SpriteAtlas() {
		}

		public Sprite GetSprite(string name) {
			return new Sprite { name = name };
		}
	}
}
