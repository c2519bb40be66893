/*
 * Builds a horizontal row of reward slots from a RewardInfo and reveals them one after another.
 * Slot widgets come from a pool seeded with the prefab's first content child and are cloned when
 * the pool runs low. Show schedules the reveal after a short delay. A small state machine in
 * Update then alternates between showing the next slot (ShowSlots) and sliding the content left to
 * the next one (MoveReward). After the last slot it slides to x = 0, enables scrolling and goes
 * Idle. The continue button either fires onContinueButtonClick or speeds up the animation. After a
 * speed-up, UpdateSkipFinished fires the callback on its own.
 */
using Client.Lobby;
using Client.UI;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


using Client.Game;
using Client.Network.Lobby;
using GameClient.UI.MainMenu;

namespace Client.MainMenu.UI {
    class RewardView : MenuView {
        #region UI game objects
        RectTransform contentTransform; // Содержит слоты с наградой
        ScrollRect scrollRect;          // Содержит контент награды

        GameObject continueButtonObj;   // Кнопка, для перехода дальше
        ITextMeshProUGUIAdapter continueButtonLabel;

        RectTransform bgRectTransform;

        CanvasGroup canvasGroup;
        #endregion

        public void SetButtonLabel (string text) {
            continueButtonLabel.Text = text;
        }

        #region Slot layout params
        const float maxWidth    = 1850;   // Максимальная ширина контента
        const float minWidth    = 800;    // Минимальная ширина контента
        const float spacing     = 130f;    // Промежуток между слотами
        const float padding     = 120f;    // Паддинг между бэком и контентом

        float timeToEnable;

        readonly float viewPortWidth;
        #endregion

        public Action onContinueButtonClick; 
        State state;

        /// <summary>
        /// Pooled slots are kept here while inactive. GetElement never pops the last one, because
        /// it serves as the template for clones.
        /// </summary>
        Stack <RewardElement>       rewardElementsPool      = new Stack <RewardElement> ();
        List <RewardElement>        activeRewardElements    = new List <RewardElement> ();

        /// <summary>
        /// Width of one slot, read from the template in the constructor. It sets the content width,
        /// the start offset and each slide step.
        /// </summary>
        float elementWidth  = -1.0f;

        const float contentMovementSpeed    = 10f;   // Скорость перемещения контента во время награды
        const float contentMoveToCenterSpeed= 2f;    // Скорость перемещения контента к центу
        const float moveAnimError           = 2f;    // Отклонение при проверки конца анимации

        float showDelay                     = 0.5f; // Задержка при отображении UI награды

        float animSpeed                     = 1f;   // Скорость анимации награды

        const float rewardsInterval         = 1f;   // Интервал появления награды
        float lastRewardTime                = 0f;

        int nextElementIdx                  = 0;
        float nextElementPosX               = 0f;
        float curContentMovementSpeed       = 0f;
        /// <summary>
        /// Passed to every slot in Init. It makes a character slot count its own quantity toward
        /// the level-up check.
        /// </summary>
        bool isPredictedReward              = false;

        /// <summary>
        /// Set half a second after the last slide ends. UpdateSkipFinished waits for it before
        /// auto-continuing.
        /// </summary>
        float skipFinishedTime              = 0;

        readonly MainMenuManager mainMenuManager;

        readonly AudioSource cardDropAudioSource;

        public enum ButtonType {
            None,
            NextChest,
            Continue,
            ToCustomize
        }

        enum State {
            Idle,
            ShowSlots,
            MoveReward
        }

