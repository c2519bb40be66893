// Stand-in for the Unity engine (UnityEngine.EventSystems.IPointerEnterHandler): what a pointer enter is sent to; not Unity's code.
namespace UnityEngine.EventSystems {
	public interface IPointerEnterHandler {
		void OnPointerEnter(PointerEventData eventData);
	}
}
