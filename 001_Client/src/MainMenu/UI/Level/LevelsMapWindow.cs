/*
 * Builds a scrolling map with one card per player level, showing each level's reward and its
 * state. Init clones the hidden template once per level, reusing cards on later calls, and has
 * each card set its text and state from the profile. Each card's button raises
 * OnGetLevelRewardClick with its level number. Show then scrolls horizontally to TargetLevel, or
 * to a fallback level. Init must run before Show, because Show reads the profile level info that
 * Init stores.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Client.Lobby;
using Client.Lobby.CharLevel;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Map of the player levels with each level's reward: a reward that is due can be taken, the
    /// ones of passed levels show as taken and the ones ahead as locked. It opens at the target
    /// level, or at the first reward due.
    /// </summary>
    class LevelsMapWindow : MenuView
    {
        /// <summary>
        /// The inactive source object for every card; it stays hidden itself.
        /// </summary>
        private readonly GameObject template;
        private readonly ScrollRect scrollRect;
        /// <summary>
        /// cards[i] belongs to level i + 1. The list only grows, and extra cards are hidden instead
        /// of removed.
        /// </summary>
        private readonly List<LevelCard> cards = new List<LevelCard>();
        /// <summary>
        /// Stored by Init for Show to pick the fallback scroll level.
        /// </summary>
        private ProfileLevelInfo profileLevelInfo;

        public event Action<int> OnGetLevelRewardClick;

        /// <summary>
        /// The profile level version the map was built for; -1 before the first build.
        /// </summary>
        public float ProfileLevelVersion { get; private set; } = -1;

        /// <summary>
        /// Level to open the map at; -1 for the first reward due, or else the player's level.
        /// </summary>
        public int TargetLevel { get; set; } = -1;

        public LevelsMapWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/LevelsMap")
        {
            scrollRect = Transform.Find<ScrollRect>("ScrollView");
            template = scrollRect.transform.Find("Viewport/Content/Level").gameObject;
            // Deactivated so the template never shows as a card. Each card is switched on in
            // LevelCard.Set.
            template.SetActive(false);
        }

        public void Init(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo, VirtualGoodsInfo vGoodsInfo)
        {
            this.profileLevelInfo = profileLevelInfo;
            // The version of the data the cards now reflect, exposed for reading.
            ProfileLevelVersion = profileLevelInfo.version;

            for (int level = 1; level <= levelsInfo.MaxLevel; level++)
            {
                // A card is created only when none exists for this level yet. Calling Init again
                // with the same MaxLevel reuses every card and only refreshes it.
                if (cards.Count < level)
                {
                    var card = new LevelCard(UnityEngine.Object.Instantiate(template, template.transform.parent, false));
                    int cardLevel = level;
                    // cardLevel is a per-iteration copy, so each button reports its own level.
                    card.getRewardButton.onClick.AddListener(() => OnGetLevelRewardClick?.Invoke(cardLevel));
                    cards.Add(card);
                }
                cards[level - 1].Set(levelsInfo.GetLevelInfo(level), profileLevelInfo);
            }
            // When MaxLevel shrinks, leftover cards are hidden. For example, 10 cards and MaxLevel
            // 8 hides cards[8] and cards[9].
            for (int i = levelsInfo.MaxLevel; i < cards.Count; i++)
                cards[i].gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.Show();

            int level = TargetLevel;
            // A TargetLevel below 1 falls back to the first reward due, or else to the player's
            // current level.
            if (level < 1)
            {
                var rewards = profileLevelInfo.availableLevelRewards;
                level = rewards != null && rewards.Length > 0 ? rewards[0] : profileLevelInfo.level;
            }
            // With at least two cards, level 1 maps to 0 and the last card to 1. For example,
            // level 6 of 11 cards gives 5 / 10 = 0.5. One card or none would divide by zero, so no
            // scroll happens then.
            if (cards.Count > 1)
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp01((float)(level - 1) / (cards.Count - 1));
        }

        private class LevelCard
        {
            public readonly GameObject gameObject;
            public readonly Button getRewardButton;
            private readonly GameObject receivedObj;
            private readonly GameObject lockedObj;
            private readonly ITextMeshProUGUIAdapter levelLabel;
            private readonly ITextMeshProUGUIAdapter rewardLabel;

            public LevelCard(GameObject gameObject)
            {
                this.gameObject = gameObject;
                var transform = gameObject.transform;
                getRewardButton = transform.Find<Button>("GetRewardButton");
                receivedObj = transform.Find("Received").gameObject;
                lockedObj = transform.Find("Locked").gameObject;
                levelLabel = transform.Find<ITextMeshProUGUIAdapter>("LevelText");
                rewardLabel = transform.Find<ITextMeshProUGUIAdapter>("RewardText");
            }

            public void Set(LevelInfo levelInfo, ProfileLevelInfo profileLevelInfo)
            {
                gameObject.SetActive(true);
                levelLabel.Text = levelInfo.level.ToString();
                rewardLabel.Text = GetRewardText(levelInfo);

                // The button shows only when the reward can be taken. The "received" mark covers
                // reached levels without a reward due, and the lock covers levels above the
                // player's level.
                bool available = profileLevelInfo.IsRewardAvailable(levelInfo.level);
                getRewardButton.gameObject.SetActive(available);
                receivedObj.SetActive(!available && levelInfo.level <= profileLevelInfo.level);
                lockedObj.SetActive(levelInfo.level > profileLevelInfo.level);
            }

            private static string GetRewardText(LevelInfo levelInfo)
            {
                var text = new StringBuilder();
                AddRewardText(text, levelInfo.currenciesReward);
                AddRewardText(text, levelInfo.vGoodsReward);
                return text.ToString();
            }

            /// <summary>
            /// A null list adds nothing. Each good goes on its own line, with a newline only
            /// between entries.
            /// </summary>
            private static void AddRewardText(StringBuilder text, RewardInfo.VirtualGood[] goods)
            {
                if (goods == null)
                    return;
                foreach (var good in goods)
                {
                    if (text.Length > 0)
                        text.Append('\n');
                    // The good's name is localized under the "vGoodName" prefix; its quantity
                    // follows as " x" plus the number, e.g. " x3".
                    text.Append(LocalizationManager.GetLocalizedValue("vGoodName" + good.name));
                    text.Append(" x");
                    text.Append(good.quantity.ToString());
                }
            }
        }
    }
}