        public RewardView (MainMenuManager mainMenuManager, Transform parent) 
            : base (parent, "Prefabs/UI/MainMenu/RewardView") {
            this.mainMenuManager        = mainMenuManager;
            cardDropAudioSource         = UnityEngine.Object.Instantiate (
                Resources.Load <GameObject> ("Prefabs/Audio/MainMenu/UI/CardDrop")
            ).GetComponent <AudioSource> ();


            bgRectTransform = (RectTransform)Transform.Find ("ContentBg");
            contentTransform = (RectTransform)bgRectTransform.Find ("ViewPort/Content");
            scrollRect = bgRectTransform.FindChildComponent <ScrollRect> ("ViewPort");

            // The prefab's first content child becomes the pool's seed. Its width becomes
            // elementWidth, and the viewport's width is stored alongside.
            rewardElementsPool.Push (new RewardElement (contentTransform.GetChild (0), mainMenuManager.lobbyNetwork));
            elementWidth    = rewardElementsPool.Peek ().transform.sizeDelta.x;
            RectTransform clipViewPort  = contentTransform.parent.gameObject.transform as RectTransform;
            viewPortWidth   = clipViewPort.rect.width;

            canvasGroup         = Transform.GetComponent <CanvasGroup> ();

            continueButtonObj   = Transform.Find ("ContinueButton").gameObject;
            continueButtonLabel = continueButtonObj.FindChildComponent <ITextMeshProUGUIAdapter> ("Text");
            // Continue works only once the view is idle with every slot shown. At any other time
            // the click speeds the animation up through Skip.
            continueButtonObj.GetComponent <Button> ().onClick.AddListener (() => {
                if (state == State.Idle && nextElementIdx == activeRewardElements.Count) {
                    if (onContinueButtonClick != null)
                        onContinueButtonClick ();
                } else
                    Skip ();
            }
            );
        }       

        /// <summary>
        /// Построить UI слоты с наградами
        /// </summary>
        /// <param name="reward">Информация о награде</param>
        public void Init (RewardInfo reward, bool predictedReward) {
            if (reward == null) {
                Debug.LogWarning ("Reward == null!");
                return;
            }

            isPredictedReward = predictedReward;

            // Returns all slots from a previous Init to the pool before new ones are placed, so
            // elementNum starts at 0 and positions start at the left edge.
            Clear ();

            float contentWidth  = 0f;   // Круммарная ширина контента 
            int elementNum      = 0;    // Кол-во элементов в контенте

            #region Generate Slots
            // Slots are laid out in this order: currencies, virtual goods, experience, then battle
            // tokens. Goods with zero or negative quantity, and zero experience or tokens, get no
            // slot.
            if (reward.currencies != null)
                for (int i = 0; i < reward.currencies.Length; ++i)
                    PlaceReward (reward.currencies [i], ref elementNum, ref contentWidth);
            if (reward.VGoods != null)
                for (int i = 0; i < reward.VGoods.Length; ++i) {
                    if (reward.VGoods [i].quantity <= 0)
                        continue;
                    PlaceReward (reward.VGoods [i], ref elementNum, ref contentWidth);
                }
            if (reward.experience > 0)
                PlaceReward ("Experience", reward.experience, ref elementNum, ref contentWidth);
            if (reward.battleTokens > 0)
                PlaceReward ("BattleToken", reward.battleTokens, ref elementNum, ref contentWidth);
            #endregion

            // Scrolling stays off while the content moves under code control. ProcessMoveSlots
            // turns it back on after the last slot.
            scrollRect.enabled = false;

            contentTransform.sizeDelta = new Vector2 (contentWidth, contentTransform.sizeDelta.y);
            // Example: three slots 200 wide with spacing 130 give positions 100, 430 and 760 and a
            // content width of 860. The content starts at x = (860 - 200) / 2 = 330.
            contentTransform.anchoredPosition = new Vector2 ((contentWidth - elementWidth) * 0.5f, contentTransform.anchoredPosition.y);

            Mathf.Clamp (contentWidth + padding * 2, minWidth, maxWidth);
        }                

        public override void Show () {
            // The view does not become visible here. UpdateShowDelay does that once showDelay has
            // passed. Resetting the speed to 1 clears any earlier Skip.
            timeToEnable = Time.time + showDelay;
            SetAnimSpeed (1f);
            enabled = true;
        }

        public override void Hide () {
            base.Hide ();

            // Returning to Idle stops the reveal loop in Update. The quest chest view is hidden
            // along with this view.
            state = State.Idle;
            mainMenuManager.questChestView.Hide ();
        }       

