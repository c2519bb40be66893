/*
 * Shows a skin's character name, specialization name and skill buttons, with a show/hide fade and
 * an extra description popup. SetSkinData fills the labels. When a skills grid is assigned, it
 * returns the old buttons to a pool and adds one button per non-empty skill name of the skin's
 * specialization, then rebuilds the grid. Buttons are reused through a stack and are parked under
 * the grid's parent while pooled. Clicking a button closes the other buttons' descriptions and the
 * description popup.
 */
using System.Collections.Generic;
using Client.Game;
using Client.Game.Items;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.MonoBehaviours;
using Client.UI;
using ItemData = Client.Game.Items.ItemData;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class SkinInfoView : MonoBehaviour
    {
        [SerializeField] private VerticalLayout skillsGrid;
        [SerializeField] private SkillButton skillButtonPrefab;
        [SerializeField] private string showAnimName = "ShowMenuAlpha";
        [SerializeField] private string hideAnimName = "HideMenuAlpha";
        [SerializeField] private Animation animation;
        [SerializeField] private SkinDescription skinDescription;
        [SerializeField] private Button showDescrButton;
        [SerializeField] private GameObject nameLabelObj;
        [SerializeField] private GameObject classLabelObj;
        [SerializeField] private bool setCenterPosition;

        private List<SkillButton> buttons = new List<SkillButton>();
        private Stack<SkillButton> buttonsPool = new Stack<SkillButton>();
        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter specializationLabel;
        /// <summary>
        /// Guards Show and Hide so each animation plays only on a real change of state.
        /// </summary>
        private bool shown;

        public void Show()
        {
            if (shown) return;
            animation.Play(showAnimName);
            shown = true;
        }

        public void Hide()
        {
            if (!shown) return;
            // Button descriptions and the popup are closed instantly before the fade, so none
            // stays open on the hidden panel.
            foreach (var button in buttons) button.HideDescription(true);
            skinDescription.Hide(true);
            animation.Play(hideAnimName);
            shown = false;
        }

        public void SetSkinData(SkinItemData skinData, CharacterType characterType,
                CharactersUpgradeData charactersUpgradeData)
        {
            var charName = LocalizationManager.GetLocalizedValue("charName" + characterType);
            var specializationName = LocalizationManager.GetLocalizedValue(skinData.specializationName);
            SetName(charName, specializationName);
            skinDescription.Hide(true);
            if (skillsGrid != null)
            {
                // Remove old buttons
                Clear();
            
                // Add new buttons
                var specialization = charactersUpgradeData.GetCharacterData(characterType)
                        .specializationDict[skinData.specializationName];
                // The specialization is looked up by the skin's specializationName in the
                // character's data. Empty skill names are skipped, so there can be fewer buttons
                // than list entries.
                for (int i = 0; i < specialization.skills.Count; i++)
                {
                    if (!string.IsNullOrEmpty(specialization.skills[i]))
                        AddSkill(specialization.skills[i]);
                }
            
                RebuildGrid();
            }
            // Runs whether or not a skills grid is assigned, so the popup text matches the current
            // character type.
            skinDescription.Set(characterType);
        }

        void SetName(string charName, string specializationName)
        {
            InitLabels();
            nameLabel.Text = charName;
            specializationLabel.Text = specializationName;

            // The name label is resized to its text width. With setCenterPosition its x position
            // becomes minus half that width; for example, width 180 gives x -90.
            var sizeX = nameLabel.GetSize().x;
            nameLabel.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeX);

            if (setCenterPosition)
                nameLabel.RectTransform.anchoredPosition = new Vector2(-0.5f * sizeX,
                        nameLabel.RectTransform.anchoredPosition.y);
        }

        void Awake()
        {
            showDescrButton.onClick.AddListener(skinDescription.Show);
        }

        void InitLabels()
        {
            if (nameLabel != null) return;

            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            specializationLabel = classLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        void AddSkill(string skillName)
        {
            GetButton().SetSkill(GetItemData(skillName));
        }

        private ItemData GetItemData(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // The first six characters are dropped before matching. The first item whose data name
            // equals the rest is returned, or null when none does or the name is empty.
            name = name.Substring(6);
            var spawns = Settings.Instance.itemSettings.Items;
            foreach (var item in spawns)
            {
                var itemData = item.data;
                if (itemData.name == name) return item.data;
            }

            return null;
        }

        private void RebuildGrid()
        {
            skillsGrid.Rebuild();
        }

        void Clear()
        {
            while (buttons.Count != 0)
            {
                buttons[0].HideDescription(true);
                buttons[0].gameObject.SetActive(false);
                // Reparenting to the grid's parent takes pooled buttons out of the grid layout;
                // RemoveAt(0) ends the loop once every button is pooled.
                buttons[0].transform.SetParent(skillsGrid.transform.parent, false);
                buttonsPool.Push(buttons[0]);
                buttons.RemoveAt(0);
            }

            skinDescription.Hide(true);
        }

        private SkillButton GetButton()
        {
            SkillButton button;
            if (buttonsPool.Count != 0)
            {
                button = buttonsPool.Pop();
                button.transform.SetParent(skillsGrid.transform, false);
                button.gameObject.SetActive(true);
            }
            else
            {
                button = Instantiate(skillButtonPrefab, skillsGrid.transform, false);
                // The click handler is attached only when a button is created, so pooled buttons
                // never get a second copy. It hides, with animation, the descriptions of all other
                // buttons in use and the popup.
                button.OnClick += () =>
                {
                    foreach (var itemButton in buttons)
                        if (itemButton != button)
                            itemButton.HideDescription(false);
                    skinDescription.Hide(false);
                };
            }

            buttons.Add(button);
            return button;
        }
    }
}
