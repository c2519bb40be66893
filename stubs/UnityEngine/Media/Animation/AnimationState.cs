// Stand-in for the Unity engine (UnityEngine.AnimationState): a clip's play position; it advances with Time.time at its speed, and stops and rewinds at the clip's end (Unity's default wrap mode, Once); not Unity's code.
namespace UnityEngine {
	public sealed class AnimationState {
		float startTime;
		float startStamp;
		float rate = 1f;
		bool running;

		internal AnimationState(AnimationClip clip, string name) {
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; }
		public string name { get; }
		public int layer { get; set; }
		public float length => clip != null ? clip.length : 0f;

		public float speed {
			get { return rate; }
			set { Rebase(); rate = value; }
		}

		public float time {
			get {
				Advance();
				return running ? startTime + (Time.time - startStamp) * rate : startTime;
			}
			set { startTime = value; startStamp = Time.time; }
		}

		public float normalizedTime {
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal bool enabled {
			get { Advance(); return running; }
			set {
				if (value)
					Start();
				else
					Pause();
			}
		}

		internal void Start() {
			if (enabled)
				return;
			startStamp = Time.time;
			running = true;
			Advance();
		}

		internal void Stop() {
			running = false;
			startTime = 0f;
		}

		void Pause() {
			Rebase();
			running = false;
		}

		void Rebase() {
			startTime = time;
			startStamp = Time.time;
		}

		// Stops and rewinds once the play position has left the clip.
		void Advance() {
			if (!running)
				return;
			float t = startTime + (Time.time - startStamp) * rate;
			if ((rate > 0f && t >= length) || (rate < 0f && t <= 0f))
				Stop();
		}
	}
}
