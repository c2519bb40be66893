/*
 * Defines the lobby-side service used outside a match: login, profile and status snapshots,
 * matchmaking, shop and currency, quests, achievements, seasons, characters, skills, crafting and
 * analytics. Most requests report back through an Action callback carrying a response type. Some
 * return nothing and take no callback, so their effect shows only through later property reads or
 * the parameterless events. Status values are exposed as properties rather than returned.
 */
#region

using System;
using System.Collections.Generic;
using Client.Analytics;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Lobby.CraftSystem;
using Client.Lobby.QuestCampaign;
using Client.Network.Lobby.Skills;
using Client.Network.Responses;
using Client.Network.Responses.Lobby;
using Client.Game;

#endregion

namespace Client.Network.Lobby {
    public interface ILobbyNetwork {
        LobbyNetworkStatus NetworkStatus { get; }
        int GoldConvertationCost { get; }
        bool IsPreviewBuild { get; }
        bool IsAuthorized { get; }
        /// <summary>
        /// Both take no arguments; ReconnectWithAuthData below is the variant that supplies a user
        /// id and access token.
        /// </summary>
        void StopAllConnections();
        void Reconnect();
        TimeSpan ServerTimeDiff { get; }
        string ServerVersion { get; }
        StackStatus StackStatus { get; }
        RequestingProfileStatus RequestingProfileStatus { get; }
        MatchMakingStatus MatchMakingStatus { get; }
        MatchInfo MatchInfo { get; }
        CharacterUpgradeInfo CharacterUpgradeInfo { get; }
        CraftRecipes CraftRecipes { get; }
        Profile LocalProfile { get; }
        string[] GeneralNewsfeed { get; }
        MatchResultInfo MatchResultInfo { get; }
        VirtualGoodsInfo VirtualGoodsInfo { get; }
        EntityCollection<ConfigEntity> QuestCampaignConfig { get; }
        LevelsInfo LevelsInfo { get; }
        int SessionNum { get; }
        int PlayedMatchCount { get; }
        int MatchInCurrentSessionCount { get; }

        void EnableProxyMode();
        /// <summary>
        /// Hands out the current user id and access token through out parameters, in the same order
        /// ReconnectWithAuthData takes them, so the pair can be kept and passed back later.
        /// </summary>
        void GetAuthData(out string userId, out string accessToken);
        void ReconnectWithAuthData(string userId, string accessToken);
        void UpdateServerVersion();
        void ResetMatchMakingStatus();
        /// <summary>
        /// Each login variant (guest, name and password, VK token, or Google Play auth code)
        /// reports its outcome only through the LoginResponse callback.
        /// </summary>
        void LoginGuest(Action<LoginResponse> callback);
        void Login(string name, string password, Action<LoginResponse> callback);
        void LoginVk(string vkAccessToken, Action<LoginResponse> callback);
        void LoginGooglePlay(string authCode, Action<LoginResponse> callback);        
        void ReceiveCharacterCurrencyResources(bool adsViewed, Action<bool> callback);
        void GiveAdvertisementRewardInShop(Action<RewardInfo> callback);
        void GiveEnergyDrinkAdsReward(Action<RewardInfo> callback);
        void Logout();
        void UpdateProfile();
        void UpdateWeeklyEventInfo();
        void SetCharacterType(CharacterType type);
        /// <summary>
        /// Takes no callback and returns nothing, so the search can only be followed through
        /// properties such as MatchMakingStatus and MatchInfo.
        /// </summary>
        void StartMatchMaking(string matchType, int location);
        void CancelMatchMaking();
        void SendAnalyticsEvent(AnalyticsData gameEvent);
        void SetAnalyticsUserData(Dictionary<string, object> data);
        void IncAnalyticsUserData(Dictionary<string, object> data);
        /// <summary>
        /// Start and End take the same ProgressionLocation and ProgressionEventParams;
        /// AnalyticProgressionStarted is the matching flag.
        /// </summary>
        void StartAnalyticProgression(ProgressionLocation location, ProgressionEventParams progressionParams);
        void EndAnalyticProgression(ProgressionLocation location, ProgressionEventParams progressionParams);
        void SendInAppPurchaseAnalytic(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency);
        void SendRealPaymentAnalytic(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode);

        /// <summary>
        /// These events carry no arguments, so a handler must read the updated data, such as
        /// MatchResultInfo, from the properties.
        /// </summary>
        event Action OnWeeklyEventInfoUpdate;
        event Action OnChestSlotsUpdated;
        event Action OnMatchResultReceived;
        event Action OnCharactersInfoUpdated;
        event Action OnRatingSystemInfoUpdated;

        bool AnalyticProgressionStarted { get; }

        /// <summary>
        /// LinkAccountMode picks among DontReplaceOther, ReplaceOther and UseOther; the outcome
        /// comes back in a LinkAccountResponse.
        /// </summary>
        void LinkVkAccountRequest(string vkAccessToken, LinkAccountMode linkAccountMode,
            Action<LinkAccountResponse> callback);

