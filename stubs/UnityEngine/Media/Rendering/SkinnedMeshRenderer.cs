// Stand-in for the Unity engine (UnityEngine.SkinnedMeshRenderer): keeps its mesh and bones; skins and draws nothing; not Unity's code.
namespace UnityEngine {
	public class SkinnedMeshRenderer : Renderer {
		Transform[] boneList = new Transform[0];

		public Mesh sharedMesh { get; set; }

		public Transform[] bones {
			get { return (Transform[])boneList.Clone(); }
			set { boneList = value != null ? (Transform[])value.Clone() : new Transform[0]; }
		}
	}
}
