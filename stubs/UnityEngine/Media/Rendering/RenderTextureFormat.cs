// Stand-in for the Unity engine (UnityEngine.RenderTextureFormat): the formats the game asks for; not Unity's code.
namespace UnityEngine {
	public enum RenderTextureFormat {
		ARGB32 = 0
	}
}
