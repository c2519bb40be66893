// Stand-in for the Unity engine (UnityEngine.Canvas): the UI root's camera and scale; draws nothing; not Unity's code.
namespace UnityEngine {
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour {
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
	}
}
