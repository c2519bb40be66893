// Stand-in for the Unity engine (UnityEngine.Graphics): the draw calls the game makes; nothing is drawn; not Unity's code.
namespace UnityEngine {
	public static class Graphics {
		public static void Blit(Texture source, Material mat, int pass) {
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) {
		}

		public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) {
		}
	}
}
