/*
 * Drives one character card in the main menu through chainable setters and one ApplyConfig pass. A
 * setter stores its value and sets configChanged only when the value differs, so callers chain
 * several setters and end with ApplyConfig, which returns at once if nothing changed. ApplyConfig
 * works out whether the character is received, returning, can be taken or unlocked, and has enough
 * energy. It then shows or hides the buttons, markers, rewards, timer, slider and labels to match.
 * Button clicks go out as parameterless events, and the return timer's elapse forces another pass
 * so the card leaves its returning state.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class CharacterStatus : MonoBehaviour
    {
        [SerializeField] private CharacterType characterType;
        [SerializeField] private MatchResourcesView rewards;
        [SerializeField] private GameObject selectedObjsRoot;
        [SerializeField] private GameObject levelUpMarker;
        [SerializeField] private GameObject levelUpObject;
        [SerializeField] private SkillEquipUpgradeTooltip skillEquipUpgrade;
        [SerializeField] private EnergySlider energySlider;
        [SerializeField] private GameObject canNotUnlockObjRoot;
        [SerializeField] private CharactersStatus.FastTravelLabel[] fastTravelLabels;
        [SerializeField] private GameObject nameBg;

        // labels to set
        [SerializeField] private GameObject levelLabelObj;
        [SerializeField] private GameObject cardsCountLabelObj;
        [SerializeField] private GameObject nameLabelObj;

        // buttons
        [SerializeField] private Button takeRewardButton;
        [SerializeField] private Button returnInstantlyButton;
        [SerializeField] private Button takeCharacterButton;
        [SerializeField] private Button toCustomizationButton;
        [SerializeField] private Button energySliderButton;
        [SerializeField] private Button resetEnergyButon;
        [SerializeField] private Button selectButton;
        [SerializeField] private Button getCharCardsButton;

        // timers
        [SerializeField] private ReturnTimer returnTimer;

        private ITextMeshProUGUIAdapter levelLabel;
        private ITextMeshProUGUIAdapter cardsCountLabel;

        private bool characterReceived;
        private int cardsAmount;

        /// <summary>
        /// Starts at int.MaxValue so that, until SetCardsAmount supplies a real requirement, no
        /// card count reaches it: the take and unlock conditions stay false and the count label
        /// stays hidden.
        /// </summary>
        private int needCardsAmount = int.MaxValue;
        private int partsReward;
        private int anomaliesReward;
        private int energy;
        private DateTime energyChargedTime;
        
        /// <summary>
        /// Set by any setter whose value changed and by the return timer's elapse handler; cleared
        /// at the start of ApplyConfig.
        /// </summary>
        private bool configChanged;
        private bool selected;
        private int level;

        public event Action OnTakeRewardClick;
        public event Action OnReturnInstantlyClick;
        public event Action OnResetEnergyClick;
        public event Action OnSelectClick;
        public event Action OnToCustomizationClick;
        public event Action OnUnlockClick;
        public event Action OnGetCharCardsClick;

        public CharacterStatus SetLevel(int level)
        {
            if(level == this.level)
                return this;

            configChanged = true;
            this.level = level;
            
            return this;
        }

        /// <summary>
        /// Goes straight to the tooltip and leaves configChanged alone, so it takes effect without
        /// ApplyConfig.
        /// </summary>
        public CharacterStatus SetSkillInfo(CharacterUpgradeInfo upgradeInfo, CharacterUpgradeData upgradeData,
            VirtualGoodsInfo vGoodsInfo)
        {
            skillEquipUpgrade.SetSkillInfo(upgradeData.specialization, upgradeInfo, upgradeData, vGoodsInfo);
            return this;
        }

        /// <summary>
        /// A need of zero is ignored, keeping the previous pair; otherwise the pair is stored and
        /// marked dirty when either number differs.
        /// </summary>
        public CharacterStatus SetCardsAmount(int cardsAmount, int needCardsAmount)
        {
            if (needCardsAmount == 0)
                return this;
                
            if(cardsAmount == this.cardsAmount && needCardsAmount == this.needCardsAmount)
                return this;

            this.cardsAmount = cardsAmount;
            this.needCardsAmount = needCardsAmount;
            configChanged = true;
            
            return this;
        }

        public CharacterStatus SetCharacterReceived(bool received)
        {
            if (characterReceived == received)
                return this;

            configChanged = true;
            characterReceived = received;
            return this;
        }

        /// <summary>
        /// Always marks the config dirty, since the timer is restarted with the new time and time
        /// left must be read again.
        /// </summary>
        public CharacterStatus SetReturnTime(DateTime time)
        {
            returnTimer.Set(time);
            configChanged = true;
            return this;
        }

        /// <summary>
        /// Both values are compared, so a new charge time with the same energy still counts as a
        /// change.
        /// </summary>
        public CharacterStatus SetEnergy(int energy, DateTime chargedTime)
        {
            if (this.energy == energy && this.energyChargedTime == chargedTime)
                return this;

            configChanged = true;
            this.energy = energy;
            this.energyChargedTime = chargedTime;
            return this;
        }

        public CharacterStatus SetPartsAmount(int amount)
        {
            if (partsReward == amount)
                return this;

            configChanged = true;
            this.partsReward = amount;
            return this;
        }

        public CharacterStatus SetAnomaliesAmount(int amount)
        {
            if (anomaliesReward == amount)
                return this;

            configChanged = true;
            this.anomaliesReward = amount;
            return this;
        }

        public CharacterStatus SetSelected(bool selected)
        {
            if (this.selected == selected)
                return this;

            configChanged = true;
            this.selected = selected;
            return this;
        }

        /// <summary>
        /// Conditions are computed once per pass; returning reads the timer's time left at this
        /// moment, so the widgets that depend on it change only when ApplyConfig runs again, such
        /// as from the elapse handler.
        /// </summary>
        public void ApplyConfig()
        {
            if (!configChanged)
                return;

            configChanged = false;

            // Example: parts 0 and anomalies 3 give true; with the character received and no time
            // left, the take-reward button and the rewards view are shown.
            var rewardsClaimed = partsReward != 0 || anomaliesReward != 0;
            var canTakeCharacter = !characterReceived && cardsAmount >= needCardsAmount;
            var canUnlock = characterReceived && cardsAmount >= needCardsAmount;
            var returning = returnTimer.GetTimeLeft() > TimeSpan.Zero;
            // Splits the returning state: with energy at or above the fast travel cost the
            // return-instantly button shows, below it the reset-energy button, never both.
            var hasEnoughEnergy = energy >= CharacterDataDescription.fastTravelCost;

            // Hidden while the need is still the int.MaxValue placeholder or once the character is
            // received.
            cardsCountLabelObj.SetActive(needCardsAmount != int.MaxValue && !characterReceived);
            takeRewardButton.gameObject.SetActive(characterReceived && rewardsClaimed && !returning);
            returnInstantlyButton.gameObject.SetActive(characterReceived && hasEnoughEnergy && returning);
            resetEnergyButon.gameObject.SetActive(characterReceived && !hasEnoughEnergy && returning);
            takeCharacterButton.gameObject.SetActive(canTakeCharacter);
            rewards.gameObject.SetActive(characterReceived && (rewardsClaimed || returning));
            returnTimer.gameObject.SetActive(characterReceived && returning);

            rewards.SetPartsAmount(partsReward);
            rewards.SetAnomaliesAmount(anomaliesReward);

            selectedObjsRoot.SetActive(characterReceived && selected);
            nameBg.SetActive(selected);
            levelUpMarker.SetActive(canUnlock);
            levelUpObject.SetActive(canUnlock);

            energySlider.Set(energy, energyChargedTime);

            // Shown for a selected card whose character is not received and which lacks the cards
            // to take it.
            canNotUnlockObjRoot.SetActive(selected && !characterReceived && !canTakeCharacter);

            for (int i = 0; i < fastTravelLabels.Length; i++)
            {
                fastTravelLabels[i].Set(energy, energyChargedTime);
            }

            // Labels are fetched lazily on the first pass, so this must run before the two text
            // assignments. Example: 3 of 10 cards shows "3/10".
            InitLabels();
            cardsCountLabel.Text = $"{cardsAmount}/{needCardsAmount}";
            levelLabel.Text = level.ToString();
        }

        private void Awake()
        {
            InitButtons();
            InitEvents();
        }

        /// <summary>
        /// levelLabel marks whether all three labels were fetched; the name label is written only
        /// this once, from a localization key built from the character type.
        /// </summary>
        private void InitLabels()
        {
            if (levelLabel != null)
                return;

            levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            cardsCountLabel = cardsCountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            var nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            nameLabel.Text =
                LocalizationManager.GetLocalizedValue($"charName{characterType.ToString()}");
        }

        /// <summary>
        /// The energy slider button and the reset-energy button both raise OnResetEnergyClick, and
        /// the take-character button raises OnUnlockClick.
        /// </summary>
        private void InitButtons()
        {
            takeRewardButton.onClick.AddListener(() => { OnTakeRewardClick?.Invoke(); });
            returnInstantlyButton.onClick.AddListener(() => { OnReturnInstantlyClick?.Invoke(); });
            takeCharacterButton.onClick.AddListener(() => { OnUnlockClick?.Invoke(); });
            toCustomizationButton.onClick.AddListener(() => { OnToCustomizationClick?.Invoke(); });
            energySliderButton.onClick.AddListener(() => { OnResetEnergyClick?.Invoke(); });
            selectButton.onClick.AddListener(() => { OnSelectClick?.Invoke(); });
            resetEnergyButon.onClick.AddListener(() => { OnResetEnergyClick?.Invoke(); });
            getCharCardsButton.onClick.AddListener(() => { OnGetCharCardsClick?.Invoke(); });
        }

        private void InitEvents()
        {
            // When the return ends, the timer is hidden and configChanged is forced, so
            // ApplyConfig runs even though no setter changed and now reads the time left as zero.
            returnTimer.OnTimeElapsed += () =>
            {
                if (returnTimer.gameObject.activeSelf)
                    returnTimer.gameObject.SetActive(false);
                configChanged = true;
                ApplyConfig();
            };
        }
    }
}
