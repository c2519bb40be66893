// Stand-in for the Unity engine (UnityEngine.Shader): shaders by name, property ids and the global shader values; compiles and draws nothing; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		internal Shader() {
		}

		// There are no shader assets here: every name gives one shader of that name.
		public static Shader Find(string name) {
			if (!shaders.TryGetValue(name, out Shader shader)) {
				shader = new Shader { name = name };
				shaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name) {
			if (!ids.TryGetValue(name, out int id)) {
				id = ids.Count + 1;
				ids[name] = id;
			}
			return id;
		}

		public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
		public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
	}
}