        public void Update () {
            UpdateShowDelay ();          
            switch (state) {
                // This case lasts one frame. It plays the drop sound, starts the next slot's show
                // animation, picks the next slide target, then hands over to MoveReward.
                case State.ShowSlots:
                    cardDropAudioSource.Play ();
                    activeRewardElements [nextElementIdx++].Show ();
                    SetNextElementPos ();
                    lastRewardTime = 0f;
                    state = State.MoveReward;
                    break;
                case State.MoveReward:
                    lastRewardTime += Time.deltaTime;
                    // Sliding waits until one interval has passed, scaled by animSpeed (1 s
                    // normally, about 0.33 s after Skip), and until no animation is playing.
                    if (lastRewardTime * animSpeed > rewardsInterval && !anim.isPlaying)
                        ProcessMoveSlots ();
                    break;
                case State.Idle:
                    break;
            }

            UpdateSkipFinished ();
        }

        public void Skip () {
            // Triple speed applies to the slots' show animation, the wait between slots and the
            // sliding. The value 3 also tells UpdateSkipFinished that a skip is in progress.
            SetAnimSpeed (3f);
        }

        void UpdateShowDelay () {
            // blocksRaycasts doubles as the already-shown flag. This block therefore runs once per
            // Show, after the delay, provided the base Hide cleared raycasts.
            if (!enabled || canvasGroup.blocksRaycasts || Time.time < timeToEnable)
                return;

            Transform.localScale    = Vector3.one;
            canvasGroup.alpha       = 1;
            canvasGroup.blocksRaycasts = true;

            nextElementIdx          = 0;

            // With no slots the state stays Idle and the index stays 0 = Count, so the continue
            // button fires its callback at once.
            if (activeRewardElements.Count == 0) {
                return;
            }

            state = State.ShowSlots;           
        }        

        void UpdateSkipFinished () {
            // Runs only after Skip has changed animSpeed. It fires the callback once, after all
            // slots are revealed and the half-second pause is over, then resets the speed to 1.
            if (animSpeed == 1f)
                return;

            if (state == State.Idle && nextElementIdx == activeRewardElements.Count && Time.time > skipFinishedTime) {
                if (onContinueButtonClick != null)
                    onContinueButtonClick ();
                animSpeed = 1f;
            }
        }

        void SetNextElementPos () {
            if (nextElementIdx < activeRewardElements.Count) {
                RewardElement nextSlot      = activeRewardElements [nextElementIdx - 1];
                // Each step moves the content left by one slot plus spacing. In the Init example
                // 330 becomes 330 - 200 - 130 = 0.
                nextElementPosX             = contentTransform.anchoredPosition.x - elementWidth - spacing;
                curContentMovementSpeed     = contentMovementSpeed;
                
            }
            else {
                // After the last slot the target is x = 0, reached at a slower speed.
                curContentMovementSpeed = contentMoveToCenterSpeed;
                nextElementPosX         = 0f;
            }
        }

        void PlaceReward (RewardInfo.VirtualGood product, ref int elementNum, ref float totalContentWidth) {
            PlaceReward (product.name, (int)product.quantity, ref elementNum, ref totalContentWidth);
        }

        void PlaceReward (string name, int quantity, ref int elementNum, ref float totalContentWidth) {
            RewardElement element   = GetElement ();
            totalContentWidth       += elementWidth + spacing;
            float offset            = element.transform.rect.width * 0.5f;
            // The n-th slot's center is half a width plus n steps of width + spacing. With width
            // 200 that gives 100, 430, 760.
            float posX              = offset + (element.transform.rect.width + spacing) * elementNum++;

            // The final width runs to the right edge of the last slot placed, so after the loop it
            // covers every slot.
            totalContentWidth = posX + offset;

            element.Init (name, quantity, posX, isPredictedReward);
        }

        void ProcessMoveSlots () {
            // Each frame moves a fraction dt × speed × animSpeed of the remaining distance. At 60
            // fps, speed 10 and animSpeed 1 that is about 16%, so the motion eases out.
            float posX = Mathf.Lerp (contentTransform.anchoredPosition.x, nextElementPosX, Time.deltaTime * curContentMovementSpeed * animSpeed);               

            contentTransform.anchoredPosition = new Vector2 (posX, contentTransform.anchoredPosition.y);            
            
            // The slide counts as finished within 2 units of the target, since easing would
            // otherwise keep approaching without landing on it.
            if (Mathf.Abs (posX - nextElementPosX) < moveAnimError) {
                if (nextElementIdx < activeRewardElements.Count) {
                    state = State.ShowSlots;
                }
                else {
                    state = State.Idle;
                    scrollRect.enabled = true;
                    skipFinishedTime = Time.time + 0.5f;
                }
            }
        }

