/*
 * Shows one resource requirement row with an icon, a localized name, "count/requirement" text
 * colored by whether the requirement is met, a slider and a buy button. The slider is filled to
 * count out of requirement, and the buy button appears only when the count falls short.
 * SetResource stores the name, and the click listener added in Start passes that name to OnClick
 * subscribers. Text adapters are fetched lazily on the first SetResource call.
 */
using Client.MainMenu.UI.Craft;
using System;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    class ResourceElement : MonoBehaviour, IResourceElement
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private GameObject textObject;
        [SerializeField]
        private GameObject nameTextObject;
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private Image sliderFillImage;
        [SerializeField]
        private Color notEnoughResourcesColor;
        [SerializeField]
        private Color enoughResourcesColor;
        [SerializeField]
        private GameObject buyButtonObj;
        [SerializeField]
        private Button button;

        private ITextMeshProUGUIAdapter countText;
        private ITextMeshProUGUIAdapter nameText;

        private string resourceName;

        public event Action<string> OnClick;

        public void SetEnabled(bool val)
        {
            gameObject.SetActive(val);
        }

        public void SetResource(string name, int count, int requirement)
        {
            resourceName = name;
            image.sprite = Resources.Load<Sprite>("UI/RewardIcons/" + name);
            InitLabels();
            // For count 3 and requirement 5, reqIsOk is false: the text becomes
            // "<color=#AF4747FF>3</color>/5", the slider shows 3 of 5, the fill uses
            // notEnoughResourcesColor and the buy button is shown.
            bool reqIsOk = count >= requirement;
            string color = reqIsOk ? "#72AF47FF" : "#AF4747FF";
            countText.Text = string.Format("<color={0}>{1}</color>/{2}", color, count.ToString(), requirement.ToString());
            nameText.Text = LocalizationManager.GetLocalizedValue("vGoodName" + name);
            // maxValue is set before value so that Unity's Slider does not clamp count to the
            // previous maximum.
            slider.maxValue = requirement;
            slider.value = count;
            sliderFillImage.color = reqIsOk ? enoughResourcesColor : notEnoughResourcesColor;
            buyButtonObj.SetActive(!reqIsOk);
        }

        private void InitLabels()
        {
            // countText is used as the initialized flag for both adapters.
            if (countText == null)
            {
                countText = textObject.GetComponent<ITextMeshProUGUIAdapter>();
                nameText = nameTextObject.GetComponent<ITextMeshProUGUIAdapter>();
            }
        }

        private void Start()
        {
            // The lambda reads resourceName when clicked, so it reports the most recently set
            // resource, and the null-conditional call does nothing when there are no subscribers.
            button.onClick.AddListener(() => OnClick?.Invoke(resourceName));
        }
    }
}
