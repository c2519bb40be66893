// Stand-in for the Unity engine (UnityEngine.EventSystems.IPointerExitHandler): what a pointer exit is sent to; not Unity's code.
namespace UnityEngine.EventSystems {
	public interface IPointerExitHandler {
		void OnPointerExit(PointerEventData eventData);
	}
}
