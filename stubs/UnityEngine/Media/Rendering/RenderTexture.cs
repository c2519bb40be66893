// Stand-in for the Unity engine (UnityEngine.RenderTexture): a render target's size and format; renders nothing; not Unity's code.
namespace UnityEngine {
	public class RenderTexture : Texture {
		internal RenderTexture() {
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height) {
		}

		RenderTexture(int width, int height) {
			texWidth = width;
			texHeight = height;
		}

		public RenderBuffer colorBuffer => new RenderBuffer(this);
		public RenderBuffer depthBuffer => new RenderBuffer(this);

		public static RenderTexture GetTemporary(int width, int height) {
			return new RenderTexture(width, height);
		}

		public static void ReleaseTemporary(RenderTexture temp) {
		}

		public void Release() {
		}
	}
}