        RewardElement GetElement () {
            // With more than one pooled slot, one is popped. Otherwise the remaining slot is
            // cloned and stays in the pool.
            if (rewardElementsPool.Count > 1)
                activeRewardElements.Add (rewardElementsPool.Pop ());
            else {
                RewardElement newElement = (RewardElement)rewardElementsPool.Peek ().Clone ();
                activeRewardElements.Add (newElement);
            }

            // Each slot handed out is activated and takes the current speed, so slots created
            // after a Skip match it.
            activeRewardElements [activeRewardElements.Count - 1].Enabled = true;
            activeRewardElements [activeRewardElements.Count - 1].SetAnimSpeed (animSpeed);

            return activeRewardElements [activeRewardElements.Count - 1];
        }

        void Clear () {
            // Disabling a slot sets its alpha to 0 before it goes back to the pool.
            foreach (RewardElement slot in activeRewardElements) {
                slot.Enabled = false;
                rewardElementsPool.Push (slot);
            }

            activeRewardElements.Clear ();
        }

        void SetAnimSpeed (float speed) {
            animSpeed = speed;
            // Only active slots are updated. Pooled ones pick up the speed in GetElement.
            for(int i = 0; i < activeRewardElements.Count; ++i) {
                activeRewardElements [i].SetAnimSpeed (speed);
            }
        }

        /// <summary>
        /// Wraps one slot instance: its labels, icon, show animation and character card progress
        /// widgets.
        /// </summary>
        class RewardElement : ICloneable {
            ILobbyNetwork lobby;

            GameObject gameObject;
            public readonly RectTransform transform;           

            ITextMeshProUGUIAdapter headerLabel;
            ITextMeshProUGUIAdapter descrLabel;
            ITextMeshProUGUIAdapter countLabel;

            GameObject charactersRoot;
            Slider cardProgressSlider;
            GameObject[] characterCardObjs;
            GameObject levelUpObj;
            GameObject maxLevelObj;

            Animation anim;
            CanvasGroup canvasGroup;

            DownloadableIcon vGoodImg;

            const string showAnimName       = "ShowRewardSlot";
            const string rewardIconsPath    = "UI/RewardIcons/";

            public bool Enabled {
                get {
                    return gameObject.activeSelf;
                }
                // Disabling also zeroes the alpha, so a reused slot starts invisible until its
                // show animation plays.
                set {
                    gameObject.SetActive (value);
                    if (!value)                    
                        canvasGroup.alpha = 0f;                                   
                }
            }

            public RewardElement (Transform root, ILobbyNetwork lobby) {
                this.lobby          = lobby;
                gameObject          = root.gameObject;

                headerLabel         = root.FindChildComponent <ITextMeshProUGUIAdapter> ("Mask/HeadText");
                descrLabel          = root.FindChildComponent <ITextMeshProUGUIAdapter> ("DescrGroup/DescriptionText");
                countLabel          = root.FindChildComponent <ITextMeshProUGUIAdapter> ("CountText");
                vGoodImg            = root.FindChildComponent <DownloadableIcon> ("Mask/VGoodImgFill/Image");

                transform           = (RectTransform)gameObject.transform;
                // Left-middle anchors make anchoredPosition.x measure from the content's left
                // edge, which is what PlaceReward's positions assume.
                transform.anchorMin = transform.anchorMax = new Vector2 (0.0f, 0.5f);

                anim                = root.GetComponent <Animation> ();
                canvasGroup         = root.GetComponent <CanvasGroup> ();


                Enum.GetValues (typeof (CharacterType));
                charactersRoot      = root.Find ("DescrGroup/Characters").gameObject;
                cardProgressSlider  = charactersRoot.FindChildComponent <Slider> ("ObjToEnableByRootAnim/CardsProgressSlider");
                characterCardObjs   = new GameObject[3];

                // Three character card objects, Character0 to Character2, are looked up. Init
                // activates the one matching the reward's character index.
                for (int i = 0; i < characterCardObjs.Length; ++i) {
                    characterCardObjs [i] =
                        charactersRoot.transform.Find ("ObjToEnableByRootAnim/Characters/Character" + i).gameObject;
                }

                levelUpObj          = charactersRoot.transform.Find ("ObjToEnableByRootAnim/LevelUp")  .gameObject;
                maxLevelObj         = charactersRoot.transform.Find ("ObjToEnableByRootAnim/MaxLevel") .gameObject;
            }

