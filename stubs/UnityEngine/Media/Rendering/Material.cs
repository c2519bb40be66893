// Stand-in for the Unity engine (UnityEngine.Material): a shader and the property values set on it; draws nothing; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		const string MainTex = "_MainTex";

		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		Vector2 mainOffset;

		// The blank material a missing asset stands as: no shader.
		internal Material() {
		}

		public Material(Shader shader) {
			this.shader = shader;
			if (shader != null)
				name = shader.name;
		}

		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			mainOffset = source.mainOffset;
			foreach (KeyValuePair<int, object> v in source.values)
				values[v.Key] = v.Value;
		}

		public Shader shader { get; set; }

		public Texture mainTexture {
			get { return values.TryGetValue(Shader.PropertyToID(MainTex), out object v) ? v as Texture : null; }
			set { SetTexture(MainTex, value); }
		}

		public Vector2 mainTextureOffset {
			get { return mainOffset; }
			set { mainOffset = value; }
		}

		// The shader's own property list is not known here; a property counts once a value is set on it.
		public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));

		public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
		public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
		public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
		public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

		// Colours and vectors share their values, as in Unity; unset reads as clear.
		public Color GetColor(string name) {
			values.TryGetValue(Shader.PropertyToID(name), out object v);
			if (v is Color c)
				return c;
			if (v is Vector4 x)
				return new Color(x.x, x.y, x.z, x.w);
			return Color.clear;
		}
	}
}
