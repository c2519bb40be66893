// Stand-in for the Unity engine (UnityEngine.EventSystems.PointerEventData): a pointer press, with its button and position; not Unity's code.
namespace UnityEngine.EventSystems {
	public class PointerEventData : BaseEventData {
		public enum InputButton {
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
		}

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
	}
}
