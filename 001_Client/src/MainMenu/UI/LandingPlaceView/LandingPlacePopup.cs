/*
 * A landing-place popup: it shows the place's localized texts and image, the character picker, the
 * resources, the passive skill slots and a booster purchase sub-popup. It raises events for the
 * user's choices and does not act on them itself. The popup's state lives in characterIndex, where
 * -1 means none selected, -2 means locked, and any other value is a CharacterType. SetButtons
 * derives the visible action button from that index and the character data, and a Timer advanced
 * from Update repeats this while the character is not yet ready. A skill slot click remembers its
 * slot number, so that the later buy or equip event from the sub-popup reports that slot.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.MainMenu.UI.CharactersStatus;
using Client.MainMenu.UI.PassiveSkills;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.LandingPlaceView
{
    class LandingPlacePopup : MenuViewMonoBehaviour
    {
        [SerializeField] GameObject nameLabelObj;
        [SerializeField] GameObject accountLevelsLabelObj;
        [SerializeField] GameObject matchModeLabelObj;
        [SerializeField] GameObject descrLabelObj;
        [SerializeField] GameObject notReadyTextObj;
        [SerializeField] ResourcesView resources;
        [SerializeField] CharacterSelect characterSelect;
        [SerializeField] Button fastTravelButton;
        [SerializeField] FastTravelLabel[] fastTravelLabels;
        [SerializeField] Button readyButton;
        [SerializeField] Button restoreEnergyButton;
        [SerializeField] PassiveSkillSetView passiveSkillSet;
        [SerializeField] Image image;
        [SerializeField] PurchaseBoosterPopup purchaseBoosterPopup;
        [SerializeField] Button closePurchaseBooseterPopupButton;
        [SerializeField] Transform[] skillSlotPositions;
        [SerializeField] Button closeButton;

        /// <summary>
        /// The location id is appended to this prefix to load the place image; for example, id 3
        /// gives imagesPath + "3".
        /// </summary>
        const string imagesPath = "UI/LandingPlaceImages/LandingPlace";

        Client.UI.ITextMeshProUGUIAdapter accountLevelsLabel;
        Client.UI.ITextMeshProUGUIAdapter matchModeLabel;
        Client.UI.ITextMeshProUGUIAdapter nameLabel;
        Client.UI.ITextMeshProUGUIAdapter descrLabel;

        /// <summary>
        /// Initialized to DateTime.MaxValue and stopped in Awake. SetButtons starts it while the
        /// character is not ready and stops it once the character is ready, and each tick calls
        /// SetButtons again.
        /// </summary>
        Timer buttonsUpdateTimer = new Timer();

        /// <summary>
        /// Starts empty, so SetButtons treats every index as having no data until SetCharacterData
        /// is called.
        /// </summary>
        CharacterData[] characterData = new CharacterData[0];
        /// <summary>
        /// -1 means none selected, -2 means locked (set by SetLockedState), and 0 or more is the
        /// selected CharacterType value.
        /// </summary>
        int characterIndex = -1;
        /// <summary>
        /// Slot number from the latest skill slot click, passed along with the buy and equip
        /// requests.
        /// </summary>
        int activeSkillSlot;
        int locationId;

        public event Action<int> OnReadyClick;
        public event Action<CharacterType> OnCharacterSelected;
        public event Action<CharacterType> OnFastTravelClick;
        public event SkillSlotAction OnSkillEquipRequest;
        public event SkillSlotAction OnSkillPurchaseRequest;
        public event Action OnCloseClick;
        public event Action<CharacterType> OnRestoreEnergyClick;

        public override void Show()
        {
            base.Show();
            // Moved to the last sibling, so it draws above the other children of the same parent.
            transform.SetAsLastSibling();
        }

        public CharacterType GetCharacterType()
        {
            // With no selection this falls back to SpecialForce.
            if (characterIndex == -1)
                return CharacterType.SpecialForce;

            return (CharacterType)characterIndex;
        }

        internal void SetLockedState()
        {
            // -2 makes the character-click handler ignore clicks, and makes SetButtons hide every
            // action button and show notReadyTextObj.
            characterIndex = -2;
            characterSelect.SetNotAvailable();
            SetButtons();
        }

        internal void UnselectCharacter()
        {
            characterIndex = -1;
            characterSelect.UnselectCharacter();
            SetButtons();
        }

        public void SetCharacterType(CharacterType charType)
        {
            characterIndex = (int)charType;
            characterSelect.SetCharacter(charType);
            SetButtons();
            SetFastTravelLabels();
        }

        public void SetCharacterData(CharacterData[] characterData)
        {
            // This is a reference comparison. The same array instance with changed contents is
            // skipped, while any new array is applied.
            if (this.characterData == characterData)
                return;

            this.characterData = characterData;
            // Buttons are not re-evaluated here. They update on the next selection or timer tick.
            characterSelect.SetCharacterData(characterData);
            SetFastTravelLabels();
        }

        public void SetCharacterReceived(CharacterType type, bool received)
        {
            characterSelect.SetCharacterReceived(type, received);
        }

        public void SetLocalionId(int id)
        {
            // The label adapters are looked up on the first call and cached.
            InitLabels();

            locationId = id;

            // Localization keys are the id followed by a suffix; for example, id 2 gives
            // "2LandingPlaceLevels".
            accountLevelsLabel.Text = LocalizationManager.GetLocalizedValue(locationId + "LandingPlaceLevels");
            matchModeLabel.Text = LocalizationManager.GetLocalizedValue(locationId + "LandingPlaceMode");
            nameLabel.Text = LocalizationManager.GetLocalizedValue(locationId + "LandingPlaceName");
            descrLabel.Text = LocalizationManager.GetLocalizedValue(locationId + "LandingPlaceDescr");

            image.sprite = Resources.Load<Sprite>(imagesPath + locationId);
        }

        public int GetLocationId()
        {
            return locationId;
        }

        public void SetPartsResource(int curAmount, int maxAmount, int restorationSpeed, DateTime updTime)
        {
            resources.SetPartsResource(curAmount, maxAmount, restorationSpeed, updTime);
        }

        public void SetAnomaliesResource(int curAmount, int maxAmount, int restorationSpeed, DateTime updTime)
        {
            resources.SetAnomaliesResource(curAmount, maxAmount, restorationSpeed, updTime);
        }

        /// <summary>
        /// Returns whatever the skill set view reports.
        /// </summary>
        public bool SetPassiveSkillSet(SkillSet skillSet)
        {
            return passiveSkillSet.SetSkillSet(skillSet);
        }

        void InitLabels()
        {
            if (accountLevelsLabel != null)
                return;

            accountLevelsLabel = accountLevelsLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            matchModeLabel = matchModeLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            nameLabel = nameLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            descrLabel = descrLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
        }

        void Awake()
        {
            // Stopped right after Init, so it does not tick until SetButtons starts it.
            buttonsUpdateTimer.Init(DateTime.MaxValue);
            buttonsUpdateTimer.Stop();

            InitEvents();
        }

        void InitEvents()
        {
            readyButton.onClick.AddListener(() =>
            {
                if (OnReadyClick != null)
                    OnReadyClick(locationId);
            });

            fastTravelButton.onClick.AddListener(() =>
            {
                if (OnFastTravelClick != null)
                    OnFastTravelClick((CharacterType)characterIndex);
            });

            closeButton.onClick.AddListener(() =>
            {
                if (OnCloseClick != null)
                    OnCloseClick();
            });

            restoreEnergyButton.onClick.AddListener(() =>
            {
                if (OnRestoreEnergyClick != null)
                    OnRestoreEnergyClick((CharacterType)characterIndex);
            });

            characterSelect.OnCharacterClick += (charType) =>
            {
                // Clicks do nothing while the popup is locked.
                if (characterIndex == -2)
                    return;

                // Only unlocked characters can be selected. Clicking a locked one raises no event.
                if (characterSelect.GetCharacterUnlocked(charType))
                {
                    // The selection is applied before the event fires, so handlers already see the
                    // new GetCharacterType and the updated buttons.
                    SetCharacterType(charType);
                    if (OnCharacterSelected != null)
                        OnCharacterSelected(charType);
                }
            };

            passiveSkillSet.OnSlotClick += (skill, slotNum) =>
            {
                // Stored before the sub-popup opens, so that its later buy and equip clicks report
                // this slot.
                activeSkillSlot = slotNum;

                ShowPurchaseBoosterPopup(skill, slotNum);
            };

            closePurchaseBooseterPopupButton.onClick.AddListener(HidePurchaseBoosterPopup);

            purchaseBoosterPopup.OnBuyClick += (skill) =>
            {
                if (OnSkillPurchaseRequest != null)
                    OnSkillPurchaseRequest(skill, activeSkillSlot);
            };

            purchaseBoosterPopup.OnEquipClick += (skill) =>
            {
                if (OnSkillEquipRequest != null)
                    OnSkillEquipRequest(skill, activeSkillSlot);
            };

            // Each tick re-evaluates readiness and energy against the current time.
            buttonsUpdateTimer.OnTick += SetButtons;
        }

        void SetButtons()
        {
            bool locked = characterIndex == -2;
            // True only when characterData has an entry at the index, so -1 and -2 are always
            // false.
            bool charReceived = characterIndex >= 0 && characterIndex < characterData.Length;
            // The character is ready once its moveFinishTime has passed in UTC.
            bool characterIsReady = charReceived && characterData[characterIndex].moveFinishTime <= DateTime.UtcNow;
            // Fast travel is offered only while the character is still moving and has at least
            // fastTravelCost energy. For example, with a cost of 10, energy 10 gives true and
            // energy 9 gives false.
            bool enoughEnergyForTravel = charReceived && !characterIsReady &&
                !(characterData[characterIndex].GetEnergyAtThisMoment() < Client.Lobby.CharacterDataDescription.fastTravelCost);

            // At most one of the three buttons is visible. Ready shows when the character has
            // arrived, fast travel when it is moving with enough energy, and restore energy when
            // it is moving without enough. None shows when the popup is locked or there is no
            // data.
            readyButton.gameObject.SetActive(!locked && charReceived && characterIsReady);
            fastTravelButton.gameObject.SetActive(!locked && charReceived && enoughEnergyForTravel);
            restoreEnergyButton.gameObject.SetActive(
                !locked && charReceived && !characterIsReady && !enoughEnergyForTravel);
            notReadyTextObj.SetActive(locked);

            // characterIsReady is also false when there is no matching data or the popup is
            // locked, so the timer keeps running in those states as well.
            if (characterIsReady)
            {
                buttonsUpdateTimer.Stop();
            }
            else
            {
                buttonsUpdateTimer.Start();
            }
        }

        internal void SetSkillSetTutorialFrame(bool enabled)
        {
            passiveSkillSet.SetTutorialFrameOn(enabled);
        }

        void ShowPurchaseBoosterPopup(Skill skill, int slotNum)
        {
            // Only the x coordinate follows the clicked slot. A slot number outside the array
            // leaves the popup where it was.
            if (skillSlotPositions != null && slotNum > -1 && slotNum < skillSlotPositions.Length)
            {
                Vector3 pos = purchaseBoosterPopup.transform.position;
                pos.x = skillSlotPositions[slotNum].position.x;
                purchaseBoosterPopup.transform.position = pos;
            }

            purchaseBoosterPopup.SetSkill(skill);
            purchaseBoosterPopup.Show();
            // The close button is shown and hidden together with the sub-popup.
            closePurchaseBooseterPopupButton.gameObject.SetActive(true);
        }

        void HidePurchaseBoosterPopup()
        {
            purchaseBoosterPopup.Hide();
            closePurchaseBooseterPopupButton.gameObject.SetActive(false);
        }

        void SetFastTravelLabels()
        {
            // Returns early when there is no selection, the popup is locked, or there is no data
            // entry for the index.
            if (characterIndex < 0 || this.characterData == null
                || this.characterData.Length <= characterIndex || this.characterData[characterIndex] == null)
                return;

            for (int i = 0; i < fastTravelLabels.Length; i++)
            {
                // Every label gets the same energy value and the same restore time of the selected
                // character.
                fastTravelLabels[i].Set(this.characterData[characterIndex].GetEnergyAtThisMoment(),
                    this.characterData[characterIndex].GetEnergyRestoredTime());
            }
        }

        void Update()
        {
            // The timer advances only through this call.
            buttonsUpdateTimer.Update();
        }
    }
}
