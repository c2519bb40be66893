// Stand-in for the Unity engine (UnityEngine.MeshRenderer): renders a MeshFilter's mesh; draws nothing; not Unity's code.
namespace UnityEngine {
	public class MeshRenderer : Renderer {
	}
}
