using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Activity
{
    /// <summary>
    /// Window of daily quests and the season (battle pass). It keeps the player's quest and
    /// season data for the small tiles of the main screen too, and claims the quest chest and
    /// season rewards that are reached.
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

        private TabType tab = TabType.Quest;
        private bool questDataRequested;
        private bool seasonDataRequested;
        private bool requestInProgress;
        private Dictionary<string, QuestDataResponse.QuestReward> questRewards;
        private RewardInfo[] basicRewards;
        private RewardInfo[] battlePassRewards;
        private int receivedBasicPassRewardTierCount;
        private int receivedBattlePassRewardTierCount;
        private bool isBattlePassReceived;

        internal QuestDataResponse.PlayerQuestData PlayerQuestData { get; private set; }
        internal bool PlayerQuestDataReceived => PlayerQuestData != null;
        internal bool IsSeasonRewardDataReceived => basicRewards != null;
        internal int CurrentTier { get; private set; }
        internal int BattleTokens { get; private set; }

        internal bool RewardReceiveAvailable => GetAvailableChest() != null;

        internal bool IsSeasonRewardReceiveAvailable
        {
            get
            {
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
            SetTab(tab);
        }

        public override void Show()
        {
            base.Show();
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
            if (lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected || !lobbyNetwork.IsAuthorized ||
                !lobbyNetwork.ProfileReceived)
                return;

            // The data is asked for once; the tiles of the main screen read it too.
            if (!questDataRequested)
                ForceUpdateQuestList();
            if (!seasonDataRequested)
                RequestSeasonData(true);

            receiveChestButton.interactable = !requestInProgress && RewardReceiveAvailable;
            receiveSeasonRewardButton.interactable = !requestInProgress && IsSeasonRewardReceiveAvailable;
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
                if (response.questRewards != null)
                    questRewards = response.questRewards;
            });
        }

        internal void ForceUpdatePlayerSeasonData()
        {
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
                CurrentTier = Math.Max(GetTierCount() - 1, 0);
                BattleTokens = tokensPerTier;
            }
            else
            {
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
            for (int i = tier; i < tier + tierAdd && i < GetTierCount(); i++)
            {
                AddRewardCount(basicRewards[i], ref goldCount, ref tokensCount);
                if (isBattlePassReceived)
                    AddRewardCount(battlePassRewards[i], ref goldCount, ref tokensCount);
            }
        }

        private static void AddRewardCount(RewardInfo reward, ref int goldCount, ref int tokensCount)
        {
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
            });
        }

        /// <summary>
        /// On the last tier, a full token bar counts that tier as reached too.
        /// </summary>
        private int GetReachedTierCount()
        {
            if (CurrentTier + 1 == GetTierCount() && BattleTokens >= tokensPerTier)
                return CurrentTier + 1;
            return CurrentTier;
        }

        private QuestDataResponse.PlayerQuestData.Chest GetAvailableChest()
        {
            if (PlayerQuestData == null || PlayerQuestData.dailyRewardChests == null)
                return null;
            foreach (var chest in PlayerQuestData.dailyRewardChests)
            {
                var reward = GetQuestReward(chest.name);
                if (!chest.received && reward != null &&
                    reward.needPointsToReceive <= PlayerQuestData.dailyActivityPoints)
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
                chest.received = true;
                mainMenuManager.ShowQuestChestReward(chest.name, rewardInfo);
                ForceUpdateQuestList();
            });
        }

        private void ReceiveSeasonReward()
        {
            int tier = receivedBasicPassRewardTierCount;
            int count = GetReachedTierCount() - tier;
            if (count <= 0 || requestInProgress)
                return;

            requestInProgress = true;
            mainMenuManager.lobbyNetwork.ReceiveSeasonReward(tier, count, result =>
            {
                requestInProgress = false;
                if (!result)
                    return;
                mainMenuManager.ShowSeasonRewardView(GetRewardSum(tier, count), false);
                mainMenuManager.lobbyNetwork.UpdateProfile();
                ForceUpdatePlayerSeasonData();
            });
        }

        private RewardInfo GetRewardSum(int tier, int count)
        {
            var currencies = new List<RewardInfo.VirtualGood>();
            var vGoods = new List<RewardInfo.VirtualGood>();
            var sum = new RewardInfo();
            for (int i = tier; i < tier + count; i++)
            {
                var reward = basicRewards[i];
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
