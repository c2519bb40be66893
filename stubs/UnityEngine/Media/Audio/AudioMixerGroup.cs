// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixerGroup): a mixer channel an AudioSource sends to; not Unity's code.
namespace UnityEngine.Audio {
	public class AudioMixerGroup : Object {
		internal AudioMixerGroup() {
		}
	}
}
