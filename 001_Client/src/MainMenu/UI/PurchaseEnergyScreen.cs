/*
 * Shows a character's energy-restore screen: fixed cost and advertisement-reward texts, the
 * character's name, icon and silver reward. Purchase, instant-return and advertisement clicks are
 * passed on to subscribers through events. Callers set it up by chaining SetCharacter, SetEnergy,
 * SetReturnTimer and SetReward, each of which returns the same screen. Labels are filled lazily
 * and only once, so setters work whether they run before or after Awake. SetEnergy and the
 * slider's energy-change event both re-run SetButtons, which shows either the purchase option or
 * the instant-return option. The close button and the return timer's expiry both hide the screen.
 */
using Client.Game;
using Client.Lobby;
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class PurchaseEnergyScreen : MenuViewMonoBehaviour
    {
        [SerializeField]
        private EnergySlider energySlider = null;
        [SerializeField]
        private GameObject costLabelObj = null;
        [SerializeField]
        private GameObject advertisementEnergyLabelObj = null;
        [SerializeField]
        private Button purchaseButton = null;
        [SerializeField]
        private Button returnInstantlyButton;
        [SerializeField]
        private Button showAdvertisementButton;
        [SerializeField]
        private Button closeButton = null;
        [SerializeField]
        private ReturnTimer returnTimer = null;
        [SerializeField]
        private GameObject silverRewardLabelObj = null;
        [SerializeField]
        private GameObject charNameLabelObj = null;
        [SerializeField]
        private GameObject rewardRoot = null;
        [SerializeField]
        private GameObject instantlyReturnCostLabelObj = null;
        [SerializeField]
        private GameObject purchaseEnergyOfferObj = null;
        [SerializeField, Header("0 - bigGuy; 1 - specialForce; 2 - scout")]
        private GameObject[] iconObjects = new GameObject[Enum.GetValues(typeof(CharacterType)).Length];

        public event Action OnPurchaseClick;
        public event Action OnReturnInstantlyClick;
        public event Action OnShowAdvertisementClick;

        public CharacterType CharType { get; private set; }

        private ITextMeshProUGUIAdapter silverRewardLabel;
        private ITextMeshProUGUIAdapter charNameLabel;

        public PurchaseEnergyScreen SetCharacter(CharacterType characterType)
        {
            CharType = characterType;
            InitLabels();
            // The localization key is "charName" followed by the enum member's name.
            charNameLabel.Text = LocalizationManager.GetLocalizedValue("charName" + characterType.ToString());

            for (int i = 0; i < iconObjects.Length; i++)
            {
                if (iconObjects[i] == null)
                {
                    continue;
                }
                // Only the icon at the character's index stays active, and every other icon is
                // hidden.
                iconObjects[i].gameObject.SetActive(i == (int)characterType);
            }

            return this;
        }

        public PurchaseEnergyScreen SetEnergy(int energy, DateTime chargedTime)
        {
            energySlider.Init(energy, chargedTime);
            // Button visibility is refreshed here as well as on OnEnergyChanged, so it matches the
            // new energy right after Init.
            SetButtons();
            return this;
        }

        public PurchaseEnergyScreen SetReturnTimer(DateTime returnTime)
        {
            returnTimer.Init(returnTime);
            return this;
        }

        public PurchaseEnergyScreen SetReward(int silver)
        {
            // Calling InitLabels first lets SetReward run before Awake without the label field
            // still being null.
            InitLabels();
            silverRewardLabel.Text = silver.ToString();
            // A reward of zero hides the whole reward block.
            rewardRoot.gameObject.SetActive(silver != 0);
            return this;
        }

        private void Awake()
        {
            InitButtons();
            InitLabels();
            InitTimers();
        }

        private void InitButtons()
        {
            purchaseButton.onClick.AddListener(() => OnPurchaseClick?.Invoke());
            showAdvertisementButton.onClick.AddListener(() => OnShowAdvertisementClick?.Invoke());
            returnInstantlyButton.onClick.AddListener(() => OnReturnInstantlyClick?.Invoke());
            closeButton.onClick.AddListener(Hide);
        }

        private void InitLabels()
        {
            // silverRewardLabel doubles as the done flag: once it is set, the fixed texts are not
            // rewritten and the adapters are not fetched again.
            if (silverRewardLabel != null)
            {
                return;
            }

            costLabelObj.GetComponent<ITextMeshProUGUIAdapter>().Text = CharacterDataDescription.energyRestoreCost.ToString();
            advertisementEnergyLabelObj.GetComponent<ITextMeshProUGUIAdapter>().Text = CharacterDataDescription.advertisementEnergyReward.ToString();
            // Shown with a leading minus, so a cost of 5 reads "-5".
            instantlyReturnCostLabelObj.GetComponent<ITextMeshProUGUIAdapter>().Text = "-" + CharacterDataDescription.instantlyReturnCost.ToString();
            silverRewardLabel = silverRewardLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            charNameLabel = charNameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void InitTimers()
        {
            // When the return time elapses, the screen hides itself the same way the close button
            // does.
            returnTimer.OnTimeElapsed += Hide;
            energySlider.OnEnergyChanged += SetButtons;
        }

        private void SetButtons()
        {
            // Purchase and its offer show while current energy is below instantlyReturnCost. For
            // example, with a cost of 5, energy 3 shows purchase, while energy 5 shows instant
            // return.
            this.purchaseButton.gameObject.SetActive(energySlider.CurrentEnergy < CharacterDataDescription.instantlyReturnCost);
            // Takes the opposite of the purchase button's state, so exactly one of the two buttons
            // is visible after each call.
            this.returnInstantlyButton.gameObject.SetActive(!purchaseButton.gameObject.activeSelf);
            this.purchaseEnergyOfferObj.SetActive(purchaseButton.gameObject.activeSelf);
        }
    }
}
