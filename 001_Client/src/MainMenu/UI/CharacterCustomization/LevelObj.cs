/*
 * Shows a character's level and card progress toward the next level, with a locked state for level
 * 0 or below. SetCharacter must run before SetCards: it runs InitLabels, which assigns the cards
 * label that SetCards writes to. Both methods end by re-checking the level-up highlight, which
 * appears only when the character is unlocked and the progress slider is full.
 */
using System;
using Client.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class LevelObj : MonoBehaviour
    {
        [SerializeField] private GameObject levelLabelObj;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private GameObject cardsLabelObj;
        [SerializeField] private Button trainButton;
        [SerializeField] private GameObject lockedObj;
        [SerializeField] private GameObject[] characterIcons;
        [SerializeField] private Button getCharCardsButton;
        private GameObject levelUpObject;
        private ITextMeshProUGUIAdapter levelLabel;
        private ITextMeshProUGUIAdapter cardsLabel;
        private bool isCharacterUnlocked;

        public event Action OnToTrainClicked;
        public event Action OnGetCardsClicked;

        public void SetCharacter(CharacterType charType, int level)
        {
            InitLabels();
            levelLabel.Text = level.ToString();
            isCharacterUnlocked = level > 0;
            lockedObj.SetActive(!isCharacterUnlocked);
            levelLabelObj.SetActive(isCharacterUnlocked);
            // In the locked state only the icon whose index equals the character type's numeric
            // value is shown. For example, type value 2 shows characterIcons[2] alone. When
            // unlocked, every icon is hidden.
            for (int i = 0; i < characterIcons.Length; i++) { characterIcons[i].SetActive(!isCharacterUnlocked && i == (int) charType); }

            SetLevelUpObj();
        }

        public void SetCards(int cur, int need, bool maxLevel)
        {
            if (maxLevel)
            {
                cardsLabel.Text      = LocalizationManager.GetLocalizedValue("charLevelBlockMaxLevel");
                progressSlider.value = progressSlider.maxValue;
            }
            else
            {
                cardsLabel.Text        = string.Format("{0}/{1}", cur.ToString(), need.ToString());
                // maxValue is set before value because the Slider clamps value to its current
                // range. With cur 5 and need 10 the label reads 5/10 and the bar is half full.
                progressSlider.maxValue = need;
                progressSlider.value    = cur;
            }

            SetLevelUpObj();
        }

        void InitLabels()
        {
            if (levelLabel != null) return;

            levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            cardsLabel = cardsLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void Awake()
        {
            // The level-up highlight is an optional child found by path; when it is absent,
            // SetLevelUpObj does nothing.
            levelUpObject = transform.Find("TrainingButton/Green")?.gameObject;
            trainButton?.onClick.AddListener(() => { OnToTrainClicked?.Invoke(); });
            getCharCardsButton.onClick.AddListener(() => { OnGetCardsClicked?.Invoke(); });
        }

        private void SetLevelUpObj()
        {
            levelUpObject?.SetActive(isCharacterUnlocked && progressSlider.value >= progressSlider.maxValue);
        }
    }
}
