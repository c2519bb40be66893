/*
 * Popup showing one skill of one character at its current level: name, description, stat rows with
 * next-level values, and the next level's resource costs against what the player owns.
 * SetSkillInfo reads the level from the upgrade data and either fills the view at once through
 * FillValues or, when a refresh shows the same skill at a higher level, plays the upgrade
 * animations and lets Update call FillValues after a 1.55 second timer. FillValues also sets
 * canUpgrade. The main button's click handler uses canUpgrade to either raise OnUpgradeSkill or
 * open the purchase popup for the missing resources. Level 5 is treated as the maximum throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CraftSystem;
using Client.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class SkillUpgradePopup : MenuViewMonoBehaviour
    {
        [SerializeField]
        private SkillSlotView skillSlotView;

        [SerializeField]
        private GameObject top;
        [SerializeField]
        private GameObject bottom;
        [SerializeField]
        private GameObject left;
        [SerializeField]
        private GameObject right;
        [SerializeField]
        private GameObject skillName;
        [SerializeField]
        private GameObject skillDesc;
        [SerializeField]
        private GameObject buttonTextObject;
        [SerializeField]
        private PointerDownButton button;

        [SerializeField]
        private CharacterStats stats;
        
        [SerializeField]
        private ResourceElement[] resourceElements;

        /// <summary>
        /// Resolved from the GameObjects above by InitLabels on the first SetSkillInfo call.
        /// </summary>
        private ITextMeshProUGUIAdapter leftText;
        private ITextMeshProUGUIAdapter rightText;
        private ITextMeshProUGUIAdapter skillNameText;
        private ITextMeshProUGUIAdapter skillDescText;
        private ITextMeshProUGUIAdapter buttonText;

        public UpgradeSkill OnUpgradeSkill;
        public UpgradeSkillClose OnUpgradeSkillClose;
        
        private SkillInfo skillInfo;
        private CharacterType charType;
        private CharacterUpgradeInfo upgradeInfo;
        private CharactersUpgradeData upgradeData;
        private VirtualGoodsInfo vGoodsInfo;
        /// <summary>
        /// Level of the skill last passed to SetSkillInfo, which FillValues and the click handlers
        /// use as the current level; it starts at -1 so any real level counts as higher.
        /// </summary>
        private int oldLevel = -1;

        private MainMenuManager mediator;
        private Animation animationBack;

        /// <summary>
        /// True only below level 5 when every next-level requirement is covered by the owned
        /// amount.
        /// </summary>
        private bool canUpgrade;

        private bool isPlayingAnimation;
        private float timer;

        private void InitLabels()
        {
            leftText = left.GetComponent<ITextMeshProUGUIAdapter>();
            rightText = right.GetComponent<ITextMeshProUGUIAdapter>();
            skillNameText = skillName.GetComponent<ITextMeshProUGUIAdapter>();
            skillDescText = skillDesc.GetComponent<ITextMeshProUGUIAdapter>();
            buttonText = buttonTextObject.GetComponent<ITextMeshProUGUIAdapter>();
        }

        public void SetMenuManager(MainMenuManager menuManager)
        {
            mediator = menuManager;
        }

        public void RefreshSkillInfo(CharacterUpgradeInfo upgradeInfo, CharactersUpgradeData upgradeData, VirtualGoodsInfo vGoodsInfo)
        {
            // Reuses the stored skill and character with fresh data in refresh mode, so a level
            // gained since the last call triggers the upgrade animation.
            SetSkillInfo(this.skillInfo, this.charType, upgradeInfo, upgradeData, vGoodsInfo, true);
        }

        public void SetSkillInfo(SkillInfo skillInfo, CharacterType charType, CharacterUpgradeInfo upgradeInfo, CharactersUpgradeData upgradeData, VirtualGoodsInfo vGoodsInfo, bool refreshMode = false)
        {
            if(leftText == null)
            {
                InitLabels();
            }
            // A skill missing from the character's skillLevels is shown at level 1.
            int level = 1;
            var skillDictionary = upgradeData.GetCharacterData(charType).skillLevels;
            if(skillDictionary.ContainsKey(skillInfo.FullName))
            {
                level = skillDictionary[skillInfo.FullName];
            }

            bool playAnimation = false;
            // For example, the popup shows level 2, an upgrade succeeds and RefreshSkillInfo
            // brings level 3: the character and skill name match and 3 > 2, so the animation
            // plays.
            if(refreshMode && charType == this.charType && skillInfo.Name == this.skillInfo.Name && level > oldLevel)
            {
                playAnimation = true;
            }
            oldLevel = level;

            this.charType = charType;
            this.skillInfo = skillInfo;
            this.upgradeInfo = upgradeInfo;
            this.upgradeData = upgradeData;
            this.vGoodsInfo = vGoodsInfo;     


            if(playAnimation)
            {
                // Covers five stat rows: rows where stats.IsGreen returns true play the slide-left
                // clip and the rest disappear, before FillValues writes new values.
                for (int i = 0; i < 5; i++)
                {
                    if(stats.IsGreen(i))
                    {
                        stats.PlayStatAnimation(i, "UpgradeValueTranslateLeft");
                    }
                    else
                    {
                        stats.PlayStatAnimation(i, "UpgradeValueDissapear");
                    }
                }

                // Reaching level 5 plays the separate final clip on the Back animation.
                if (level < 5)
                {
                    animationBack.Play("UpgradeValueBlick");
                }
                else
                {
                    animationBack.Play("UpgradeValueBlickLast");
                }
                isPlayingAnimation = true;
                // Update counts this down with Time.deltaTime and calls FillValues when it reaches
                // zero; Hide cancels it.
                timer = 1.55f;
            }
            else
            {

                FillValues();
            }
        }
        
        private void FillValues()
        {
            skillNameText.Text = LocalizationManager.GetLocalizedValue("skillName" + this.skillInfo.Name);
            skillDescText.Text = LocalizationManager.GetLocalizedValue("skillDesc" + this.skillInfo.Name);
                

            skillSlotView.SetSkill(this.skillInfo, oldLevel);
            skillSlotView.SetSlotType(this.skillInfo.Type);

            var statsList = SkillInfo.GetStatsList(this.skillInfo.FullName, oldLevel);
            var nextStatsData = new Dictionary<SkillStatsType, float>();

            canUpgrade = false;
            // Next-level data and costs exist only below level 5; at level 5 the top and bottom
            // sections are hidden.
            if (oldLevel < 5)
            {
                canUpgrade = true;
                nextStatsData = SkillInfo.GetStatsList(this.skillInfo.FullName, oldLevel + 1);

                top.SetActive(true);
                bottom.SetActive(true);
                leftText.Text = LocalizationManager.GetLocalizedValue("levelShortText") + " " + oldLevel;
                rightText.Text = LocalizationManager.GetLocalizedValue("levelShortText") + " " + (oldLevel + 1);

                // When the next level has no requirements entry, the cost section is hidden and
                // canUpgrade stays true.
                if (this.upgradeInfo.skillUpgradeRequirements.ContainsKey(oldLevel + 1))
                {
                    var nextReq = this.upgradeInfo.skillUpgradeRequirements[oldLevel + 1].requirements;
                    var counter = 0;

                    foreach (KeyValuePair<string, int> elem in nextReq)
                    {
                        var currentElement = resourceElements[counter++];
                        currentElement.gameObject.SetActive(true);
                        
                        var currAmount = 0;
                        // Silver comes from the local profile and every other resource from
                        // virtual goods, counting 0 when that good is not initialized.
                        if (elem.Key == "Silver")
                        {
                            currAmount = (int)mediator.lobbyNetwork.LocalProfile.silver;
                        }
                        else
                        {
                            var goodInfo = this.vGoodsInfo.GetVirtualGoodInfo(elem.Key);
                            if (goodInfo.initialized)
                                currAmount = goodInfo.possessionAmount;
                        }
                        
                        currentElement.SetResource(elem.Key, currAmount, elem.Value);

                        // For example, 7 owned against 10 required makes canUpgrade false, and it
                        // stays false for the remaining requirements.
                        canUpgrade &= currAmount >= elem.Value;

                        // counter has already been incremented, so the loop stops only after the
                        // last element is filled; with 3 elements, a fourth requirement is logged
                        // and skipped.
                        if (counter >= resourceElements.Length)
                        {
                            Debug.LogWarning("Too many requirements, count: " + nextReq.Count + ", item prefabs count: " + resourceElements.Length + "! Add prefabs into the root prefab");
                            break;
                        }
                    }
                    // Hides elements left over from a skill that had more requirements.
                    for (int i = counter; i < resourceElements.Length; i++)
                    {
                        resourceElements[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    bottom.SetActive(false);
                }
            }
            else
            {
                top.SetActive(false);
                bottom.SetActive(false);
            }

            if(oldLevel < 5)
            {
                buttonText.Text = LocalizationManager.GetLocalizedValue("skillUpgradeAllowed");
            }
            else
            {
                buttonText.Text = LocalizationManager.GetLocalizedValue("skillUpgradeMaximum");
            }

            // At level 5 the button shows the maximum text and cannot be clicked.
            button.interactable = oldLevel < 5;
           
            int counter2 = 0;
            foreach (KeyValuePair<SkillStatsType, float> elem in statsList)
            {
                // Stays -1 when no upgrade is possible; when an upgrade is possible but the next
                // level lacks this stat, TryGetValue writes 0 instead.
                float nextStatValue = -1;
                if (canUpgrade)
                    nextStatsData.TryGetValue(elem.Key, out nextStatValue);

                stats.SetStat(counter2, elem.Key , elem.Value, nextStatValue);

                if(isPlayingAnimation)
                {
                    // The flag is set only when this call comes from the deferred timer, so the
                    // new values fade in after the SetSkillInfo animations.
                    stats.PlayStatAnimation(counter2, "UpgradeValueAppear");
                }

                counter2++;
            }
            // Rows beyond the skill's stat count are disabled, up to the fifth row.
            for(int i = counter2; i < 5; i++)
            {
                stats.SetStatDisable(i);
            }
            // Clearing the flag stops Update from calling FillValues again.
            isPlayingAnimation = false;
        }

        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            isPlayingAnimation = false;

            base.Hide();
        }

        void Update()
        {
            if(isPlayingAnimation)
            {
                timer -= Time.deltaTime;
                if(timer <= 0)
                {
                    FillValues();
                }
            }
        }

        private void Start()
        {
            InitResourceElements();

            // Expects a child named Back with an Animation component, which SetSkillInfo's
            // animation path plays.
            animationBack = transform.Find("Back").GetComponent<Animation>();

            button.onClick.AddListener(() =>
            {
                if (canUpgrade)
                {
                    OnUpgradeSkill?.Invoke(charType, this.skillInfo.FullName);
                }
                else
                {
                    // Opens the purchase popup only when the next level has a requirements entry;
                    // the recipe lists those resource pairs for the skill at level oldLevel + 1.
                    if(this.upgradeInfo.skillUpgradeRequirements.ContainsKey(oldLevel + 1))
                    {
                        var requirePopupRecipeInfo = new Recipe()
                        {
                            Result = this.skillInfo.FullName,
                            Resources = this.upgradeInfo.skillUpgradeRequirements[oldLevel + 1].requirements.ToArray(),
                            Category = RecipeCategory.Skill,
                        };
                        mediator.ShowPurchaseResourcesPopup(requirePopupRecipeInfo, oldLevel + 1);
                    }
                }
            });

            // Clicks on the PointerDownButton on this popup's own GameObject, separate from the
            // upgrade button, raise the close event.
            GetComponent<PointerDownButton>().onClick.AddListener(() =>
            {
                OnUpgradeSkillClose?.Invoke();
            });
        }

        private void InitResourceElements()
        {
            for (var i = 0; i < resourceElements.Length; i++)
            {
                resourceElements[i].OnClick += resourceName =>
                {
                    // A click on an element opens the details popup with the amount of that
                    // resource the next level needs; it does nothing when the level or the
                    // resource has no entry.
                    if (!upgradeInfo.skillUpgradeRequirements.ContainsKey(oldLevel + 1))
                        return;

                    if (!upgradeInfo.skillUpgradeRequirements[oldLevel + 1].requirements.TryGetValue(resourceName,
                        out var amount))
                        return;
                    
                    mediator?.ShowResourceDetailsPopup(resourceName, RecipeCategory.Resource, amount, oldLevel + 1);
                };
            }
        }
    }

}
