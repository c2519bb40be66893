/*
 * Shows one skill's state and passes its four button clicks on as events. SetSkill fills every
 * marker from its arguments on each call, so the view keeps nothing but the last skill passed.
 * Awake wires each button to its event once, and a click with no subscriber does nothing.
 */
using System;
using Client.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    /// <summary>
    /// One skill in the skills inventory: its icon and level, whether it is selected, unlocked,
    /// equipped or can be upgraded, and buttons to see, unlock or equip it.
    /// </summary>
    class SkillInventoryItem : MonoBehaviour
    {
        const string skillPath = "Sprites/Items/Consumables/";

        [SerializeField] private Button button;
        [SerializeField] private Button infoButton;
        [SerializeField] private Button unlockButton;
        [SerializeField] private Button equipButton;
        [SerializeField] private Image skillIcon;
        [SerializeField] private GameObject levelLabelObj;
        [SerializeField] private GameObject selectedObj;
        [SerializeField] private GameObject equippedObj;
        [SerializeField] private GameObject upgradeMarkerObj;
        [SerializeField] private GameObject skillSlotObj;

        private ITextMeshProUGUIAdapter levelLabel;
        private SkillInfo skillInfo;

        public event Action OnClick;
        public event Action OnInfoClick;
        public event Action OnUnlockClick;
        public event Action OnEquipClick;

        public SkillInfo GetSkillInfo()
        {
            return skillInfo;
        }

        /// <summary>
        /// A locked skill offers to unlock it; an unlocked one not yet equipped offers to equip it.
        /// </summary>
        public void SetSkill(SkillInfo skill, int level, bool isSelected, bool isUnlocked, bool isEquipped, bool hasUpgrade)
        {
            skillInfo = skill;
            // The label adapter is looked up on the first call and kept for later ones.
            if (levelLabel == null)
                levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();

            // The icon is loaded from Resources by the skill's name. A name with no sprite there
            // leaves the image without a sprite.
            skillIcon.sprite = Resources.Load<Sprite>(skillPath + skill.Name);
            // The level text is set even when hidden. The label shows only for an unlocked skill
            // above level 0; an unlocked skill at level 2 reads as the localized "levelShortText"
            // value followed by " 2".
            levelLabelObj.SetActive(isUnlocked && level > 0);
            levelLabel.Text = LocalizationManager.GetLocalizedValue("levelShortText") + " " + level;
            selectedObj.SetActive(isSelected);
            equippedObj.SetActive(isEquipped);
            upgradeMarkerObj.SetActive(hasUpgrade);
            // There are three cases. A locked skill shows only the unlock button, even if
            // isEquipped is true. An unlocked skill that is not equipped shows only the equip
            // button. An equipped skill shows neither.
            unlockButton.gameObject.SetActive(!isUnlocked);
            equipButton.gameObject.SetActive(isUnlocked && !isEquipped);
        }

        public void ShowSkillSlot()
        {
            skillSlotObj.SetActive(true);
        }

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
            infoButton.onClick.AddListener(() => OnInfoClick?.Invoke());
            unlockButton.onClick.AddListener(() => OnUnlockClick?.Invoke());
            equipButton.onClick.AddListener(() => OnEquipClick?.Invoke());
        }
    }
}
