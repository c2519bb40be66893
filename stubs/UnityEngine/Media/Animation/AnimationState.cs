// Stand-in for the Unity engine (UnityEngine.AnimationState): a clip's play position; it advances with Time.time at its speed, and stops and rewinds at the clip's end (Unity's default wrap mode, Once), and gives the clip's events it played past; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class AnimationState {
		float startTime;
		float startStamp;
		float rate = 1f;
		bool running;
		// The play position from which the clip's events are still to be sent; -1 when none are (stopped, or played backwards).
		float eventsFrom = -1f;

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
			eventsFrom = rate > 0f ? startTime : -1f;
			Advance();
		}

		internal void Stop() {
			running = false;
			startTime = 0f;
			eventsFrom = -1f;
		}

		// The events the play position passed since the last call; once the clip has played to its end, those up to its end.
		internal List<AnimationEvent> PassedEvents() {
			List<AnimationEvent> passed = new List<AnimationEvent>();
			if (eventsFrom < 0f || clip == null || clip.m_Events == null)
				return passed;
			bool playing = enabled;
			float to = playing ? time : length;
			foreach (AnimationEvent e in clip.m_Events) {
				if (e.time >= eventsFrom && (e.time < to || (!playing && e.time <= to)))
					passed.Add(e);
			}
			eventsFrom = playing ? to : -1f;
			return passed;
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
			if ((rate > 0f && t >= length) || (rate < 0f && t <= 0f)) {
				float played = eventsFrom;
				Stop();
				eventsFrom = played;
			}
		}
	}
}
