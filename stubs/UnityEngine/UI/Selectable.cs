// Stand-in for the Unity engine (UnityEngine.UI.Selectable): whether a control takes input, itself and through its CanvasGroups; not Unity's code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
		public bool interactable { get; set; } = true;

		// As Unity: not interactable if it is off, or an enabled CanvasGroup above it (or on it) is not interactable.
		public virtual bool IsInteractable() {
			if (!interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent) {
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>()) {
					if (group.enabled && !group.interactable)
						return false;
				}
			}
			return true;
		}

		// The pointer's press and hover reach a control here; a plain control shows them only in its look, drawn by no one here.
		public virtual void OnPointerDown(PointerEventData eventData) {
		}

		public virtual void OnPointerUp(PointerEventData eventData) {
		}

		public virtual void OnPointerEnter(PointerEventData eventData) {
		}

		public virtual void OnPointerExit(PointerEventData eventData) {
		}
	}
}
