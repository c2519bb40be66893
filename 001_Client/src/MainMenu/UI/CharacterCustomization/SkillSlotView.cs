/*
 * Shows one skill slot in character customization. It draws a frame and coloured background chosen
 * by the slot's effect type, the equipped skill's icon and level, and a marker shown when the slot
 * is unlocked but holds no skill. SetSlotInfo must come before SetSkill or SetUnlocked, because
 * the marker reads the stored slot's skill.
 */
using Client.Lobby.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// Displays slots for skills
    /// </summary>
    class SkillSlotView : CustomizationItemButton
    {
        const string skillPath = "Sprites/Items/Consumables/";
        const string slotFramesPath = "UI/SkillSlots/Frames/";

        [SerializeField]
        Graphic glowGraphic;
        [SerializeField]
        GameClient.UI.MainMenu.DownloadableIcon skillIcon;
        [SerializeField]
        GameObject skillLevelObj;
        [SerializeField]
        GameObject canEquipObj;

        SkillSlotInfo slotInfo;
        Client.UI.ITextMeshProUGUIAdapter skillLevelText;
        Image slotImage;
        Image bgImage;

        void Awake()
        {
            bgImage = transform.Find("Bg").GetComponent<Image>();
            slotImage = transform.Find("SlotImg").GetComponent<Image>();
            skillLevelText = skillLevelObj.GetComponentInChildren<Client.UI.ITextMeshProUGUIAdapter>();
        }

        internal void SetSlotInfo(SkillSlotInfo slotInfo)
        {
            this.slotInfo = slotInfo;
            var slotType = slotInfo.GetSlotType();
            SetSlotType(slotType);
        }
        internal void SetSlotType(Game.Items.SkillEffectType skillType)
        {
            // The frame sprite is looked up by the enum value's name, and types not matched below
            // keep the blue background.
            slotImage.sprite = Resources.Load<Sprite>(slotFramesPath + skillType.ToString());
            string mainBg = "item_back_blue";

            switch (skillType)
            {
                case Game.Items.SkillEffectType.Damage:
                    mainBg = "item_back_red";
                    break;

                case Game.Items.SkillEffectType.Control:
                    mainBg = "item_back_purple";
                    break;

                case Game.Items.SkillEffectType.Movement:
                    mainBg = "item_back_yellow";
                    break;

                case Game.Items.SkillEffectType.Support:
                    mainBg = "item_back_green";
                    break;

                case Game.Items.SkillEffectType.Passive:
                    mainBg = "item_back_grey";
                    break;
            }
            bgImage.sprite = Resources.Load<Sprite>("UI/CharacterCustomization/" + mainBg);
        }

        internal SkillSlotInfo GetSlotInfo()
        {
            return slotInfo;
        }

        /// <summary>
        /// A null skill hides the icon and level and returns before the marker is updated. The
        /// level label is written only for levels above 0.
        /// </summary>
        public void SetSkill(SkillInfo skillInfo, int level)
        {
            skillIcon.gameObject.SetActive(skillInfo != null);
            skillLevelObj.SetActive(skillInfo != null && level > 0);

            if (skillInfo == null)
                return;

            skillIcon.SetSprite(Resources.Load<Sprite>(skillPath + skillInfo.Name));

            if (level > 0)
            {
                skillLevelText.Text = LocalizationManager.GetLocalizedValue("levelShortText") + " " + level;
            }

            UpdateCanEquipObj();
        }

        /// <summary>
        /// Re-evaluates the marker on unlock changes as well, since it depends on both the lock
        /// state and the slot's skill.
        /// </summary>
        public override void SetUnlocked(bool unlocked)
        {
            base.SetUnlocked(unlocked);
            UpdateCanEquipObj();
        }

        void UpdateCanEquipObj()
        {
            if (canEquipObj == null)
                return;

            // Reads the skill from the stored slot info, not from the skill passed to SetSkill.
            canEquipObj.gameObject.SetActive(GetIsUnlocked() && GetSlotInfo().GetSkill() == null);
        }
    }
}
