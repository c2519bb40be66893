using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// A button that is held rather than clicked: IsPressed while a pointer holds it, and, with
    /// pressOnPointerEnter, also while a held pointer slides onto it.
    /// </summary>
    public class ExtendedButton : Button
    {
        public bool pressOnPointerEnter;

        public bool IsPressed { get; private set; }

        public override void OnPointerDown(PointerEventData eventData)
        {
            IsPressed = IsInteractable();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            IsPressed = false;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (pressOnPointerEnter)
            {
                IsPressed = IsInteractable();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            IsPressed = false;
        }
    }
}
