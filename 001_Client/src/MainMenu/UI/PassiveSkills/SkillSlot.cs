/*
 * A single passive-skill slot button. It shows a skill's icon, count and status markers, and a
 * click raises OnClick with the current skill and SlotNum. The icon color comes from a replaceable
 * IconColorStrategy and is re-applied whenever the skill or Interactable changes. A null skill
 * switches the slot to its empty look.
 */
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.PassiveSkills
{
    class SkillSlot : MonoBehaviour
    {
        [SerializeField] DownloadableIcon icon;
        [SerializeField] GameObject countLabelObj;
        [SerializeField] Image choosedImage;
        [SerializeField] Button button;
        [SerializeField] GameObject canUseObj;
        [SerializeField] GameObject emptyObj;
        [SerializeField] GameObject counterBg;

        /// <summary>
        /// The skill's Name is appended to this prefix to form the icon path.
        /// </summary>
        const string iconsPath = "Sprites/Items/Consumables/";

        Client.UI.ITextMeshProUGUIAdapter countLabel;

        /// <summary>
        /// Used until SetIconColorStrategy supplies another strategy. Null strategies are ignored.
        /// </summary>
        IconColorStrategy iconColorStrategy = new DefaultIconColorStrategy();

        /// <summary>
        /// SetSkill(null) does not overwrite this, so it keeps the last non-null skill.
        /// </summary>
        public Network.Lobby.Skills.Skill CurrentSkill { get; private set; }

        public int SlotNum { get; set; }

        public event SkillSlotAction OnClick;

        public bool Interactable
        {
            get { return button.interactable; }
            set
            {
                button.interactable = value;

                // The strategy receives the interactable state, so the color is recomputed
                // whenever it changes.
                SetIconColor();
            }
        }

        public void SetIconColorStrategy(IconColorStrategy strategy)
        {
            if (strategy == null)
                return;

            iconColorStrategy = strategy;
        }

        public void SetSkill(Network.Lobby.Skills.Skill skill)
        {
            // emptyObj, choosedImage, counterBg and canUseObj are optional and checked before use.
            if (emptyObj)
                emptyObj.gameObject.SetActive(skill == null);

            if (choosedImage != null)
                choosedImage.gameObject.SetActive(skill != null && skill.isEquipped);

            if (counterBg)
                counterBg.gameObject.SetActive(skill != null);

            if (skill == null)
            {
                // A clear color hides the icon. The early return skips the strategy and the canUse
                // marker.
                icon.Color = Color.clear;
                SetCountLabel(string.Empty);
                return;
            }

            CurrentSkill = skill;

            icon.DownloadIcon(iconsPath + skill.Name);

            SetCountLabel(skill.count.ToString());

            SetIconColor();

            if (canUseObj)
                canUseObj.SetActive(skill.count > 0 && !skill.isEquipped);
        }

        void Awake()
        {
            InitButtons();
        }

        void InitButtons()
        {
            button.onClick.AddListener(() =>
            {
                if (OnClick != null)
                    OnClick(CurrentSkill, SlotNum);
            });
        }

        void OnDestroy()
        {
            // Drops all subscribers when the slot is destroyed.
            OnClick = null;
        }

        void SetCountLabel(string text)
        {
            InitLabels();

            if (countLabel == null)
            {
                // Logs a warning and returns if countLabelObj has no label adapter.
                Debug.LogWarning("Skill count label doesn't inited!");
                return;
            }

            countLabel.Text = text;
        }

        void SetIconColor()
        {
            iconColorStrategy.SetIconColor(icon, CurrentSkill, Interactable);
        }

        void InitLabels()
        {
            if (countLabel != null)
                return;

            countLabel = countLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
        }
    }
}
