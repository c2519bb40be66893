/*
 * Weekly event rewards panel. Init lays out one card per reward tier in a horizontal scroll view,
 * highlights the tier that the player's place earns and works out where to scroll. Show plays the
 * show animation and applies that scroll position. Cards are clones of the content's first child,
 * which stays as the template, and Clear removes every later child before each rebuild.
 * RewardObject binds one card's texts, place header and five item slots and fills them from a
 * TournamentRewardInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.UI;
using Client.Lobby;
using GameClient.UI.MainMenu;
using System;

namespace Client.MainMenu.UI.WeeklyEvent
{
    class Rewards
    {
        private RectTransform contentParent;
        private RewardObject rewardObjPrefab;
        private ScrollRect scrollRect;

        /// <summary>
        /// Card width taken from the template and used with the padding and spacing to place cards
        /// by hand.
        /// </summary>
        private float rewardObjWidth;
        private const float paddingLeft = 27f;
        private const float spacing = 21f;

        private Animation showAnim;
        /// <summary>
        /// Computed by Init and applied only in Show, so Init must run first for the selected tier
        /// to be in view.
        /// </summary>
        private float scrollRectPosition;

        private const string showAnimName = "ShowMenuAlpha";
        private const string hideAnimName = "HideMenuAlpha";

        public Rewards(Transform transform)
        {
            contentParent = transform.FindChildComponent<RectTransform>("ViewPort/Content");
            rewardObjPrefab = new RewardObject(contentParent.GetChild(0));
            rewardObjWidth = ((RectTransform)contentParent.GetChild(0)).sizeDelta.x;
            scrollRect = transform.FindChildComponent<ScrollRect>("ViewPort");
            // The close button hides the panel through the hide animation.
            transform.FindChildComponent<Button>("CloseButton").onClick.AddListener(Hide);

            showAnim = transform.GetComponent<Animation>();
        }

        public void Init(TournamentRewardInfo[] rewards, int playerPlace)
        {
            Clear();
            // Sorts the caller's array in place, ascending by place requirement, so the first
            // qualifying tier is the tightest one the player meets.
            Array.Sort(rewards, (reward1, reward2) => 
            {
                if (reward1.placeRequirement > reward2.placeRequirement)
                    return 1;
                else if (reward1.placeRequirement < reward2.placeRequirement)
                    return -1;
                return 0;
            });
            int i;
            int selectIdx = -1;
            for (i = 0; i < rewards.Length; ++i)
            {
                RewardObject obj = rewardObjPrefab.Clone();
                // Selects the first tier whose requirement is at least the player's place. For
                // example, place 7 with requirements 1, 3, 10 and 50 selects 10 at index 2. A
                // place worse than every requirement selects nothing and leaves selectIdx at -1.
                bool select = playerPlace <= rewards[i].placeRequirement && selectIdx == -1;
                if (select)
                    selectIdx = i;

                obj.SetReward(rewards[i], select, playerPlace);
                // Card i starts at 27 + i * (width + 21); with width 200, card 2 sits at 469.
                obj.SetPositionX(paddingLeft + i * (rewardObjWidth + spacing));
            }

            // After the loop i equals the reward count, so the width covers every card plus the
            // left padding; four cards of width 200 give 27 + 4 * 221 = 911.
            contentParent.sizeDelta = new Vector2(paddingLeft + i * (rewardObjWidth + spacing), contentParent.sizeDelta.y);

            // set scroll position
            float scrollMaxPos = paddingLeft + selectIdx * rewardObjWidth;
            // The target ratio is taken against sizeDelta.x, the content width.
            scrollRectPosition = 1f - scrollMaxPos / contentParent.sizeDelta.x;
            // With the numbers above, selectIdx 2 gives 27 + 2 * 200 = 427 and 1 - 427 / 911 ≈
            // 0.53, which is kept. Values below 0.2 snap to 0 and above 0.8 to 1. With no selected
            // tier selectIdx is -1, so for width 200 the ratio is about 1.19 and snaps to 1.
            if (scrollRectPosition < 0.2f)
                scrollRectPosition = 0f;
            else if (scrollRectPosition > 0.8f)
                scrollRectPosition = 1f;
        }

        public void Show()
        {
            showAnim.Play(showAnimName);
            scrollRect.horizontalNormalizedPosition = scrollRectPosition;
        }

        public void Hide()
        {
            showAnim.Play(hideAnimName);
        }

        private void Clear()
        {
            // Starts at 1 to keep the template child at index 0.
            for (int i = 1; i < contentParent.childCount; ++i)
                UnityEngine.Object.Destroy(contentParent.GetChild(i).gameObject);
        }

        private class RewardObject
        {
            private class ItemObject
            {
                public DownloadableIcon image;
                public ITextMeshProUGUIAdapter text;

                private float amount;

                /// <summary>
                /// Stores the amount and shows it prefixed with x, e.g. 5 shows as x5.
                /// </summary>
                public void SetCounter(float value)
                {
                    amount = value;
                    text.Text = "x" + value;
                }

                public float GetCounterValue()
                {
                    return amount;
                }
            }

            private ItemObject[] itemObjects;
            private ITextMeshProUGUIAdapter placeText;
            private Image selectImage;
            private RectTransform transform;

            private GameObject[] placeObjects;
            private ITextMeshProUGUIAdapter selectText;

            public RewardObject(Transform transform)
            {
                this.transform = (RectTransform)transform;

                placeText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
                selectText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Select/Text");
                selectImage = transform.FindChildComponent<Image>("Select");
                // Exactly five item slots, found by the child names Item0 to Item4.
                itemObjects = new ItemObject[5];
                Transform placeObjParent = transform.Find("HeaderImages");
                placeObjects = new GameObject[placeObjParent.childCount];
                for(int i = 0; i < placeObjects.Length; ++i)
                {
                    placeObjects[i] = placeObjParent.GetChild(i).gameObject;
                }
                for (int i = 0; i < itemObjects.Length; ++i)
                {
                    itemObjects[i] = new ItemObject()
                    {
                        image = transform.FindChildComponent<DownloadableIcon>("Item" + i + "/ImageFill/Image"),
                        text = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Item" + i + "/Text")
                    };
                }
            }

            /// <summary>
            /// Fills slots in order: currencies, other goods, experience, then battle tokens.
            /// Entries with zero quantity are skipped, filling stops once all five slots are used,
            /// and unused slots are hidden. The header image shown is the child whose object name
            /// equals the place requirement, e.g. a child named 10 for requirement 10.
            /// </summary>
            public void SetReward(TournamentRewardInfo reward, bool select, int playerPlace)
            {
                int rewardCount = 0;

                placeText.Text = LocalizationManager.GetFormat("TournamentsTopX", reward.placeRequirement.ToString());
                selectImage.gameObject.SetActive(select);
                if (select)
                {
                    selectText.Text = LocalizationManager.GetFormat("tournamentRewardPlace", playerPlace.ToString());
                }
                // rewardCount is captured by the lambda, so the second call carries on from the
                // slots the first call filled.
                Action<RewardInfo.VirtualGood[]> SetVGoods = 
                    (vGoods) =>
                    {                        
                        for(int vGoodsIdx = 0; vGoodsIdx < vGoods.Length && rewardCount < itemObjects.Length; ++vGoodsIdx)
                        {
                            RewardInfo.VirtualGood vGood = vGoods[vGoodsIdx];
                            if(vGood.quantity != 0)
                            {
                                ItemObject itemObj = itemObjects[rewardCount];
                                itemObj.SetCounter(vGood.quantity);
                                itemObj.image.DownloadIcon("UI/VGoods/" + vGood.name);
                                itemObj.text.Enabled = itemObj.image.Enabled = true;
                                ++rewardCount;
                            }
                        }
                    };
                SetVGoods(reward.reward.currencies);
                SetVGoods(reward.reward.VGoods);
                
                if(reward.reward.experience > 0 && rewardCount < itemObjects.Length)
                {
                    ItemObject itemObj = itemObjects[rewardCount];
                    itemObj.SetCounter(reward.reward.experience);
                    itemObj.image.DownloadIcon("UI/VGoods/Experience");
                    itemObj.text.Enabled = itemObj.image.Enabled = true;
                    ++rewardCount;
                }

                if (reward.reward.battleTokens > 0 && rewardCount < itemObjects.Length)
                {
                    ItemObject itemObj = itemObjects[rewardCount];
                    itemObj.SetCounter(reward.reward.battleTokens);
                    itemObj.image.DownloadIcon("UI/VGoods/BattleToken");
                    itemObj.text.Enabled = itemObj.image.Enabled = true;
                    ++rewardCount;
                }

                for (int i = rewardCount; i < itemObjects.Length; ++i)
                {
                    itemObjects[i].image.Enabled = false;
                    itemObjects[i].text.Enabled = false;
                }

                for(int i = 0; i < placeObjects.Length; ++i)
                {
                    GameObject obj = placeObjects[i];
                    obj.SetActive(obj.name == reward.placeRequirement.ToString());
                }
            }

            public void SetPositionX(float position)
            {
                transform.anchoredPosition = new Vector2(position, transform.anchoredPosition.y);
            }

            /// <summary>
            /// Instantiates the card under the same parent and activates it, so the clone shows
            /// even when the template is inactive.
            /// </summary>
            public RewardObject Clone()
            {
                RectTransform obj = UnityEngine.Object.Instantiate(transform, transform.parent, false) as RectTransform;
                obj.gameObject.SetActive(true);
                return new RewardObject(obj);
            }
        }
    }
}
