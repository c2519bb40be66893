// Stand-in for the Unity engine (UnityEngine.Texture): an image's size; not Unity's code.
namespace UnityEngine {
	public class Texture : Object {
		[SerializeField] protected int texWidth;
		[SerializeField] protected int texHeight;

		protected Texture() {
		}

		public virtual int width => texWidth;
		public virtual int height => texHeight;
	}
}
