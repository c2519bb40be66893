// Stand-in for the Unity engine (UnityEngine.Texture2D): a pixel array read and written by GetPixel/SetPixel; uploads nothing; not Unity's code.
// A prefab's JSON may give a texture's pixels, row by row from the bottom: {"m_Name": "LandingMask", "texWidth": 1, "texHeight": 1, "pixels": [{"r": 1, "g": 1, "b": 1, "a": 1}]}.
namespace UnityEngine {
	public class Texture2D : Texture {
		[SerializeField] Color[] pixels;

		// The blank texture a missing asset stands as: no pixels.
		internal Texture2D() {
			pixels = new Color[0];
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
			texWidth = width;
			texHeight = height;
			pixels = new Color[width * height];
		}


		// Coordinates outside the texture wrap round, as with Unity's default wrap mode (Repeat).
		public Color GetPixel(int x, int y) {
			if (pixels.Length == 0)
				return Color.clear;
			return pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color) {
			if (pixels.Length == 0)
				return;
			pixels[Index(x, y)] = color;
		}

		// Nothing is uploaded to a GPU: the pixels are already where GetPixel reads them.
		public void Apply() {
		}

		int Index(int x, int y) {
			x %= texWidth;
			if (x < 0)
				x += texWidth;
			y %= texHeight;
			if (y < 0)
				y += texHeight;
			return y * texWidth + x;
		}
	}
}
