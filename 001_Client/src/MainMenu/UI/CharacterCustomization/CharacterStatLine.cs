/*
 * Fills one stat row with an icon loaded from Resources by stat name, a localized name label and a
 * value text. The value can carry an added amount, or a next value wrapped in a rich-text color
 * tag. Label adapters are fetched lazily by InitLabels, so any setter can be called first.
 * SetStatValWithNext records whether the next value was highlighted, and IsGreen reports that flag
 * back.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class CharacterStatLine : MonoBehaviour
    {
        [SerializeField]
        private GameObject statNameLabelObj;
        [SerializeField]
        private GameObject statValLabelObj;
        [SerializeField]
        private GameObject statValLabelObj2;
        [SerializeField]
        private Image statIcon;
        [SerializeField]
        private string iconsPath = "UI/CharacterStatsIcons/";

        private string statName = string.Empty;
        private ITextMeshProUGUIAdapter statNameLabel;
        private ITextMeshProUGUIAdapter statValLabel;
        private ITextMeshProUGUIAdapter statValLabel2;

        private bool isGreen = false;

        internal void SetStatName(string name)
        {
            if (statName == name) { return; }

            // The sprite path is iconsPath plus the name, and the localization key is
            // "CharacterStat" plus the same name, so both resources must use that exact name.
            statIcon.sprite = Resources.Load<Sprite>(iconsPath + name);
            InitLabels();
            statNameLabel.Text = LocalizationManager.GetLocalizedValue("CharacterStat" + name);
        }

        internal void SetStatVal(float val, float addedValue)
        {
            InitLabels();
            // An addedValue of 0 leaves just the value; otherwise val 10 and added 2 give "10"
            // followed by a colored " + 2".
            statValLabel.Text = val.ToString() + (addedValue == 0 ? "" : " <color=#00ff00> + " + addedValue + "</color>");
        }

        internal void SetStatValWithNext(float val, float nextValue)
        {
            InitLabels();
            statValLabel.Text = val.ToString();
            // Resetting first means any early return or the negative branch leaves IsGreen false.
            isGreen = false;
            // A negative nextValue means there is no next value, so the second label is cleared. A
            // next value equal to val is shown uncolored, and only a differing non-negative value
            // gets the color tag and sets isGreen.
            if (nextValue >= 0)
            {
                if (val == nextValue)
                {
                    statValLabel2.Text = nextValue.ToString();
                    return;
                }

                statValLabel2.Text = "<color=#00ff00>" + nextValue.ToString() + "</color>";
                isGreen = true;
            }
            else
            {
                statValLabel2.Text = "";
            }
        }

        internal void SetEnabled(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        internal bool IsGreen()
        {
            return isGreen;
        }

        private void InitLabels()
        {
            // statNameLabel serves as the initialized flag, and all adapters are fetched together
            // once; statValLabel2 stays null when no second label object is assigned.
            if (statNameLabel != null) { return; }

            statNameLabel = statNameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            statValLabel = statValLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            if (statValLabelObj2 != null)
            {
                statValLabel2 = statValLabelObj2.GetComponent<ITextMeshProUGUIAdapter>();
            }
        }
    }
}
