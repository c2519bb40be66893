// Stand-in for the Unity engine (UnityEngine.RenderBuffer): a colour or depth buffer of a RenderTexture; not Unity's code.
namespace UnityEngine {
	public struct RenderBuffer {
		internal RenderBuffer(RenderTexture owner) {
			this.owner = owner;
		}

		internal readonly RenderTexture owner;
	}
}
