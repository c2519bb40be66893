// Stand-in for the Unity engine (UnityEngine.EventSystems.BaseEventData): the event system an input event belongs to; not Unity's code.
namespace UnityEngine.EventSystems {
	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) {
			this.eventSystem = eventSystem;
		}

		public EventSystem eventSystem { get; }
	}
}
