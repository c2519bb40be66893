// Stand-in for the Unity engine (UnityEngine.EventSystems.IPointerClickHandler): what a click is sent to; not Unity's code.
namespace UnityEngine.EventSystems {
	public interface IPointerClickHandler {
		void OnPointerClick(PointerEventData eventData);
	}
}
