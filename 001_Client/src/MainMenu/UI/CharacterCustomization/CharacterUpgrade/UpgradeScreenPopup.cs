/*
 * Shows details for one tree unit in a popup that the upgrade screen reuses. Awake resolves its
 * children by fixed names and wires the buttons. SetUnit then fills the name, description, stat
 * rows, a preview unit and the button states from the unit's selected and unlocked flags. The
 * owner places the popup with SetTargetPosition or SetPosition and receives onClicked with the
 * unit, onCancel from the Shadow button, and OnGetCardsClicked.
 */
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.Skills;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade
{
    class UpgradeScreenPopup : MonoBehaviour
    {
        UpgradeScreenUnit dataUnit;
        UpgradeScreenUnit previewUnit;
        Client.UI.ITextMeshProUGUIAdapter unitName;
        Client.UI.ITextMeshProUGUIAdapter desc;
        CharacterStats characterStats;
        Button equipButton;
        Button getCardsButton;
        RectTransform rect;
        GameObject topTriangle;
        GameObject bottomTriangle;
        public Action<UpgradeScreenUnit> onClicked;
        public Action onCancel;
        public event Action OnGetCardsClicked;

        void Awake()
        {
            rect = GetComponent<RectTransform>();
            previewUnit = transform.Find("UpgradeTreeUnit").GetComponent<UpgradeScreenUnit>();
            equipButton = transform.Find("Button").GetComponent<Button>();
            getCardsButton = transform.Find("GetCardsButton").GetComponent<Button>();
            unitName = transform.Find("Name").GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            desc = transform.Find("Description").GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            characterStats = transform.Find("Stats").GetComponent<CharacterStats>();
            topTriangle = transform.Find("ImageTop").gameObject;
            bottomTriangle = transform.Find("ImageBottom").gameObject;
            
            equipButton.onClick.AddListener(OnEquipClick);
            getCardsButton.onClick.AddListener(() => OnGetCardsClicked?.Invoke());
            transform.Find("Shadow").GetComponent<Button>().onClick.AddListener(OnCancelClick);
        }

        public void SetUnit(UpgradeScreenUnit unit, CharacterUpgradeInfo characterUpgradeInfo)
        {
            dataUnit = unit;
            if (unit != null)
            {
                string unitNameCache = unit.unitName;
                // Names starting with Spec end in a 1-based level digit: a name ending in 3 gives
                // level index 2. The digit is then dropped to form the localization and
                // specialization keys.
                if (unit.unitName.StartsWith("Spec"))
                {
                    int unitNum = int.Parse(unitNameCache.Substring(unitNameCache.Length - 1)) - 1;
                    unitNameCache = unitNameCache.Substring(0, unitNameCache.Length - 1);
                    unitName.Text = LocalizationManager.GetLocalizedValue(unitNameCache);
                    desc.Text = LocalizationManager.GetLocalizedValue(unitNameCache + "Desc");
                    SpecializationLevelStats[] stats = characterUpgradeInfo.specializationDescriptionDict[unitNameCache].specLevelStats;
                    int index = 0;
                    // Stat row 0 is blanked, then one row per CharacterStatsType value is filled
                    // from row 1, indexed into that level's stats by enum value.
                    characterStats.SetStatDisable(index++);
                    foreach (CharacterStatsType item in Enum.GetValues(typeof(CharacterStatsType)))
                    {
                        characterStats.SetStat(index++, item, stats[unitNum].stats[(int)item]);
                    }
                }
                else
                {
                    // Other names lose their first six characters before the skillName and
                    // skillDesc prefixes are added.
                    string value = unitNameCache.Substring(6);
                    unitName.Text = LocalizationManager.GetLocalizedValue("skillName" + value);
                    desc.Text = LocalizationManager.GetLocalizedValue("skillDesc" + value);
                    //Skill Stats part
                    var skillStats = SkillInfo.GetStatsList(unit.unitName, 0);
                    int index = 0;
                    foreach (var item in skillStats)
                    {
                        characterStats.SetStat(index++, item.Key, item.Value);
                    }
                    for (int i = index; i < 5; i++)
                    {
                        characterStats.SetStatDisable(i);
                    }
                }
                
                // The preview always draws as unlocked, equipped and unselected, whatever the
                // state of the unit it copies.
                previewUnit.SetEquipped(true);
                previewUnit.SetUnlocked(true);
                previewUnit.SetSelected(false);
                previewUnit.SetCustomizationItem(unit, characterUpgradeInfo);

                // A selectable unit gets a clickable Choose button. An unlocked unit shows the
                // same button disabled as Equipped. A locked, unselectable unit hides that button
                // and shows the get-cards button instead.
                bool selected = unit.GetIsSelected();
                bool item_unlocked = unit.GetIsUnlocked();
                bool show_button = selected == false && item_unlocked;
                equipButton.interactable = selected;
                equipButton.gameObject.SetActive(selected || show_button);
                getCardsButton.gameObject.SetActive(item_unlocked == false && selected == false);
                if (selected)
                {
                    equipButton.GetComponentInChildren<Client.UI.ITextMeshProUGUIAdapter>().Text = LocalizationManager.GetLocalizedValue("UpgradeTreeChoose");
                }
                else
                {
                    if (unit.GetIsUnlocked() == false)
                    {
                        // includeInactive is needed because the equip button was just deactivated
                        // above.
                        equipButton.GetComponentInChildren<Client.UI.ITextMeshProUGUIAdapter>(true).Text = LocalizationManager.GetLocalizedValue("UpgradeTreeUnavailable");
                    }
                    else
                    {
                        equipButton.GetComponentInChildren<Client.UI.ITextMeshProUGUIAdapter>().Text = LocalizationManager.GetLocalizedValue("UpgradeTreeEquipped");
                    }
                }
            }
        }

        public void SetPosition(float x, float y)
        {
            rect.anchoredPosition = new Vector2(x, y);
        }

        public void SetTargetPosition(Vector2 pos)
        {
            // A unit below -300 gets the popup above it with the bottom pointer; any other unit
            // gets it below with the top pointer. Example: with popup height 200, unit y -400
            // gives -200 and unit y -100 gives -300.
            if (pos.y < -300)
            {
                pos.y += rect.sizeDelta.y * 0.5f + 100;
                topTriangle.SetActive(false);
                bottomTriangle.SetActive(true);
            }
            else
            {
                pos.y -= rect.sizeDelta.y * 0.5f + 100;
                topTriangle.SetActive(true);
                bottomTriangle.SetActive(false);
            }
            rect.anchoredPosition = pos;
        }

        void OnEquipClick()
        {
            // Unity's bool check also fails for a destroyed unit, so a click aimed at a unit
            // removed by a rebuild is dropped.
            if(dataUnit)
                onClicked?.Invoke(dataUnit);
        }

        void OnCancelClick()
        {
            onCancel?.Invoke();
        }
    }
}
