// Stand-in for the Unity engine (UnityEngine.TextureFormat): the pixel formats the game asks for; pixels are kept as Color whatever the format; not Unity's code.
namespace UnityEngine {
	public enum TextureFormat {
		RGBA4444 = 13
	}
}