            public void SetAnimSpeed (float speed) {
                anim [showAnimName].speed = speed;
            }

            public void Show () {
                anim.Play (showAnimName);
            }

            public void Init (string rewardName, int rewardCount, float targetPosX, bool predictedReward) {
                #region Texts
                headerLabel.Text = LocalizationManager.GetLocalizedValue ("vGoodName" + rewardName);
                descrLabel.Text = LocalizationManager.GetLocalizedValue ("vGoodDescr" + rewardName);
                // Quantities of 0 or 1 show no count. A quantity of 5 shows "x5".
                countLabel.Text = rewardCount < 2 ? string.Empty : "x" + rewardCount.ToString ();
                vGoodImg.DownloadIcon (rewardIconsPath + rewardName);
                #endregion

                transform.anchoredPosition = new Vector2 (targetPosX, transform.anchoredPosition.y);

                // Only rewards whose name starts with "Character" show card progress. For any
                // other reward the section is hidden and the method stops.
                bool charactersRootActive   = rewardName.StartsWith ("Character");
                charactersRoot.gameObject.SetActive (charactersRootActive);
                if (!charactersRootActive)
                    return;                
                
                // The character index is the numeric value of the name's last character. For
                // example, "Character2" gives 2.
                int characterType           = (int)Char.GetNumericValue (rewardName [rewardName.Length - 1]);
                CharacterType card          = (CharacterType)characterType;

                int cardLevel               = lobby.LocalProfile.CharactersUpgradeData.GetCharacterData (card).unlockedItems.Count;
                VirtualGoodInfo vGoodInfo   = lobby.VirtualGoodsInfo.GetVirtualGoodInfo ("Character" + characterType); // Информация карты               
                List<int> characterLevels   = lobby.CharacterUpgradeInfo.characterLevelMap[card].requirements;

                // The card level is the count of unlocked items and indexes the requirement list.
                // If the list has no entry at that index, the card is at max level with cost 0.
                bool isMaxCardLevel         = characterLevels.Count <= cardLevel;
                int levelUpCost             = isMaxCardLevel ? 0 : characterLevels [cardLevel];
                int cardPossessionAmount    = lobby.VirtualGoodsInfo.GetVirtualGoodInfo (rewardName).possessionAmount;

                // When the reward is predicted, its quantity is added to the possessed amount
                // before the level-up check.
                if (predictedReward)
                    cardPossessionAmount += rewardCount;

                // Example: requirements [10, 20, 50] with one unlocked item give a cost of 20.
                // With 15 possessed plus a predicted 5, 20 >= 20 sets levelUp.
                bool levelUp                = !isMaxCardLevel && cardPossessionAmount >= levelUpCost;

                #region Cards progress objs init
                cardProgressSlider.maxValue = levelUpCost;
                cardProgressSlider.value    = cardPossessionAmount;
                cardProgressSlider.gameObject.SetActive (charactersRootActive);

                levelUpObj.SetActive    (levelUp);
                maxLevelObj.SetActive   (isMaxCardLevel); 

                for (int i = 0; i < characterCardObjs.Length; ++i) {
                    characterCardObjs [i].SetActive (charactersRootActive && i == characterType);
                }
                #endregion
            }

            /// <summary>
            /// Copies the slot's GameObject under the same parent. The false argument keeps local
            /// layout values rather than world position. A fresh wrapper is built around the copy.
            /// </summary>
            public object Clone () {
                GameObject newRewardElement = UnityEngine.Object.Instantiate (gameObject);
                newRewardElement.transform.SetParent (gameObject.transform.parent, false);

                return new RewardElement (newRewardElement.transform, lobby);
            }
        }
    }
}
