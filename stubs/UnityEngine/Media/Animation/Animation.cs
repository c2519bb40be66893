// Stand-in for the Unity engine (UnityEngine.Animation): plays clips by name, keeping each one's AnimationState, and sends their animation events
// to the object's behaviours as Unity does; moves nothing. A MonoBehaviour here (a Behaviour in Unity), so that the frame loop runs it; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animation : MonoBehaviour {
		[SerializeField]
		AnimationClip m_Animation;

		// The clips the component lists (a prefab's JSON may name them, with their lengths).
		[SerializeField]
		AnimationClip[] m_Animations;

		// Whether the default clip plays when the component is enabled (a scene's or prefab's JSON sets it: the blank's default clip is none of the game's).
		[SerializeField]
		bool m_PlayAutomatically;

		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public Animation() {
			if (PlaceholderBlanks.On(this))
				m_Animation = PlaceholderBlanks.Blank(new AnimationClip(), gameObject.name);
		}

		void OnEnable() {
			if (m_PlayAutomatically)
				Play();
		}

		// Each event a playing clip passed this frame calls the function of that name on the object's behaviours.
		void Update() {
			foreach (AnimationState state in AllStates()) {
				foreach (AnimationEvent e in state.PassedEvents()) {
					foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
						Engine.Call(b, MessageTable.Find(b.GetType(), e.functionName));
				}
			}
		}

		public AnimationClip clip {
			get { return m_Animation; }
			set { m_Animation = value; }
		}

		// A state by name: the listed clip of that name, else a blank clip of that name (no animation assets here).
		public AnimationState this[string name] => GetState(name);

		public bool isPlaying {
			get {
				foreach (AnimationState state in AllStates()) {
					if (state.enabled)
						return true;
				}
				return false;
			}
		}

		public bool IsPlaying(string name) {
			return states.TryGetValue(name, out AnimationState state) && state.enabled;
		}

		public bool Play() {
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode) {
			if (clip == null)
				return false;
			return Play(clip.name, mode);
		}

		public bool Play(string animation) {
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode) {
			AnimationState played = GetState(animation);
			foreach (AnimationState state in AllStates()) {
				if (state != played && (mode == PlayMode.StopAll || state.layer == played.layer))
					state.Stop();
			}
			played.Start();
			foreach (Newtonsoft.Json.Linq.JToken values in played.clip?.endValues ?? new Newtonsoft.Json.Linq.JArray()) {
				Component target = gameObject.GetComponent(JsonUtility.FindType((string)values["m_Script"] ?? "", typeof(Component)) ?? typeof(Transform));
				JsonUtility.FromJsonOverwrite(values.ToString(), target);
			}
			return true;
		}

		public void Stop() {
			foreach (AnimationState state in AllStates())
				state.Stop();
		}

		public void AddClip(AnimationClip clip, string newName) {
			states[newName] = new AnimationState(clip, newName);
		}

		AnimationState GetState(string name) {
			if (!states.TryGetValue(name, out AnimationState state)) {
				AnimationClip source = clip != null && clip.name == name ? clip : System.Array.Find(m_Animations ?? new AnimationClip[0], c => c != null && c.name == name) ?? new AnimationClip { name = name };
				state = new AnimationState(source, name);
				states[name] = state;
			}
			return state;
		}

		IEnumerable<AnimationState> AllStates() {
			return new List<AnimationState>(states.Values);
		}
	}
}
