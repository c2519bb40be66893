/*
 * Polls the lobby connection from Update and asks once each for quest data and season data; the
 * callbacks fill the window's state and redraw the quest list and the tier texts. Update then
 * enables the claim and buy buttons from that state on every frame. A failed response clears its
 * requested flag, so the next Update asks again. Every claim and the purchase share one
 * requestInProgress flag, so only one runs at a time, and each success requests fresh data so the
 * counts match the server. The reward tables come only with the season meta, which is asked for
 * until they have arrived.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Activity
{
    /// <summary>
    /// Window of daily quests and the season (battle pass). It keeps the player's quest and
    /// season data for the small tiles of the main screen too, lists the running quests with
    /// their progress, shows the season's tier and tokens, and claims finished quests, the quest
    /// chests and season rewards that are reached; the battle pass is bought through the store.
    /// </summary>
    internal sealed class ActivityWindow : MenuView
    {
        internal enum TabType
        {
            Quest,
            Season
        }

        /// <summary>
        /// Battle tokens that fill one season tier.
        /// </summary>
        private const int tokensPerTier = 100;

        private readonly MainMenuManager mainMenuManager;
        private readonly GameObject questTab;
        private readonly GameObject seasonTab;
        private readonly Button receiveChestButton;
        private readonly Button receiveSeasonRewardButton;
        private readonly Button receiveBattlePassRewardButton;
        private readonly Button buyBattlePassButton;
        private readonly Transform questTemplate;
        private readonly List<Transform> questItems = new List<Transform>();
        private readonly ITextMeshProUGUIAdapter dailyActivityPointsText;
        private readonly ITextMeshProUGUIAdapter weeklyActivityPointsText;
        private readonly ITextMeshProUGUIAdapter tierText;
        private readonly ITextMeshProUGUIAdapter battleTokensText;

        private TabType tab = TabType.Quest;
        /// <summary>
        /// Set before a request is sent so Update doesn't send it again while waiting; cleared only
        /// when the response has an error.
        /// </summary>
        private bool questDataRequested;
        private bool seasonDataRequested;
        /// <summary>
        /// Shared by quest, chest and season claims and by the purchase; while it is true, every
        /// claim button is disabled and the handlers return early.
        /// </summary>
        private bool requestInProgress;
        private Dictionary<string, QuestDataResponse.QuestReward> questRewards;
        private Dictionary<string, QuestDataResponse.Quest> quests;
        private RewardInfo[] basicRewards;
        private RewardInfo[] battlePassRewards;
        /// <summary>
        /// Number of tiers whose basic rewards are already claimed, and so also the index of the
        /// first unclaimed tier.
        /// </summary>
        private int receivedBasicPassRewardTierCount;
        private int receivedBattlePassRewardTierCount;
        private bool isBattlePassReceived;

        internal QuestDataResponse.PlayerQuestData PlayerQuestData { get; private set; }
        internal bool PlayerQuestDataReceived => PlayerQuestData != null;
        /// <summary>
        /// basicRewards is only filled from a season response that carries the reward tables, so
        /// this stays false until the meta has arrived.
        /// </summary>
        internal bool IsSeasonRewardDataReceived => basicRewards != null;
        internal int CurrentTier { get; private set; }
        internal int BattleTokens { get; private set; }

        internal bool RewardReceiveAvailable => GetAvailableChest() != null;

        internal bool IsSeasonRewardReceiveAvailable
        {
            get
            {
                // With CurrentTier 4 and two basic tiers claimed, 2 < 4 and rewards are waiting;
                // battle pass rewards count only once the pass is owned.
                int reached = GetReachedTierCount();
                return receivedBasicPassRewardTierCount < reached ||
                       isBattlePassReceived && receivedBattlePassRewardTierCount < reached;
            }
        }

        internal ActivityWindow(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform,
            "Prefabs/UI/MainMenu/ActivityWindow")
        {
            this.mainMenuManager = mainMenuManager;

            questTab = Transform.Find("QuestTab").gameObject;
            seasonTab = Transform.Find("SeasonTab").gameObject;
            Transform.Find<Button>("Tabs/QuestTabButton").onClick.AddListener(() => SetTab(TabType.Quest));
            Transform.Find<Button>("Tabs/SeasonTabButton").onClick.AddListener(() => SetTab(TabType.Season));
            receiveChestButton = questTab.transform.Find<Button>("ReceiveChestButton");
            receiveChestButton.onClick.AddListener(ReceiveChestReward);
            receiveSeasonRewardButton = seasonTab.transform.Find<Button>("ReceiveRewardButton");
            receiveSeasonRewardButton.onClick.AddListener(ReceiveSeasonReward);
            receiveBattlePassRewardButton = seasonTab.transform.Find<Button>("ReceiveBattlePassRewardButton");
            receiveBattlePassRewardButton.onClick.AddListener(ReceiveBattlePassReward);
            buyBattlePassButton = seasonTab.transform.Find<Button>("BuyBattlePassButton");
            buyBattlePassButton.onClick.AddListener(BuyBattlePass);
            // The template quest stays hidden; each running quest gets a clone named after it.
            questTemplate = questTab.transform.Find("Quests/Quest");
            questTemplate.gameObject.SetActive(false);
            dailyActivityPointsText = questTab.transform.Find<ITextMeshProUGUIAdapter>("DailyActivityPoints");
            weeklyActivityPointsText = questTab.transform.Find<ITextMeshProUGUIAdapter>("WeeklyActivityPoints");
            tierText = seasonTab.transform.Find<ITextMeshProUGUIAdapter>("Tier");
            battleTokensText = seasonTab.transform.Find<ITextMeshProUGUIAdapter>("BattleTokens");
            // Applies the starting tab's visibility, because both tabs come from the prefab in
            // whatever state it has.
            SetTab(tab);
        }

        public override void Show()
        {
            base.Show();
            // Opening the window always refreshes both data sets, even if they were already
            // received.
            ForceUpdateQuestList();
            ForceUpdatePlayerSeasonData();
        }

        internal void SetTab(TabType tabType)
        {
            tab = tabType;
            questTab.SetActive(tab == TabType.Quest);
            seasonTab.SetActive(tab == TabType.Season);
        }

        internal void Update()
        {
            var lobbyNetwork = mainMenuManager.lobbyNetwork;
            // Nothing is requested or enabled until the lobby is connected, authorized and has the
            // profile.
            if (lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected || !lobbyNetwork.IsAuthorized ||
                !lobbyNetwork.ProfileReceived)
                return;

            // The data is asked for once; the tiles of the main screen read it too.
            if (!questDataRequested)
                ForceUpdateQuestList();
            if (!seasonDataRequested)
                RequestSeasonData(true);

            receiveChestButton.interactable = !requestInProgress && RewardReceiveAvailable;
            receiveSeasonRewardButton.interactable = !requestInProgress &&
                                                     receivedBasicPassRewardTierCount < GetReachedTierCount();
            receiveBattlePassRewardButton.interactable = !requestInProgress && isBattlePassReceived &&
                                                         receivedBattlePassRewardTierCount < GetReachedTierCount();
            // Buying needs the reward tables to be known and the pass not yet owned.
            buyBattlePassButton.interactable = !requestInProgress && IsSeasonRewardDataReceived && !isBattlePassReceived;
        }

        internal void ForceUpdateQuestList()
        {
            questDataRequested = true;
            mainMenuManager.lobbyNetwork.QuestDataRequest(false, false, response =>
            {
                if (response.HasError)
                {
                    questDataRequested = false;
                    return;
                }

                PlayerQuestData = response.playerQuestData;
                // A response without rewards or quests keeps the dictionaries from before, so
                // quest progress can still be looked up.
                if (response.questRewards != null)
                    questRewards = response.questRewards;
                if (response.quests != null)
                    quests = response.quests;
                RefreshQuestList();
            });
        }

        private void RefreshQuestList()
        {
            var runningQuests = PlayerQuestData.runningQuests;
            for (int i = 0; i < runningQuests.Length; i++)
            {
                // Items are cloned from the template only when more quests run than items exist;
                // the pool never shrinks, and extra items are hidden below.
                if (i >= questItems.Count)
                    questItems.Add(UnityEngine.Object.Instantiate(questTemplate, questTemplate.parent, false));
                var quest = runningQuests[i];
                var item = questItems[i];
                item.name = quest.name;
                item.gameObject.SetActive(true);
                item.Find<ITextMeshProUGUIAdapter>("Name").Text = LocalizationManager.GetLocalizedValue(quest.name);
                var button = item.Find<Button>("ReceiveButton");
                // For a received quest the && stops before RefreshQuestProgress, so its progress
                // text keeps whatever the item showed before.
                button.interactable = !quest.received && RefreshQuestProgress(quest, item.Find<ITextMeshProUGUIAdapter>("Progress"));
                // Items are reused between refreshes, so the old click handler must go before the
                // new one is added; each loop pass captures its own quest.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => ReceiveQuestReward(quest.name));
            }
            for (int i = runningQuests.Length; i < questItems.Count; i++)
                questItems[i].gameObject.SetActive(false);
            dailyActivityPointsText.Text = PlayerQuestData.dailyActivityPoints.ToString();
            weeklyActivityPointsText.Text = PlayerQuestData.weeklyActivityPoints.ToString();
        }

        /// <summary>
        /// Shows each game event of the quest counted since the quest started, out of the amount
        /// its difficulty asks; true once all are reached.
        /// </summary>
        private bool RefreshQuestProgress(QuestDataResponse.PlayerQuestData.PlayerQuest quest,
            ITextMeshProUGUIAdapter progressText)
        {
            QuestDataResponse.Quest questData;
            // A quest missing from the quest table can't be claimed, and its progress text is left
            // as it was.
            if (quests == null || !quests.TryGetValue(quest.name, out questData))
                return false;
            bool done = true;
            var progress = new List<string>();
            // The quest's difficulty is an index into the quest's difficulties array.
            foreach (var gameEvent in questData.difficulties[quest.difficulty].gameEvents)
            {
                int count = 0;
                GameEventManager.GameEvent current;
                if (Main.GameEventManager.TryGetDataByName(gameEvent.name, out current))
                    count = (int)current.count;
                foreach (var start in quest.gameEventsOnStart)
                {
                    if (start.name == gameEvent.name)
                        count -= start.startCount;
                }
                done &= count >= gameEvent.amount;
                // The shown count is capped at the amount, so 14 of 10 shows as "10/10".
                progress.Add(Math.Min(count, gameEvent.amount) + "/" + gameEvent.amount);
            }
            progressText.Text = string.Join(" ", progress);
            return done;
        }

        private void ReceiveQuestReward(string questName)
        {
            if (requestInProgress)
                return;

            // The claim button stays disabled until the callback runs, whether the claim succeeded
            // or failed.
            requestInProgress = true;
            mainMenuManager.lobbyNetwork.ReceiveDailyQuestReward(questName, result =>
            {
                requestInProgress = false;
                if (!result)
                    return;
                // The quest's activity points and battle tokens are read back from the server.
                ForceUpdateQuestList();
                ForceUpdatePlayerSeasonData();
            });
        }

        internal void ForceUpdatePlayerSeasonData()
        {
            // The reward tables are asked for again only while they have not arrived.
            RequestSeasonData(!IsSeasonRewardDataReceived);
        }

        internal QuestDataResponse.QuestReward GetQuestReward(string chestName)
        {
            QuestDataResponse.QuestReward reward = null;
            if (questRewards != null)
                questRewards.TryGetValue(chestName, out reward);
            return reward;
        }

        internal int GetTierCount()
        {
            return basicRewards != null ? basicRewards.Length : 0;
        }

        /// <summary>
        /// Tiers bought for gold are counted at once, before the server's season data comes.
        /// </summary>
        internal void LocalSeasonTierAddValue(int tierAdd)
        {
            int tier = CurrentTier + tierAdd;
            if (tier >= GetTierCount())
            {
                // Going past the end stops on the last tier with a full token bar, which
                // GetReachedTierCount counts as one more tier reached. With 30 tiers, tier 28 plus
                // 5 gives 33, so CurrentTier becomes 29 and the tokens become 100. With no tier
                // data, CurrentTier becomes 0.
                CurrentTier = Math.Max(GetTierCount() - 1, 0);
                BattleTokens = tokensPerTier;
            }
            else
            {
                // Inside the range only the tier moves; the tokens and the tier texts are left for
                // the next season response.
                CurrentTier = tier;
            }
        }

        /// <summary>
        /// Gold and battle tokens given by the tierAdd tiers from tier on, with the battle pass
        /// rewards if the player has it.
        /// </summary>
        internal void GetRewardCount(int tier, int tierAdd, out int goldCount, out int tokensCount)
        {
            goldCount = 0;
            tokensCount = 0;
            // The loop stops at the tier count, so it adds nothing before the reward tables
            // arrive; each tier's battle pass entry has the same index as its basic one.
            for (int i = tier; i < tier + tierAdd && i < GetTierCount(); i++)
            {
                AddRewardCount(basicRewards[i], ref goldCount, ref tokensCount);
                if (isBattlePassReceived)
                    AddRewardCount(battlePassRewards[i], ref goldCount, ref tokensCount);
            }
        }

        private static void AddRewardCount(RewardInfo reward, ref int goldCount, ref int tokensCount)
        {
            // A missing reward adds nothing. Only currencies named "Gold" count towards gold, and
            // their quantity is cast to int.
            if (reward == null)
                return;
            tokensCount += reward.battleTokens;
            if (reward.currencies == null)
                return;
            foreach (var currency in reward.currencies)
            {
                if (currency.name == "Gold")
                    goldCount += (int)currency.quantity;
            }
        }

        private void RequestSeasonData(bool sendMeta)
        {
            seasonDataRequested = true;
            mainMenuManager.lobbyNetwork.SeasonDataRequest(sendMeta, response =>
            {
                if (response.HasError)
                {
                    seasonDataRequested = false;
                    return;
                }

                // The two reward tables are replaced only when a response carries the basic table,
                // so later responses without the meta keep them.
                if (response.basicRewards != null)
                {
                    basicRewards = response.basicRewards;
                    battlePassRewards = response.battlePassRewards;
                }
                CurrentTier = response.currentTier;
                BattleTokens = response.battleTokens;
                receivedBasicPassRewardTierCount = response.receivedBasicPassRewardTierCount;
                receivedBattlePassRewardTierCount = response.receivedBattlePassRewardTierCount;
                isBattlePassReceived = response.isBattlePassReceived;
                // The tier is stored from zero and shown from one.
                tierText.Text = (CurrentTier + 1).ToString();
                battleTokensText.Text = BattleTokens + "/" + tokensPerTier;
            });
        }

        /// <summary>
        /// On the last tier, a full token bar counts that tier as reached too.
        /// </summary>
        private int GetReachedTierCount()
        {
            // With 30 tiers, tier 29 and 100 tokens this gives 30; otherwise the current tier
            // itself isn't counted, so tier 5 means tiers 0 to 4 are reached.
            if (CurrentTier + 1 == GetTierCount() && BattleTokens >= tokensPerTier)
                return CurrentTier + 1;
            return CurrentTier;
        }

        private QuestDataResponse.PlayerQuestData.Chest GetAvailableChest()
        {
            if (PlayerQuestData == null)
                return null;
            // Daily chests are checked before weekly ones, and the first claimable chest of either
            // kind wins.
            return GetAvailableChest(PlayerQuestData.dailyRewardChests, PlayerQuestData.dailyActivityPoints) ??
                   GetAvailableChest(PlayerQuestData.weeklyRewardChests, PlayerQuestData.weeklyActivityPoints);
        }

        private QuestDataResponse.PlayerQuestData.Chest GetAvailableChest(
            QuestDataResponse.PlayerQuestData.Chest[] chests, int activityPoints)
        {
            if (chests == null)
                return null;
            foreach (var chest in chests)
            {
                var reward = GetQuestReward(chest.name);
                // A chest without an entry in the quest rewards is never offered.
                if (!chest.received && reward != null && reward.needPointsToReceive <= activityPoints)
                    return chest;
            }
            return null;
        }

        private void ReceiveChestReward()
        {
            var chest = GetAvailableChest();
            if (chest == null || requestInProgress)
                return;

            requestInProgress = true;
            mainMenuManager.lobbyNetwork.ReceiveQuestChestReward(chest.name, rewardInfo =>
            {
                requestInProgress = false;
                if (rewardInfo == null)
                    return;
                // Marked locally so the same chest isn't offered again before the refreshed quest
                // data comes in.
                chest.received = true;
                mainMenuManager.ShowQuestChestReward(chest.name, rewardInfo);
                ForceUpdateQuestList();
            });
        }

        private void ReceiveSeasonReward()
        {
            int tier = receivedBasicPassRewardTierCount;
            // Claims every reached tier from the first unclaimed one: with 2 tiers claimed and 5
            // reached, tiers 2, 3 and 4 are sent.
            int count = GetReachedTierCount() - tier;
            if (count <= 0 || requestInProgress)
                return;

            requestInProgress = true;
            mainMenuManager.lobbyNetwork.ReceiveSeasonReward(tier, count, result =>
            {
                requestInProgress = false;
                if (!result)
                    return;
                // The reward view is summed from the local table over the range sent, not from the
                // server's reply.
                mainMenuManager.ShowSeasonRewardView(GetRewardSum(basicRewards, tier, count), false);
                mainMenuManager.lobbyNetwork.UpdateProfile();
                ForceUpdatePlayerSeasonData();
            });
        }

        /// <summary>
        /// Claims the battle pass rewards of every tier reached and not yet claimed at once.
        /// </summary>
        private void ReceiveBattlePassReward()
        {
            int tier = receivedBattlePassRewardTierCount;
            int count = GetReachedTierCount() - tier;
            if (!isBattlePassReceived || count <= 0 || requestInProgress)
                return;

            requestInProgress = true;
            // The request names no range; the shown sum uses the range the window computed before
            // sending.
            mainMenuManager.lobbyNetwork.ReceiveAllBattlePassReward(result =>
            {
                requestInProgress = false;
                if (!result)
                    return;
                mainMenuManager.ShowSeasonRewardView(GetRewardSum(battlePassRewards, tier, count), false);
                mainMenuManager.lobbyNetwork.UpdateProfile();
                ForceUpdatePlayerSeasonData();
            });
        }

        private void BuyBattlePass()
        {
            if (requestInProgress)
                return;

            requestInProgress = true;
            // Success only triggers a season refresh, which is where isBattlePassReceived comes
            // back true.
            mainMenuManager.googlePurchaseManager.BuyProduct(GooglePurchaseManager.BattlePassProductName, 0, result =>
            {
                requestInProgress = false;
                if (result)
                    ForceUpdatePlayerSeasonData();
            });
        }

        /// <summary>
        /// Merges count consecutive tiers into one RewardInfo: experience and tokens are added up,
        /// while currencies and virtual goods are joined into lists without merging equal entries,
        /// so the same currency can appear once per tier.
        /// </summary>
        private RewardInfo GetRewardSum(RewardInfo[] rewards, int tier, int count)
        {
            var currencies = new List<RewardInfo.VirtualGood>();
            var vGoods = new List<RewardInfo.VirtualGood>();
            var sum = new RewardInfo();
            for (int i = tier; i < tier + count; i++)
            {
                var reward = rewards[i];
                if (reward.currencies != null)
                    currencies.AddRange(reward.currencies);
                if (reward.VGoods != null)
                    vGoods.AddRange(reward.VGoods);
                sum.experience += reward.experience;
                sum.battleTokens += reward.battleTokens;
            }
            sum.currencies = currencies.ToArray();
            sum.VGoods = vGoods.ToArray();
            return sum;
        }
    }
}
