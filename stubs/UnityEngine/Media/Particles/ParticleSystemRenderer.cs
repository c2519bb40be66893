// Stand-in for the Unity engine (UnityEngine.ParticleSystemRenderer): the renderer of a particle system; draws nothing; not Unity's code.
namespace UnityEngine {
	public sealed class ParticleSystemRenderer : Renderer {
	}
}
