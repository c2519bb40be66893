using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// Base of the customization buttons: a click event and the selected, equipped and unlocked
    /// states, each shown by its own marker object.
    /// </summary>
    class CustomizationItemButton : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject selectedObj;

        [SerializeField]
        private GameObject equippedObj;

        [SerializeField]
        private GameObject lockedObj;

        private bool isSelected;
        private bool isUnlocked;
        private Action onClick;

        /// <summary>
        /// The button's click is listened to from the first subscriber on, since the buttons
        /// beside this one have Awake methods of their own.
        /// </summary>
        public event Action OnClick
        {
            add
            {
                if (onClick == null)
                {
                    if (button == null)
                        button = GetComponent<Button>();
                    button.onClick.RemoveListener(Click);
                    button.onClick.AddListener(Click);
                }
                onClick += value;
            }
            remove { onClick -= value; }
        }

        public bool Interactable
        {
            set { (button != null ? button : GetComponent<Button>()).interactable = value; }
        }

        private void Click()
        {
            onClick?.Invoke();
        }

        public void SetSelected(bool selected)
        {
            isSelected = selected;
            if (selectedObj != null)
                selectedObj.SetActive(selected);
        }

        public bool GetIsSelected()
        {
            return isSelected;
        }

        public void SetEquipped(bool equipped)
        {
            if (equippedObj != null)
                equippedObj.SetActive(equipped);
        }

        public virtual void SetUnlocked(bool unlocked)
        {
            isUnlocked = unlocked;
            if (lockedObj != null)
                lockedObj.SetActive(!unlocked);
        }

        public bool GetIsUnlocked()
        {
            return isUnlocked;
        }

        /// <summary>
        /// The base button shows no bought state; buttons that do override this.
        /// </summary>
        public virtual void SetBought(bool bought)
        {
        }
    }
}
