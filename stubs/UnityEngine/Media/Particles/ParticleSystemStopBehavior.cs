// Stand-in for the Unity engine (UnityEngine.ParticleSystemStopBehavior): whether stopping also clears the live particles; not Unity's code.
namespace UnityEngine {
	public enum ParticleSystemStopBehavior {
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}
}
