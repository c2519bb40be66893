// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer): keeps the values of its exposed parameters; mixes nothing; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		internal AudioMixer() {
		}

		// There is no mixer asset to list the exposed parameters, so every name is taken.
		public bool SetFloat(string name, float value) {
			values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) {
			return values.TryGetValue(name, out value);
		}
	}
}
