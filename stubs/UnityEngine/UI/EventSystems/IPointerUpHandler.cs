// Stand-in for the Unity engine (UnityEngine.EventSystems.IPointerUpHandler): what a pointer up is sent to; not Unity's code.
namespace UnityEngine.EventSystems {
	public interface IPointerUpHandler {
		void OnPointerUp(PointerEventData eventData);
	}
}
