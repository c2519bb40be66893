// Stand-in for the Unity engine (UnityEngine.UI.Button): raises onClick when clicked while active and interactable; not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Button : Selectable, IPointerClickHandler {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			onClick.Invoke();
		}
	}
}
