/*
 * Builds and drives the main-menu header: the settings or return button, the gold and silver shop
 * buttons, the level, VIP and rating blocks, and the two currency counters. The constructor
 * instantiates the header prefab through MenuView and wires each button or block click to a public
 * event or a shop call. It also creates one CashAnimation per currency. Update must be called
 * every frame: it shows the rating glow and tooltip once after the rating goes from locked to
 * unlocked, feeds the local profile's silver and gold into the counters, and turns the shine
 * effect on while any level reward can be claimed.
 */
using System;
using Client.Analytics;
using Client.Lobby;
using Client.Lobby.CharLevel;
using Client.MainMenu.UI.Level;
using Client.MainMenu.UI.Rating;
using Client.MainMenu.UI.VIPItems;
using Client.Network;
using Client.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    class HeadView : MenuView
    {
        public event Action OnSettingsClick;
        public event Action OnRatingBlockClick;
        public event Action OnBackButtonClick;
        public event Action OnLevelBlockClick;
        public event Action OnVIPBlockClick;
        
        private readonly MainMenuManager mainMenuManager;
        private readonly GameObject settingsButtonObject;
        private readonly GameObject returnButtonObject;
        private readonly BlickAnimationPlayer blickAnimationPlayer;
        
        private Animator glowAnimator;
        private PlayerLevelBlock levelBlock;
        private PlayerRatingBlock ratingBlock;
        private ProfileVIPStatusView vipStatusBlock;
        /// <summary>
        /// Glow state shared by RatingAccessed, ResetGlow and Update: 0 is idle, 1 means the rating
        /// was seen locked, and 2 means it was unlocked after being locked; Update acts on 2 and
        /// then goes back to 0.
        /// </summary>
        private int glowState;
        private GameObject tooltip;
        private CanvasGroup tooltipParentCanvasGroup;
        private readonly CashAnimation silverCashAnimation;
        private readonly CashAnimation goldCashAnimation;

        /// <summary>
        /// Reads true while the lock object is inactive, matching what the setter is given.
        /// </summary>
        public bool RatingAccessed
        {
            get => !ratingBlock.lockObject.activeSelf;
            // Locking sets state 1, while unlocking moves to 2 only from 1, so the glow plays once
            // per change from locked to unlocked. Example: setting false and then true gives 1 and
            // then 2, and the next Update shows the glow; setting true alone leaves the state at
            // 0.
            set
            {
                if (!value)
                    glowState = 1; // for reset
                else if (glowState == 1)
                    glowState = 2; // for update

                ratingBlock.lockObject.SetActive(!value);
            }
        }

        public HeadView(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Head")
        {
            this.mainMenuManager = mainMenuManager;
            
            blickAnimationPlayer = Transform.GetComponentInChildren<BlickAnimationPlayer>();
            blickAnimationPlayer.Reset();

            settingsButtonObject = Transform.Find("Content/IconSettings").gameObject;
            settingsButtonObject.GetComponent<Button>().onClick.AddListener(OnSettingsButtonClick);

            // Both currency icons open the shop on their own category and log an analytics event
            // through ShowShop.
            Transform.Find<Button>("Content/IconGold").onClick.AddListener(() => ShowShop("Gold"));
            Transform.Find<Button>("Content/IconSilver").onClick.AddListener(() => ShowShop("Silver"));
            
            returnButtonObject = Transform.Find("Content/IconReturn").gameObject;
            returnButtonObject.GetComponent<Button>().onClick.AddListener(() => OnBackButtonClick?.Invoke());
            // The return button starts hidden, as in SetStateMain; SetStateBack shows it in place
            // of the settings button.
            returnButtonObject.SetActive(false);

            levelBlock = Transform.FindChildComponent<PlayerLevelBlock>("Content/LevelBlock");
            levelBlock.OnClick += () => OnLevelBlockClick?.Invoke();

            vipStatusBlock = Transform.FindChildComponent<ProfileVIPStatusView>("Content/VIPStatusBlock");
            vipStatusBlock.OnClick += () => OnVIPBlockClick?.Invoke();
            // The VIP block asks the menu manager, through this delegate, whether its tooltip is
            // locked.
            vipStatusBlock.SetCheckTooltipLockFunc(mainMenuManager.GetIsVIPTooltipLocked);

            ratingBlock = Transform.FindChildComponent<PlayerRatingBlock>("Content/RatingBlock");
            // A click on the rating block first clears any pending glow and tooltip, then raises
            // OnRatingBlockClick.
            ratingBlock.OnClick += () =>
            {
                ResetGlow();
                OnRatingBlockClick?.Invoke();
            };

            tooltipParentCanvasGroup = Transform.Find("Content/RatingBlock/TooltipParent").GetComponent<CanvasGroup>();
            tooltip = tooltipParentCanvasGroup.transform.Find("Tooltip").gameObject;
            Animation tooltipAnim = tooltip.GetComponent<Animation>();

            // A click on the lock overlay plays the tooltip animation, but not while it is already
            // playing, so repeated clicks don't restart it.
            ratingBlock.lockObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (!tooltipAnim.isPlaying)
                    tooltipAnim.Play();
            });

            glowAnimator = ratingBlock.transform.Find("Glow").GetComponent<Animator>();

            ITextMeshProUGUIAdapter silverText = Transform.Find<ITextMeshProUGUIAdapter>("Content/SilverText");
            ITextMeshProUGUIAdapter goldText = Transform.Find<ITextMeshProUGUIAdapter>("Content/GoldText");

            // The counters read 0 until CashAnimation.Update takes the first profile value.
            silverText.Text = "0";
            goldText.Text = "0";
            
            silverCashAnimation = new CashAnimation("SilverCashAnimationObject", silverText, mainMenuManager.canvasTransform);
            goldCashAnimation = new CashAnimation("GoldCashAnimationObject", goldText, mainMenuManager.canvasTransform);
        }
        
        public ProfileVIPStatusInfo GetInitedVIPStatusInfo()
        {
            return vipStatusBlock.ProfileStatusInfo;
        }
        
        public void InitVIPStatusBlock(ProfileVIPStatusInfo info)
        { 
            vipStatusBlock.ProfileStatusInfo = info;
        }

        public void ShowVIPActivated(TimeSpan timeSpan) => 
            vipStatusBlock.TryShowVIPActivated(timeSpan);

        public void TryShowLastSkippedVIPTooltip() => 
            vipStatusBlock.TryShowLastSkippedTooltip();
        
        internal void EnableCashAnimation(bool state)
        {
            silverCashAnimation.EnableCashAnimation(state);
            goldCashAnimation.EnableCashAnimation(state);
        }

        internal void ResetGlow()
        {
            glowState = 0;
            tooltip.GetComponent<Animation>().Stop();
            tooltip.GetComponent<CanvasGroup>().alpha = 0;
            glowAnimator.SetBool("Enabled", false);
        }

        internal void Update()
        {
            // The rating tooltip's parent is visible only while the weekly event info window is
            // open, and this is applied again on every frame.
            tooltipParentCanvasGroup.alpha = mainMenuManager.weeklyEventInfoWindow.IsVisible ? 1 : 0;

            // A state of 2 means the rating was just unlocked after being locked: the localized
            // tooltip is shown at full alpha and the glow is turned on once, then the state
            // returns to idle.
            if (glowState > 1)
            {
                glowState = 0;
                tooltip.GetComponent<Animation>().Stop();
                tooltip.GetComponent<CanvasGroup>().alpha = 1;
                tooltip.GetComponentInChildren<ITextMeshProUGUIAdapter>().Text =
                    LocalizationManager.GetLocalizedValue("ratingAvailableTooltip");
                glowAnimator.SetBool("Enabled", true);
            }

            Profile profile = mainMenuManager.lobbyNetwork.LocalProfile;

            silverCashAnimation.Update(profile.silver);
            goldCashAnimation.Update(profile.gold);

            // The shine runs if any level from 1 to MaxLevel inclusive has a claimable reward, and
            // the loop stops at the first one found; if MaxLevel is below 1 the loop never runs
            // and the shine stays off.
            var showBlickAnimation = false;

            int maxLevel = mainMenuManager.lobbyNetwork.LevelsInfo.MaxLevel;
            for (int level = 1; level < maxLevel + 1; level++)
            {
                if (mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.IsRewardAvailable(level))
                {
                    showBlickAnimation = true;
                    break;
                }
            }

            blickAnimationPlayer.enabled = showBlickAnimation;
        }

        public void SetRatingBlock(int playersRankNum, int playersLeagueNum, int score)
        {
            ratingBlock.Set(playersRankNum, playersLeagueNum, score);
        }

        public void SetLevelBlock(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo)
        {
            levelBlock.Set(levelsInfo, profileLevelInfo);
        }
        
        private void OnSettingsButtonClick()
        {
            OnSettingsClick?.Invoke();
        }
        
        private void ShowShop(string category)
        {
            // The analytics event is named after this method, ShowShop, whatever the category is.
            mainMenuManager.ShowShop(category);
            mainMenuManager.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData(nameof(ShowShop)));
        }

        internal void SetStateMain()
        {
            settingsButtonObject.SetActive(true);
            returnButtonObject.SetActive(false);
        }

        internal void SetStateBack()
        {
            settingsButtonObject.SetActive(false);
            returnButtonObject.SetActive(true);
        }

        /// <summary>
        /// Animates one currency counter. The first profile value is shown at once; each later
        /// change shows a floating amount popup and rolls the counter from the old value to the new
        /// one over about 1.5 s. currentCurrency is the value the roll starts from, and
        /// lastCurrency is the latest profile value.
        /// </summary>
        private class CashAnimation
        {
            private readonly ITextMeshProUGUIAdapter currencyText;
            private readonly GameObject cashAnimationObject;
            private readonly ITextMeshProUGUIAdapter cashText;
            private readonly Animation cashAnimation;
            private bool currencyReceived = false;
            private uint currentCurrency = 0;
            private uint lastCurrency = 0;
            private bool cashAnimationEnabled = true;
            /// <summary>
            /// Starts above the 1.5 s window, so nothing animates until a change resets the timer
            /// to 0.
            /// </summary>
            private float cashAnimationTimer = 10;
            
            internal CashAnimation(string name, ITextMeshProUGUIAdapter currencyText, Transform parent)
            {
                this.currencyText = currencyText;
                cashAnimationObject = Resources.Load<GameObject>("Prefabs/UI/MainMenu/" + name);
                cashAnimationObject = UnityEngine.Object.Instantiate(cashAnimationObject, parent);
                cashText = cashAnimationObject.transform.Find<ITextMeshProUGUIAdapter>("Text");
                cashAnimation = cashAnimationObject.GetComponent<Animation>();
                cashAnimationObject.SetActive(false);
            }

            /// <summary>
            /// When switched back on after being off, plays the animation for any change that came
            /// in while off: CashOut for a drop, CashIn for a rise. Switching off hides the popup
            /// without committing the value, so the next switch-on replays the roll from the old
            /// value.
            /// </summary>
            internal void EnableCashAnimation(bool state)
            {
                if (cashAnimationEnabled != state)
                {
                    if (!cashAnimationEnabled)
                    {
                        if (currentCurrency != lastCurrency)
                        {
                            // Moved to the last sibling so the popup draws over the other children
                            // of the canvas.
                            cashAnimationObject.transform.SetAsLastSibling();
                            cashAnimationObject.SetActive(true);
                            cashAnimation.Stop();
                            cashAnimationTimer = 0;
                            if (currentCurrency > lastCurrency)
                                cashAnimation.Play("CashOut");
                            else
                                cashAnimation.Play("CashIn");
                        }
                    }
                    else
                        cashAnimationObject.SetActive(false);

                    cashAnimationEnabled = state;
                }
            }
            
            internal void Update(uint profileCurrency)
            {
                // Only a new profile value starts anything. Because lastCurrency starts at 0, a
                // first value of 0 is not marked as received, and the first non-zero value later
                // still takes the else branch and is shown without animation.
                if (profileCurrency != lastCurrency)
                {
                    if (currencyReceived)
                    {
                        // While animation is off, only lastCurrency moves on, and
                        // EnableCashAnimation(true) later animates the gap. A change during a
                        // running roll restarts it from currentCurrency, the old start value, not
                        // from the value on screen.
                        if (cashAnimationEnabled)
                        {
                            cashAnimationObject.transform.SetAsLastSibling();
                            cashAnimationObject.SetActive(true);
                            cashAnimation.Stop();
                            cashAnimationTimer = 0;
                            // A value below the start plays CashOut; any other value plays CashIn.
                            if (currentCurrency > profileCurrency)
                                cashAnimation.Play("CashOut");
                            else
                                cashAnimation.Play("CashIn");
                        }
                    }
                    else
                    {
                        currentCurrency = profileCurrency;
                        currencyText.Text = profileCurrency.ToString();
                        currencyReceived = true;
                    }
                    lastCurrency = profileCurrency;
                }

                if (cashAnimationEnabled)
                {
                    cashAnimationTimer += Time.deltaTime;
                    // The counter holds for 0.4 s, then moves linearly to lastCurrency over 1 s
                    // and reaches it at 1.4 s, while the popup shows the distance still left.
                    // Example: rolling from 100 to 150, at 0.9 s t is 0.5, so the counter shows
                    // 125 and the popup shows 25.
                    if (cashAnimationTimer < 1.5f)
                    {
                        int currenetValue = (int)currentCurrency;
                        currenetValue = (int)Mathf.Lerp((float)currentCurrency, (float)lastCurrency, Mathf.Clamp01(cashAnimationTimer - 0.4f));
                        int cash = (int)lastCurrency - currenetValue;
                        cashText.Text = Mathf.Abs(cash).ToString();
                        currencyText.Text = currenetValue.ToString();
                    }
                    else
                    {
                        // After 1.5 s the target becomes the new start value and the popup is
                        // hidden; this repeats on every frame until the next change resets the
                        // timer.
                        currentCurrency = lastCurrency;
                        cashAnimationObject.SetActive(false);
                    }
                }
            }
        }
    }
}
