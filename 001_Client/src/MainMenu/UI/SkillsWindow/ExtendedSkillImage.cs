/*
 * Extends the base skill image with a lock overlay, a dimmed icon for unowned skills and a "new"
 * label that can follow a reference object. SetSkill shows the label when the skill is new and
 * locks the icon when its count is zero. UpdateNewMarker moves a visible label between its home
 * anchor and the given object depending on which sits lower.
 */
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.SkillsWindow
{
    class ExtendedSkillImage : SkillImage
    {
        private Image lockedImg;
        private Image newLabelImg;
        private RectTransform newLabelTransform;
        private Transform newLabelParent;

        protected override void Init()
        {
            base.Init();

            newLabelParent = transform.Find("NewLabelPosObj");
            newLabelTransform = (RectTransform)newLabelParent.Find("NewLabel");
            newLabelImg = newLabelTransform.FindChildComponent<Image>("Image");
            lockedImg = transform.FindChildComponent<Image>("Locked");
        }

        public override void SetSkill(Skill skill, bool highlighted)
        {
            base.SetSkill(skill, highlighted);

            newLabelTransform.gameObject.SetActive(skill.GetPossessionInfo().IsNew);

            lockedImg.enabled = skill.count == 0;
            // Locked icons get alpha 0.5 and unlocked ones 1; the color is reassigned only when
            // the alpha differs.
            float color = lockedImg.enabled ? 0.5f : 1f;
            if (icon.color.a != color)
                icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, color);
        }

        public void DisableMarkerNew()
        {
            newLabelTransform.gameObject.SetActive(false);
        }

        public void UpdateNewMarker(Transform minPosObj)
        {
            if (!newLabelTransform.gameObject.activeSelf)
                return;

            // World y values are truncated to int first, so differences under one unit count as
            // equal. At or below the reference object the label moves onto it and its image shows;
            // above it the label returns home and its image hides.
            bool checkPosition = (int)newLabelParent.position.y <= (int)minPosObj.transform.position.y;
            if (checkPosition && minPosObj != newLabelTransform.parent)
            {
                newLabelTransform.SetParent(minPosObj, false);
                newLabelImg.gameObject.SetActive(true);
            }
            else if (!checkPosition && minPosObj != newLabelParent)
            {
                newLabelTransform.SetParent(newLabelParent, false);
                newLabelImg.gameObject.SetActive(false);
            }
        }
    }
}
