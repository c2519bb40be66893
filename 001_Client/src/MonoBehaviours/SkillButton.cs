using System;
using Client.Game.Items;
using Client.MainMenu.UI.CharacterCustomization;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The icon of one of a skin's skills; tapping it shows the skill's description.
    /// </summary>
    public class SkillButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Image icon;
        [SerializeField] private SkillDescription description;

        internal event Action OnClick;

        /// <summary>
        /// A skill that is not known hides the button.
        /// </summary>
        internal void SetSkill(ItemData skill)
        {
            gameObject.SetActive(skill != null);
            if (skill == null)
            {
                return;
            }
            icon.sprite = skill.iconSprite;
            description.Set(skill.name);
        }

        internal void HideDescription(bool instantly)
        {
            description.Hide(instantly);
        }

        private void Awake()
        {
            button.onClick.AddListener(() =>
            {
                description.Show();
                OnClick?.Invoke();
            });
        }
    }
}
