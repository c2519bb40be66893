// Stand-in for the Unity engine (UnityEngine.AI.OffMeshLinkData): the off-mesh link an agent is on; not Unity's code.
namespace UnityEngine.AI {
	public struct OffMeshLinkData {
		public Vector3 endPos { get; internal set; }
	}
}
