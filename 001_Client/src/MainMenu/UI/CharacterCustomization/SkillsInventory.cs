/*
 * Shows the skills available for one skill type as pooled items in a layout, with one selected
 * skill. Callers add entries with AddSkill and then call RebuildLayout. It sorts unlocked skills
 * ahead of locked ones and then by name, picks a selection if none exists, and fills one pooled
 * item per entry. Show and SelectItem set SelectedSkill and report it through OnClick. Info,
 * unlock and equip clicks on an item are forwarded with that item's skill, and Clear empties both
 * the entries and the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Collections;
using Client.Game.Items;
using Client.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class SkillsInventory : MenuViewMonoBehaviour
    {
        [SerializeField] private SkillInventoryItem itemPrefab;
        [SerializeField] private Layout            layout;
        [SerializeField] private Button closeButton;

        private List<AddedSkill> addedSkills = new List<AddedSkill>();

        private UnityObjectsStorage<SkillInventoryItem>  skillObjects;
        private ITextMeshProUGUIAdapter titleText;
        private ITextMeshProUGUIAdapter descText;
        private SkillEffectType         skillType;
        
        public SkillInfo SelectedSkill { get; private set; }

        /// <summary>
        /// Finds the entry by reference to SelectedSkill; null when no entry holds the selected
        /// skill.
        /// </summary>
        public AddedSkill selectedAddedSkill => addedSkills.FirstOrDefault(s => s.skill == SelectedSkill);

        public event Action<SkillInfo> OnClick;
        public event Action<SkillInfo> OnEquipClick;
        public event Action OnCloseClick;
        public event Action<SkillInfo> OnInfoClick;
        public event Action<SkillInfo> OnUnlockClick;

        public void AddSkill(SkillInfo skill, int level, bool isEquipped, bool isUnlocked, bool hasUpgrade)
        {
            addedSkills.Add(new AddedSkill
            {
                skill       = skill,
                level       = level,
                isEquipped  = isEquipped,
                isUnlocked  = isUnlocked,
                hasUpgrade = hasUpgrade
            });
        }

        public SkillEffectType GetSkillType()
        {
            return skillType;
        }

        public void SetSkillType(SkillEffectType skillEffectType)
        {
            // None keeps the current texts but is still stored. Other types build their
            // localization keys by appending the type name to the prefix. The labels come from
            // Awake, so Awake must run first.
            if (skillEffectType != SkillEffectType.None)
            {
                titleText.Text = LocalizationManager.GetLocalizedValue("SkillsInventoryTitle" + skillEffectType);
                descText.Text = LocalizationManager.GetLocalizedValue("SkillsInventoryDesc" + skillEffectType);
            }

            skillType = skillEffectType;
        }
        
         public override void Show()
        {
            base.Show();
            
            // Selects the first entry in the list's current order, which is sorted only after a
            // RebuildLayout. OnClick is raised even when the result is null.
            if (addedSkills.Count > 0)
            {
                SelectedSkill = addedSkills[0]?.skill;
            }
            else
            {
                SelectedSkill = null;
            }
            OnClick?.Invoke(SelectedSkill);
        }

        public class AddedSkill
        {
            public SkillInfo skill;
            public int       level;
            public bool      isEquipped;
            public bool      isUnlocked;
            public bool      hasUpgrade;
        }

        public void RebuildLayout()
        {
            Sort();
            skillObjects.SetActiveObjectsCount(addedSkills.Count);
            for (int i = 0; i < addedSkills.Count; i++)
            {
                // Only the first pass can fill an empty selection, so a null selection becomes the
                // first entry after sorting. Each item is highlighted when its skill equals
                // SelectedSkill.
                if (SelectedSkill == null)
                    SelectedSkill = addedSkills[i].skill;

                skillObjects[i].SetSkill(addedSkills[i].skill, addedSkills[i].level, addedSkills[i].skill ==
                                                                                     SelectedSkill,
                        addedSkills[i].isUnlocked,
                        addedSkills[i].isEquipped, addedSkills[i].hasUpgrade);
            }

            layout.Rebuild();
        }

        public void SelectItem(SkillInfo skill)
        {
            // Only stores the selection and notifies listeners; item highlights are set by
            // RebuildLayout.
            SelectedSkill = skill;
            OnClick?.Invoke(skill);
        }

        public void Clear()
        {
            skillObjects.SetActiveObjectsCount(0);
            addedSkills.Clear();
            SelectedSkill = null;
        }

        private void Awake()
        {
            InitStorage();
            closeButton.onClick.AddListener(() => { OnCloseClick?.Invoke(); });
            
            // The title and description labels are child objects found by name.
            titleText = transform.Find("InvTitle").GetComponent<ITextMeshProUGUIAdapter>();
            descText = transform.Find("InvDescr").GetComponent<ITextMeshProUGUIAdapter>();
        }

        void InitStorage()
        {
            skillObjects = new UnityObjectsStorage<SkillInventoryItem>(itemPrefab);
            skillObjects.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(layout.transform, false);
                obj.ShowSkillSlot();
                obj.gameObject.SetActive(true);
            };
            skillObjects.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
            skillObjects.OnObjectInstantiated += obj =>
            {
                // Handlers are attached once per new instance and read the skill at click time, so
                // pooled items report the skill they show now.
                obj.OnClick += () => { SelectItem(obj.GetSkillInfo()); };

                obj.OnInfoClick += () => { OnInfoClick?.Invoke((obj.GetSkillInfo())); };
                
                obj.OnUnlockClick += () => { OnUnlockClick?.Invoke(obj.GetSkillInfo()); };
                
                obj.OnEquipClick += () => { OnEquipClick?.Invoke(obj.GetSkillInfo()); };
            };
        }

        private void Sort()
        {
            // Unlocked entries come first, then names are compared as strings within each group.
            // For example, locked Axe, unlocked Bolt and unlocked Arc sort to Arc, Bolt, Axe.
            addedSkills.Sort((s1, s2) =>
                                 s1.isUnlocked && !s2.isUnlocked
                                         ? -1
                                         : !s1.isUnlocked && s2.isUnlocked ? 1 : s1.skill.Name.CompareTo(s2.skill.Name));
        }
        
    }
}
