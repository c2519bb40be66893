/*
 * Shows one chest slot's header and buttons, and keeps the remaining cracking time and gold cost
 * on them current. Init stores the slot and fills the labels straight away. Update then refreshes
 * them about once a second while the view is enabled and the slot is not empty. When the cost
 * reaches zero, the timer and gold button are hidden and the free button slides to the horizontal
 * center. Clicks on either button are passed on through the two events, carrying the current slot
 * info.
 */
using Client.Lobby;
using UnityEngine.UI;
using Client.UI;
using System;
using Client.Game;
using System.Collections.Generic;
using UnityEngine;

namespace Client.MainMenu.UI {
    class ChestView : MenuView {
        RectTransform openForGoldObj;                
        RectTransform openForFreeObj;                
        RectTransform lockedObj;                     
        ITextMeshProUGUIAdapter openForGoldLabel;    
        ITextMeshProUGUIAdapter openForFreeLabel;    
        ITextMeshProUGUIAdapter timerLabel;          
        ITextMeshProUGUIAdapter chestNameLabel;      
        CanvasGroup interactiveObjectsGroup;         

        /// <summary>
        /// Holds the starting anchored positions of both buttons so the free button can move back
        /// from the centered spot once a cost appears again.
        /// </summary>
        Dictionary <RectTransform, Vector2> defaultAnchoredPositions = new Dictionary <RectTransform, Vector2> (2);

        bool isNewChest;

        /// <summary>
        /// Информация о ячейке сундуков, 
        /// </summary>
        ChestSlotInfo slotInfo;

        public event Action <ChestSlotInfo> OnOpenForGoldClick;

        public event Action <ChestSlotInfo> OnOpenForFreeClick;

        /// <summary>
        /// Header-only mode is read back from the group's alpha. Setting it also turns off
        /// raycasts, so the hidden buttons cannot be clicked.
        /// </summary>
        public bool HeaderOnly {
            get {
                return interactiveObjectsGroup.alpha == 0;
            }
            set {
                interactiveObjectsGroup.alpha           = value ? 0 : 1;
                interactiveObjectsGroup.blocksRaycasts  = !value;
            }
        }

        public ChestView (Transform parent)
            : base (parent, "Prefabs/UI/MainMenu/ChestView") {
            #region Find UI prefabs
            openForGoldObj  = Transform.FindChildComponent <RectTransform> ("Group/ButtonOpenGold");
            openForFreeObj  = Transform.FindChildComponent <RectTransform> ("Group/ButtonOpenFree");
            lockedObj       = Transform.FindChildComponent <RectTransform> ("Group/TimerBg");

            openForGoldLabel    = Transform.FindChildComponent <ITextMeshProUGUIAdapter> ("Group/ButtonOpenGold/Text");
            openForFreeLabel    = Transform.FindChildComponent <ITextMeshProUGUIAdapter> ("Group/ButtonOpenFree/Text");
            timerLabel          = Transform.FindChildComponent <ITextMeshProUGUIAdapter> ("Group/TimerBg/TimerLabel");
            chestNameLabel      = Transform.FindChildComponent <ITextMeshProUGUIAdapter> ("ChestNameLabel");

            interactiveObjectsGroup = Transform.FindChildComponent <CanvasGroup> ("Group");
            #endregion

            // Must run before any refresh moves a button; otherwise a centered position would be
            // saved as the default.
            defaultAnchoredPositions.Add (openForGoldObj, openForGoldObj.anchoredPosition);
            defaultAnchoredPositions.Add (openForFreeObj, openForFreeObj.anchoredPosition);

            openForGoldObj.GetComponent <Button> ().onClick.AddListener (OnOpenForGoldClicked);
            openForFreeObj.GetComponent <Button> ().onClick.AddListener (OnOpenForFreeClicked);
        }               

