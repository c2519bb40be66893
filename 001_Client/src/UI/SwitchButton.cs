using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// An on/off button: a click flips IsEnabled, then raises OnClick. The on or off look is
    /// shown by its objects.
    /// </summary>
    public class SwitchButton : Button
    {
        [SerializeField] private GameObject onState;
        [SerializeField] private GameObject offState;

        private bool isEnabled;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                onState.SetActive(value);
                offState.SetActive(!value);
            }
        }

        public ButtonClickedEvent OnClick
        {
            get { return onClick; }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                IsEnabled = !IsEnabled;
            }
            base.OnPointerClick(eventData);
        }
    }
}
