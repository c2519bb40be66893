// Stand-in for the Unity engine (UnityEngine.Renderer): its materials (material/materials give this renderer's own copies, as in Unity), switch and lightmap fields; draws nothing; not Unity's code.
namespace UnityEngine {
	public class Renderer : Component {
		Material[] shared = new Material[0];
		bool ownCopies;

		public Renderer() {
			if (PlaceholderBlanks.On(this))
				shared = new[] { PlaceholderBlanks.Blank(new Material(), gameObject.name) };
		}

		public bool enabled { get; set; } = true;
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set { SetShared(value); }
		}

		public Material material {
			get {
				MakeOwnCopies();
				return shared.Length > 0 ? shared[0] : null;
			}
			set { SetShared(value); ownCopies = true; }
		}

		public Material[] materials {
			get {
				MakeOwnCopies();
				return (Material[])shared.Clone();
			}
			set { shared = value != null ? (Material[])value.Clone() : new Material[0]; ownCopies = true; }
		}

		void SetShared(Material value) {
			if (shared.Length == 0)
				shared = new Material[1];
			shared[0] = value;
			ownCopies = false;
		}

		// On first use of material/materials the renderer copies the shared materials, so changes stay on this renderer.
		void MakeOwnCopies() {
			if (ownCopies)
				return;
			for (int i = 0; i < shared.Length; i++) {
				if (shared[i] != null)
					shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
			}
			ownCopies = true;
		}
	}
}