        /// <summary>
        /// Call before the view is used. Update and the click handlers read the stored slot, and
        /// Update returns early on an empty slot.
        /// </summary>
        public void Init (ChestSlotInfo slotInfo, bool newChest) {
            this.slotInfo = slotInfo;

            isNewChest = newChest;

            // Refreshes right away so the labels are correct before the first one-second tick.
            // Resetting the accumulator afterwards starts a full interval from now.
            UpdateTimerAndCost ();

            lastUpdateTime = 0;

            SetHeaderName (slotInfo.chest.name);
        }

        public void SetHeaderName (string name) {
            chestNameLabel.Text = LocalizationManager.GetLocalizedValue ("chest_" + name);
        }

        const float updateInterval = 1f;
        float lastUpdateTime;

        public void Update () {
            if (!this.enabled || slotInfo.IsEmpty)
                return;

            // Time accumulates per frame and a refresh happens once it passes one second. At 60
            // fps that is about every 61st frame.
            lastUpdateTime += Time.deltaTime;
            if (lastUpdateTime > updateInterval) {
                UpdateTimerAndCost ();
                lastUpdateTime = 0;
            }
        }

        void UpdateTimerAndCost () {
            // The displayed time never exceeds the chest's cracking time. If GetTimeLeft returns
            // 9000 and crackingTime is 7200, 7200 is used.
            float timeLeft  = slotInfo.GetTimeLeft () > slotInfo.chest.crackingTime ? slotInfo.chest.crackingTime : slotInfo.GetTimeLeft ();
            int cost        = slotInfo.GetCrackingCost ();

            if (cost == 0) {
                lockedObj.gameObject.SetActive (false);
                openForGoldObj.gameObject.SetActive (false);
                openForFreeObj.anchoredPosition = new Vector2 (0, openForFreeObj.anchoredPosition.y); // Центрирование кнопки "Открыть бесплатно"
            }

            // The gold button follows the timer's visibility, so both are shown only while opening
            // costs gold.
            lockedObj.gameObject.SetActive (cost != 0);
            openForGoldObj.gameObject.SetActive (lockedObj.gameObject.activeSelf);

            // With zero cost only x is zeroed, centering the free button while keeping its height.
            // Otherwise it returns to the position saved in the constructor.
            openForFreeObj.anchoredPosition = cost == 0 ? new Vector2 (0, openForFreeObj.anchoredPosition.y) : defaultAnchoredPositions [openForFreeObj];

            if (lockedObj.gameObject.activeSelf) {
                openForGoldLabel.Text = LocalizationManager.GetFormat ("chestOpenNow", cost);

                // Example: 5430 seconds left gives hours = 1, then (5430 - 3600) / 60 = 30.5,
                // which truncates to 30 minutes. Seconds are not shown.
                int hours = (int)(timeLeft / 3600);
                int mins  = (int)((timeLeft - hours * 3600) / 60);

                timerLabel.Text       = LocalizationManager.GetFormat ("chestOpenTimer", hours, mins);
            }

            // A free chest says it can be opened for free. A paid chest reads as starting the
            // opening if it was flagged new in Init, and as opening later if not.
            if (cost == 0) {
                openForFreeLabel.Text = LocalizationManager.GetLocalizedValue ("chestOpenFree");
            }
            else if (isNewChest) { 
                openForFreeLabel.Text = LocalizationManager.GetLocalizedValue ("chestOpeningStart");
            }
            else { 
                openForFreeLabel.Text = LocalizationManager.GetLocalizedValue ("chestOpeningLater");
            }
        }

        /// <summary>
        /// Handlers with no subscribers do nothing. Subscribers get the slot stored by the last
        /// Init.
        /// </summary>
        void OnOpenForGoldClicked () {
            if (OnOpenForGoldClick != null)
                OnOpenForGoldClick (slotInfo);
        }

        void OnOpenForFreeClicked () {
            if (OnOpenForFreeClick != null)
                OnOpenForFreeClick (slotInfo);
        }
    }
}
