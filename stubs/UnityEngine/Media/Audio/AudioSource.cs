// Stand-in for the Unity engine (UnityEngine.AudioSource): plays clips silently; isPlaying holds for the clip's length in unscaled time; not Unity's code.
using UnityEngine.Audio;

namespace UnityEngine {
	public class AudioSource : Behaviour {
		bool playing;
		float playStart;
		float oneShotsEnd = float.MinValue;

		public AudioClip clip { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying {
			get {
				float now = Time.unscaledTime;
				if (now < oneShotsEnd)
					return true;
				return playing && clip != null && now - playStart < clip.length;
			}
		}

		public void Play() {
			if (clip == null)
				return;
			playing = true;
			playStart = Time.unscaledTime;
		}

		public void Stop() {
			playing = false;
			oneShotsEnd = float.MinValue;
		}

		public void PlayOneShot(AudioClip clip) {
			if (clip == null)
				return;
			oneShotsEnd = Mathf.Max(oneShotsEnd, Time.unscaledTime + clip.length);
		}
	}
}
