// Stand-in for the Unity engine (UnityEngine.LayerMask): Unity's built-in layers; the project's own layer names (its settings are not in the repository) get free layers from 8 up as first asked; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine {
	public struct LayerMask {
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		int mask;

		public int value {
			get { return mask; }
			set { mask = value; }
		}

		public static implicit operator int(LayerMask mask) => mask.mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (names) {
				int i = names.IndexOf(layerName);
				if (i >= 0) return i;
				if (names.Count >= 32) return -1;
				names.Add(layerName);
				return names.Count - 1;
			}
		}

		public static int GetMask(params string[] layerNames) {
			int result = 0;
			foreach (string n in layerNames) {
				int layer = NameToLayer(n);
				if (layer >= 0) result |= 1 << layer;
			}
			return result;
		}
	}
}
