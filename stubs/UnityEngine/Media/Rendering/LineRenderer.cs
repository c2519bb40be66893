// Stand-in for the Unity engine (UnityEngine.LineRenderer): keeps its points; draws nothing; not Unity's code.
namespace UnityEngine {
	public sealed class LineRenderer : Renderer {
		readonly Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) {
			if (index < 0 || index >= positions.Length) {
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			positions[index] = position;
		}
	}
}
