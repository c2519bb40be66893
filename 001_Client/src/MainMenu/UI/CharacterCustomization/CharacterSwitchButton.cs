/*
 * Loads a character's icon by its enum name, shows or hides the lock overlay, and forwards the
 * button click as an event that carries no data. SetCharacter returns the same object so that
 * calls can be chained.
 */
using System;
using Client.Game;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// Arrow button to a neighbouring character, showing that character's icon and whether it is
    /// unlocked.
    /// </summary>
    class CharacterSwitchButton : MonoBehaviour
    {
        private const string iconsPath = "UI/Characters/";

        [SerializeField]
        private Button button;
        [SerializeField]
        private Image characterImage;
        [SerializeField]
        private GameObject lockedObj;

        public CharacterType CharType { get; private set; }

        public event Action OnClick;

        public CharacterSwitchButton SetCharacter(CharacterType charType)
        {
            CharType = charType;
            // The sprite path is "UI/Characters/" followed by the character type's name.
            characterImage.sprite = Resources.Load<Sprite>(iconsPath + charType);
            return this;
        }

        public void SetIsUnlocked(bool unlocked)
        {
            lockedObj.SetActive(!unlocked);
        }

        private void Awake()
        {
            // Without subscribers a click does nothing.
            button.onClick.AddListener(() => OnClick?.Invoke());
        }
    }
}
