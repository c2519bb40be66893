/*
 * Popup for one character's status: portrait, localized name, energy, return timer, anomalies and
 * parts, plus buttons for fast travel, VIP fast travel, energy reset and buying VIP. Awake wires
 * the buttons to events and hooks UpdateButtons to a timer that runs until the character's
 * moveFinishTime. SetCharType fills the view from the local profile's entry for that character.
 * Show brings the popup to the front and recalculates which buttons appear. SetManager has to come
 * first: ApplyCharData does nothing without a manager, and UpdateButtons reads the profile through
 * manager directly.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Network;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharactersStatus
{
    class MatchResourcesResultPopup : MenuViewMonoBehaviour
    {
        [Header("0 - bigGuy")]
        [Header("1 - specialForce")]
        [Header("2 - scout")]
        [Header("3 - bandit (not active)")]
        [SerializeField] private GameObject[] iconObjects = new GameObject[Enum.GetValues(typeof(CharacterType)).Length];
        [SerializeField] private GameObject nameLabelObj;
        [SerializeField] private EnergySlider energySlider;
        [SerializeField] private MatchResourcesView resourcesView;
        [SerializeField] private Button fastTravelButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button resetEnergyButton;
        [SerializeField] private Button fastTravelButtonVIP;
        [SerializeField] private ReturnTimer returnTimer;
        [SerializeField] private GameObject fastTravelCostLabelObj;
        [SerializeField] private Button buyVipButton;
        
        public event Action<CharacterType> OnFastTravelClick;
        public event Action<CharacterType> OnResetEnergyClick;
        public event Action OnCloseClick;

        private ITextMeshProUGUIAdapter nameLabel;
        private CharacterType charType;
        private Timer timerButtonsUpdate = new Timer();
        /// <summary>
        /// Lets the first SetCharType call apply even when its type equals the field's default
        /// value.
        /// </summary>
        private bool charTypeInited = false;

        private MainMenuManager manager;

        public override void Show()
        {
            base.Show();
            transform.SetAsLastSibling();

            fastTravelButton.gameObject.SetActive(false);
            resetEnergyButton.gameObject.SetActive(false);
            
            UpdateButtons();
        }

        public void SetCharType(CharacterType charType)
        {
            // Repeated calls for the same character return early and leave the displayed data
            // unchanged.
            if (charTypeInited && this.charType == charType)
                return;
            charTypeInited = true;
            
            this.charType = charType;
            nameLabel.Text = LocalizationManager.GetLocalizedValue("charName" + charType);

            for (var i = 0; i < iconObjects.Length; i++)
            {
                if (iconObjects[i] == null)
                    continue;
                
                // Only the icon whose index equals the character's enum value stays active.
                iconObjects[i].gameObject.SetActive((int)charType == i);
            }

            ApplyCharData();
        }

        public void SetManager(MainMenuManager manager)
        {
            this.manager = manager;
        }

        public override void Hide()
        {
            base.Hide();
        }

        private void ApplyCharData()
        {
            if (!CheckManager())
                return;
            
            var charData = manager.lobbyNetwork.LocalProfile.characterData;
            // A character without an entry in the profile's array, or with a null entry, leaves
            // the view as it was.
            if (charData.Length <= (int)charType)
                return;

            var data = charData[(int) charType];
            if (data == null)
                return;

            energySlider.Set(data.energy, data.GetEnergyRestoredTime());
            returnTimer.Set(data.moveFinishTime);

            resourcesView.SetAnomaliesAmount(data.anomaliesAmount);
            resourcesView.SetPartsAmount(data.partsAmount);

            // Button visibility follows the time left until the character's move finishes.
            timerButtonsUpdate.Init(data.moveFinishTime);
            UpdateButtons();
        }

        private void Awake()
        {
            InitButtons();
            InitLabels();

            timerButtonsUpdate.OnTick += UpdateButtons;
        }

        private void Update()
        {
            timerButtonsUpdate.Update();
        }

        private void InitButtons()
        {
            fastTravelButton.onClick.AddListener(() => OnFastTravelClick?.Invoke(charType));
            fastTravelButtonVIP.onClick.AddListener(() => OnFastTravelClick?.Invoke(charType));
            resetEnergyButton.onClick.AddListener(() => OnResetEnergyClick?.Invoke(charType));
            closeButton.onClick.AddListener(() => OnCloseClick?.Invoke());
            buyVipButton.onClick.AddListener(() =>
            {
                if (!CheckManager())
                    return;
                manager.ShowShop("VIPItems");
            });
        }

        private void InitLabels()
        {
            if (nameLabel != null)
                return;

            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            // The cost label is set once; a cost of 10, for example, reads "-10".
            fastTravelCostLabelObj.GetComponent<ITextMeshProUGUIAdapter>().Text = "-" + CharacterDataDescription.fastTravelCost;
        }

        private void UpdateButtons()
        {
            var timeLeft = timerButtonsUpdate.GetTimeLeft();
            var profile = manager.lobbyNetwork.LocalProfile;
            var charDataArray = profile.characterData;
            // A character is in travel mode while the move timer still has time left.
            var isTravelMode = timeLeft != TimeSpan.Zero;
            // VIP status counts only with more than 5 seconds remaining, and while it counts, the
            // energy also counts as enough.
            var isVIPstatusActive = profile.vipStatusInfo.IsVIPStatusActive && profile.vipStatusInfo.GetTimeLeft().TotalSeconds > 5;
            var isCharEnergyEnough = isVIPstatusActive || (charDataArray.Length > (int)charType && charDataArray[(int)charType].energy >= CharacterDataDescription.fastTravelCost);
            
            // Example: without VIP, while travelling, with 5 energy against a cost of 10, only the
            // reset and buy VIP buttons show; with VIP, travelling shows only the VIP fast travel
            // button.
            fastTravelButton.gameObject.SetActive(!isVIPstatusActive && isTravelMode && isCharEnergyEnough);
            fastTravelButtonVIP.gameObject.SetActive(isVIPstatusActive && isTravelMode);

            resetEnergyButton.gameObject.SetActive(!isVIPstatusActive && isTravelMode && !isCharEnergyEnough);
            buyVipButton.gameObject.SetActive(!isVIPstatusActive);

            if (!isTravelMode)
            {
                // Outside travel mode the timer is stopped, so it no longer calls UpdateButtons.
                timerButtonsUpdate.Stop();
            }
        }

        private bool CheckManager()
        {
            // All four must be non-null before any profile data is read.
            return manager != null
                   && manager.lobbyNetwork.LocalProfile != null
                   && manager.lobbyNetwork.LocalProfile.characterData != null
                   && manager.lobbyNetwork.LocalProfile.vipStatusInfo != null;
        }
    }
}
