using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// A button that raises onClick as soon as it is pressed, not on release.
    /// </summary>
    public class PointerDownButton : Button
    {
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
