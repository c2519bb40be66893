// Stand-in for the Unity engine (UnityEngine.EventSystems.IPointerDownHandler): what a pointer down is sent to; not Unity's code.
namespace UnityEngine.EventSystems {
	public interface IPointerDownHandler {
		void OnPointerDown(PointerEventData eventData);
	}
}
