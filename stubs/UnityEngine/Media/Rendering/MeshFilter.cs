// Stand-in for the Unity engine (UnityEngine.MeshFilter): the mesh a MeshRenderer shows; not Unity's code.
namespace UnityEngine {
	public sealed class MeshFilter : Component {
		public MeshFilter() {
			if (PlaceholderBlanks.On(this))
				sharedMesh = PlaceholderBlanks.Blank(new Mesh(), gameObject.name);
		}

		public Mesh sharedMesh { get; set; }
	}
}