        void LinkGooglePlayAccountRequest(string authCode, LinkAccountMode linkAccountMode,
            Action<LinkAccountResponse> callback);

        void PlayerStatsRequest(Action<PlayerStatsResponse> callback);
        void WeeklyEventSignUpRequest(Action<WeeklyEventSignUpResponse> callback);
        void GetWeeklyEventRewardRequest(Action<GetWeeklyEventRewardResponse> callback);
        /// <summary>
        /// slot is an int and forcibly a flag sent with it; the result arrives as an
        /// OpenChestResponse.
        /// </summary>
        void OpenChestRequest(int slot, bool forcibly, Action<OpenChestResponse> callback);
        void SetSkillSlot(Skill skill, int slotIndex, Action<SkillResponse> callback);
        void GetVirtualGoods(string category, Action<VirtualGood[]> callback);
        void BuyVirtualGood(string code, Action<BuyVirtualGoodResponse> callback);
        /// <summary>
        /// Unlike SetSkillSlot, this takes no callback, so success is not reported to the caller
        /// directly. The same holds for GetLevelUpReward, IncrementGoldStars,
        /// EquipSpecializationRequest, EquipSkill and UpgradeSkill.
        /// </summary>
        void SkillPurchaseRequest(Skill skill, int targetSlot);
        void ConvertCurrencyRequest(string pack, Action<RewardInfo> callback);
        void SetCharCustomizationItem(CharacterType characterType, ItemData item, Action<SetCharCustomizationItemResponse> callback);
        void GetLevelUpReward(int level);
        void ActivateVIPItem(string code, Action callback);
        void StartQuestCampaignChapter(string id, string parentCampaignId, Action<QuestCampaignEntityResponse> callback);
        void FinishQuestCampaignEntity(string id, string parentCampaignId, string parentChapterId, Action<QuestCampaignEntityResponse> callback);
        void UseEnergyDrink(CharacterType charType, string shortCode, Action<bool> callback);
        void StartCraft(string recipeName, Action<bool> callback);
        void ReceiveCraftResult(bool speedUp, Action<bool> callback);
        void ChangeNameRequest(string name, bool checkOnly, Action<ChangeNameResponse> callback);
        void IncrementGoldStars(int amount);
        bool ProfileReceived { get; }

        bool IsRatingAccessed { get; }
        bool IsWeeklyEventAccessed { get; }

        /// <summary>
        /// skipQuestList and forceGiveNextQuests are sent as given; everything comes back in one
        /// QuestDataResponse.
        /// </summary>
        void QuestDataRequest(bool skipQuestList, bool forceGiveNextQuests, Action<QuestDataResponse> callback);

        /// <summary>
        /// Takes a reward category string and a tier int alongside skipAchievementList, and answers
        /// with one AchievementDataResponse.
        /// </summary>
        void AchievementDataRequest(bool skipAchievementList, string receiveAchievementRewardCategory,
            int receiveAchievementRewardTier, Action<AchievementDataResponse> callback);
        
        void ReceiveDailyQuestReward(string questName, Action<bool> callback);
        void ReceiveQuestChestReward(string chestName, Action<RewardInfo> callback);
        /// <summary>
        /// Passes a purchase signature and its signed data as strings with an int compensation, and
        /// is answered by a ReceiveGoogleProductResponse.
        /// </summary>
        void ReceiveGoogleProductRequest(string signature, string signedData, int compensation, Action<ReceiveGoogleProductResponse> callback);
        /// <summary>
        /// Each pair holds a string key and an int, and all are bought in one currency; the
        /// callback gets a single bool for the whole batch.
        /// </summary>
        void BuyVirtualGoods(IEnumerable<KeyValuePair<string, int>> vGoods, string currency, Action<bool> callback);
        void BuyGameSparksVirtualGood(string shortCode, string currency, Action<Response> callback);
        /// <summary>
        /// Flag read alongside BuyGameSparksVirtualGood, whose outcome comes through a plain
        /// Response callback.
        /// </summary>
        bool GameSparksVirtualGoodBuyInprogress { get; }
        void SpeedUpCharacterRequest(CharacterType characterType, Action<bool> callback);
        void ReceiveCharacterResourcesRequest(CharacterType characterType, Action<ReceiveCharacterResourcesResponse> callback);
        void SeasonDataRequest(bool sendMeta, Action<SeasonDataResponse> callback);
        void ReceiveSeasonReward(int tier, int count, Action<bool> callback);
        void ReceiveAllBattlePassReward(Action<bool> callback);
        void PurchaseSeasonTier(int pack, Action<bool> callback);
        void EquipSpecializationRequest(CharacterType characterType, string specialization);
        void UnlockUpgradeItem(CharacterType characterType, string item, Action callback);
        void EquipSkill(CharacterType characterType, string name, int slot, string specialization);
        void UpgradeSkill(CharacterType characterType, string name);
        void GetRandomNames(Action<string[]> callback);
        DateTime PlayerCreationTime { get; }
    }
}
