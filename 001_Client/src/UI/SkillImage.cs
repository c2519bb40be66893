/*
 * Awake looks up the Icon and Highlight children once, through Init, which subclasses can extend.
 * SetSkill loads the sprite named after the skill and shows or hides the frame.
 */
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// A skill's icon, with a highlight frame for the selected skill.
    /// </summary>
    public class SkillImage : MonoBehaviour
    {
        protected Image icon;
        private Image highlight;

        private void Awake()
        {
            Init();
        }

        protected virtual void Init()
        {
            icon = transform.FindChildComponent<Image>("Icon");
            highlight = transform.FindChildComponent<Image>("Highlight");
        }

        public virtual void SetSkill(Skill skill, bool highlighted)
        {
            // A skill without a matching sprite leaves the icon with a null sprite.
            icon.sprite = Resources.Load<Sprite>("Sprites/Items/Consumables/" + skill.Name);
            highlight.enabled = highlighted;
        }
    }
}
