/*
 * Wraps a set of GameSparks server events for the lobby and writes their results into shared
 * client state: `localProfile`, `virtualGoodsInfo` and `characterUpgradeInfo`. Each public request
 * builds a `LogEventRequest` with an event key and attributes and sends it. It then parses
 * `ScriptData` inside the response lambda, so results arrive asynchronously through callbacks or
 * by changing fields. Level-up reward claims go out one at a time: the `waitingLevelRewardResp`
 * flag and `getLevelRewardQueue` hold later claims until the current response arrives.
 * Customization parsing ends by rebuilding the active skill set from the character upgrade data,
 * so upgrade data set beforehand affects which skills are equipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Client;
using Client.Game;
using Client.Game.Items;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharLevel;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using Quest = Client.Network.Responses.Lobby.QuestDataResponse.Quest;
using QuestDifficulty = Client.Network.Responses.Lobby.QuestDataResponse.Quest.Difficulty;
using QuestGameEvent = Client.Network.Responses.Lobby.QuestDataResponse.Quest.Difficulty.GameEvent;
using QuestReward = Client.Network.Responses.Lobby.QuestDataResponse.QuestReward;
using QuestRewardCurrency = Client.Network.Responses.Lobby.QuestDataResponse.QuestReward.CurrencyReward;
using QuestRewardItem = Client.Network.Responses.Lobby.QuestDataResponse.QuestReward.ItemReward;
using PlayerQuest = Client.Network.Responses.Lobby.QuestDataResponse.PlayerQuestData.PlayerQuest;
using PlayerQuestIdAmount = Client.Network.Responses.Lobby.QuestDataResponse.PlayerQuestData.PlayerQuest.GameEvent;
using Client.Network.Lobby.Skills;

public partial class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
    /// <summary>
    /// Claims the ad-watch energy drink reward. On success it builds a one-item `RewardInfo`,
    /// stores the next ad availability time and adds one drink to the local inventory without
    /// refetching it. On error the callback receives null.
    /// </summary>
    public void GiveEnergyDrinkAdsReward(Action<RewardInfo> callback)
    {
        new LogEventRequest().SetEventKey("GiveAdsEnergyDrinkReward").Send(resp =>
        {
            RewardInfo rewardInfo = null;
            if (resp.HasErrors)
            {
                Debug.LogError(resp.Errors.JSON);
            }
            else
            {
                // The server names the drink it granted, and the same id keys both the returned
                // reward and the local virtual-good entry.
                string energyDrinkId = resp.ScriptData.GetString("energyDrinkName");
                rewardInfo = new RewardInfo
                {
                    VGoods = new[]
                    {
                        new RewardInfo.VirtualGood
                        {
                            name = energyDrinkId,
                            quantity = 1
                        },
                    }
                };

                // The server sends milliseconds since the Unix epoch. A missing value becomes 0,
                // which maps to the epoch itself, a time already past. For example, 90,000 ms maps
                // to the epoch plus one and a half minutes.
                long availableTime = resp.ScriptData.GetLong("adsAvailableTime") ?? 0;
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                localProfile.EnergyDrinkAdsAvailableTime = epoch + TimeSpan.FromMilliseconds(availableTime);

                // The local entry is marked initialized and named so that a drink not yet known
                // locally becomes a usable entry, and it is written back through `SetVGood` after
                // the count is raised.
                var vg = virtualGoodsInfo.GetVirtualGoodInfo(energyDrinkId);
                vg.name = energyDrinkId;
                vg.initialized = true;
                vg.possessionAmount += 1;
                virtualGoodsInfo.SetVGood(vg);
            }

            // Runs on both paths, so callers must treat a null `rewardInfo` as failure.
            callback(rewardInfo);
        });
    }

    /// <summary>
    /// Claims the reward for one level. Levels below 2 and levels whose reward is not listed as
    /// available are ignored. The level is removed from the local list right away, before the
    /// server answers. If a claim is already in flight, the send is queued and started later from
    /// the previous response handler.
    /// </summary>
    public void GetLevelUpReward(int level)
    {
        if (level < 2 || !localProfile.LevelInfo.IsRewardAvailable(level))
            return;

        // The new array is one shorter because exactly the claimed level is dropped. For example,
        // available rewards [2, 3, 5] claimed at level 3 give [2, 5].
        var newRewards = new int[LocalProfile.LevelInfo.availableLevelRewards.Length - 1];
        int i = 0;
        foreach (var availableLevelReward in localProfile.LevelInfo.availableLevelRewards)
        {
            if (availableLevelReward == level)
                continue;
            newRewards[i++] = availableLevelReward;
        }

        // A new `ProfileLevelInfo` replaces the old one and its version is raised by one, so the
        // local change is distinguishable from the previous state.
        localProfile.LevelInfo = new ProfileLevelInfo
        {
            availableLevelRewards = newRewards,
            experience = localProfile.LevelInfo.experience,
            level = localProfile.LevelInfo.level,
            version = localProfile.LevelInfo.version + 1,
        };

        // Wrapped in an action so the same send can either run now or wait in
        // `getLevelRewardQueue`.
        Action getLevUpReward = () =>
        {
            waitingLevelRewardResp = true;
            new LogEventRequest()
                .SetEventKey("GetLevelUpReward")
                .SetEventAttribute("levelNum", level)
                .Send(resp =>
                {
                    // Cleared first so the next queued claim, started at the end of this handler,
                    // can set the flag again for itself.
                    waitingLevelRewardResp = false;
                    if (resp.HasErrors)
                    {
                        // The error text only changes what is logged; both kinds of error
                        // resynchronise through `UpdateProfile`.
                        var timeoutError = resp.Errors.GetString("error");
                        if (timeoutError != null && timeoutError.Equals("timeout"))
                            Debug.LogWarning(resp.Errors.JSON);
                        else
                            Debug.LogWarning("Get level reward error!");
                        UpdateProfile();
                    }
                    else
                    {
                        if (resp.ScriptData == null)
                            return;
                        // The server's level info is applied only when no other claim is queued,
                        // so levels already removed locally for queued claims are not restored by
                        // this earlier server state.
                        if (getLevelRewardQueue.Count == 0)
                            localProfile.LevelInfo = new LevelInfoParserGS().GetProfileLevelInfo(resp.ScriptData);
                        UpdateWeeklyEventInfo(resp.ScriptData);
                        UpdateRatingSystemInfo(resp.ScriptData);
                        SetVirtualGoodsInfo(resp.ScriptData);
                        ParseAndUpdateCurrencies(resp.ScriptData, true, false);
                        SetSkillSetInfo(resp.ScriptData);
                    }

                    // Starts the next waiting claim, if any; its action sets
                    // `waitingLevelRewardResp` again before sending.
                    if (getLevelRewardQueue.Count > 0)
                        getLevelRewardQueue.Dequeue()();
                });
        };

        if (waitingLevelRewardResp)
            getLevelRewardQueue.Enqueue(getLevUpReward);
        else
            getLevUpReward();
    }

    /// <summary>
    /// Builds the passive skill array from the server's "skill_set" names plus one extra trailing
    /// slot. For example, two names give an array of three: slots 0 and 1 are looked up in
    /// `SkillSystem.boosters`, and slot 2 is taken from the current passive set's skill at index 2.
    /// </summary>
    private void SetSkillSetInfo(GSData scriptData)
    {
        var jsonData = scriptData.JSON;
        var skillsStrList = scriptData.GetStringList("skill_set");

        var skills = new Client.Network.Lobby.Skills.Skill[skillsStrList.Count + 1];

        for (var i = 0; i < skillsStrList.Count; i++)
        {
            var skillStr = skillsStrList[i];
            SkillSystem.boosters.TryGetValue(skillStr, out skills[i]);
        }

        // The trailing slot keeps whatever skill the existing passive set holds at that index, so
        // a refresh of the booster names does not lose it.
        if (localProfile.passiveSkillSet != null)
            skills[skillsStrList.Count] = localProfile.passiveSkillSet.GetSkill(skillsStrList.Count);

        // The skills are applied only when the passive skill set exists.
        if (localProfile.passiveSkillSet != null)
            localProfile.passiveSkillSet.SetSkills(skills);
    }

    /// <summary>
    /// Reads the per-character customization JSON string and puts each known item into
    /// `localProfile.customizationInfo`. The character index is the `CharacterType` value and the
    /// item index is the `ItemType` value. It finishes by rebuilding the active skill set.
    /// </summary>
    private void SetCharCustomizationInfo(GSData scriptData)
    {
        var charCustomizationJson = scriptData.GetString("charactersCustomization");

        CustomizationInfo customizationInfo;
        // A missing or empty string yields a default `CustomizationInfo`, and the profile's
        // customization is still cleared below.
        if (string.IsNullOrEmpty(charCustomizationJson))
        {
            Debug.LogWarning("Customization info data not found!");
            customizationInfo = new CustomizationInfo();
        }
        else
        {
            customizationInfo = JsonUtility.FromJson<CustomizationInfo>(charCustomizationJson);
        }

        // Cleared before the null check, so data without a characters array leaves the profile
        // with no customization at all.
        localProfile.customizationInfo.Clear();
        if (customizationInfo.data.characters == null) return;

        // The enum sizes cap both loops. For example, with three character types and five entries
        // sent, only the first three entries are used, and extra item slots beyond the `ItemType`
        // count are dropped.
        int characterTypesCount = Enum.GetValues(typeof(CharacterType)).Length,
            customizationTypes = Enum.GetValues(typeof(Client.Lobby.CharCustomization.ItemType)).Length;

        for (var i = 0; i < customizationInfo.data.characters.Length && i < characterTypesCount; ++i)
        {
            var customization = customizationInfo.data.characters[i];
            if (customization.items == null || customization.items.Length == 0) continue;

            for (var j = 0; j < customization.items.Length && j < customizationTypes; ++j)
            {
                var itemCode = customization.items[j];
                if (string.IsNullOrEmpty(itemCode)) continue;

                var characterType = (CharacterType) i;
                var itemType = (Client.Lobby.CharCustomization.ItemType) j;

                // Only codes whose virtual good is initialized in the local registry are applied;
                // empty codes were already skipped.
                var itemInfo = VirtualGoodsInfo.GetVirtualGoodInfo(itemCode);
                if (!itemInfo.initialized || string.IsNullOrEmpty(itemCode)) continue;

                localProfile.customizationInfo.SetItem(characterType, itemType, itemInfo);
            }
        }

        // Customization changes can accompany upgrade data changes, so the equipped skills are
        // recomputed here from `CharactersUpgradeData`.
        UpdateActiveSkillSet();
    }

    /// <summary>
    /// Rebuilds the active skills of the current character from its chosen specialization. With no
    /// upgrade data for that character, the active set becomes empty. Each named skill is resolved
    /// by level and placed either in the active set or in the last passive slot.
    /// </summary>
    private void UpdateActiveSkillSet()
    {
        var charType = localProfile.curCharacterType;
        if (localProfile.CharactersUpgradeData == null || localProfile.CharactersUpgradeData.GetCharacterData(charType) == null)
        {
            localProfile.activeSkillSet.SetSkills(new Client.Network.Lobby.Skills.Skill[0]);
        }
        else
        {
            var characterData = localProfile.CharactersUpgradeData.GetCharacterData(charType);
            // The specialization's skill name list is found through the character's current
            // specialization key in `specializationDict`.
            var skills = characterData.specializationDict[characterData.specialization].skills;

            var equippedSkills = new List<Client.Network.Lobby.Skills.Skill>();
            for (int i = 0; i < skills.Count; i++)
            {
                var skillName = skills[i];
                if (string.IsNullOrEmpty(skillName)) continue;

                // A level above 1 is appended to the name to select the upgraded variant. For
                // example, "dash" at level 3 becomes "dash3", while level 1 keeps "dash".
                if (characterData.skillLevels.ContainsKey(skillName))
                {
                    int skillLevel = characterData.skillLevels[skillName];
                    if (skillLevel > 1)
                        skillName += skillLevel.ToString();
                }
                // Active skills are checked first. A passive match always goes into the last
                // passive slot, so when several passive skills are listed, the last one wins.
                if (SkillSystem.skills.ContainsKey(skillName))
                    equippedSkills.Add(SkillSystem.skills[skillName]);
                else if (SkillSystem.passiveSkills.ContainsKey(skillName))
                    localProfile.passiveSkillSet.SetSkillInSlot(
                        SkillSystem.passiveSkills[skillName], 
                        localProfile.passiveSkillSet.SlotsCount - 1);
            }

            // Names found in neither table are skipped, so the active set can be shorter than the
            // specialization's list.
            localProfile.activeSkillSet.SetSkills(equippedSkills.ToArray());
        }
    }

    /// <summary>
    /// Resets the GameSparks connection and clears the stored auth token and user id. It then
    /// replaces the profile with an empty one and drops cached news and match results, so nothing
    /// from the previous account remains.
    /// </summary>
    public void Logout()
    {
        GS.Reset();
        GS.GSPlatform.AuthToken = "0";
        GS.GSPlatform.UserId = string.Empty;
        localProfile = new Profile();
        ProfileReceived = false;
        generalNewsfeed = null;
        MatchResultInfo = null;
    }

    /// <summary>
    /// Closes the GameSparks connection without clearing the profile or credentials, unlike
    /// `Logout`.
    /// </summary>
    public void StopAllConnections()
    {
        GS.Disconnect();
    }

    /// <summary>
    /// Reopens the GameSparks connection using whatever credentials are still set.
    /// </summary>
    public void Reconnect()
    {
        GS.Reconnect();
    }

    /// <summary>
    /// Requests quest state and sends the client time in milliseconds plus two flags encoded as 1
    /// or 0. The reply is parsed into player progress, quest definitions, quest rewards and chest
    /// lists. On error only `response.error` is set, and the callback runs on both paths.
    /// </summary>
    public void QuestDataRequest(bool skipQuestList, bool forceGiveNextQuests, Action<QuestDataResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("get_quest_data")
            .SetEventAttribute("timestamp", (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds)
            .SetEventAttribute("skipQuestList", skipQuestList ? 1 : 0)
            .SetEventAttribute("forceGiveNextQuests", forceGiveNextQuests ? 1 : 0)
            .Send(resp =>
            {
                var response = new QuestDataResponse();

                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                }
                else
                {
                    response.playerQuestData = new QuestDataResponse.PlayerQuestData();

                    // Game event definitions are optional in the reply and are handed on as raw
                    // JSON.
                    if (resp.ScriptData.ContainsKey("game_events"))
                        Client.Main.GameEventManager.Init(resp.ScriptData.GetGSData("game_events").JSON);

                    var questDataGs = resp.ScriptData.GetGSData("player_quest_data");
                    var playerRunningQuestsGs = questDataGs.GetGSData("runningQuests");
                    // Running quests arrive as an object keyed by quest name, so the array is
                    // sized by key count and filled in enumeration order.
                    IDictionary<string, object> playerRunningQuestsDict = playerRunningQuestsGs.BaseData;
                    response.playerQuestData.runningQuests = new PlayerQuest[playerRunningQuestsDict.Count];
                    // These counters are read with `.Value`, so the server must send them; fields
                    // that are optional elsewhere use `??` defaults instead.
                    response.playerQuestData.dailyActivityPoints = questDataGs.GetInt("dailyActivityPoints").Value;
                    response.playerQuestData.weeklyActivityPoints = questDataGs.GetInt("weeklyActivityPoints").Value;
                    response.playerQuestData.allTimeActivityPoints = questDataGs.GetInt("allTimeActivityPoints").Value;
                    // The timestamp is milliseconds since the Unix epoch.
                    response.playerQuestData.lastReceiveWeeklyChestsLocalDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds((double) questDataGs.GetLong("lastReceiveWeeklyChestsTimestamp").Value);
                    var questIdx = 0;
                    foreach (KeyValuePair<string, object> playerRunningQuest in playerRunningQuestsDict)
                    {
                        var playerQuestGs = (GSData) playerRunningQuest.Value;
                        var playerQuestGameEventsOnStartGs = playerQuestGs.GetGSData("gameEventsOnStart");
                        var playerQuestGameEventsOnStartDict = playerQuestGameEventsOnStartGs.BaseData;
                        // A missing "received" flag counts as not received.
                        var playerQuest = new PlayerQuest()
                        {
                            name = playerRunningQuest.Key,
                            difficulty = playerQuestGs.GetInt("difficulty").Value,
                            gameEventsOnStart = new PlayerQuestIdAmount[playerQuestGameEventsOnStartDict.Count],
                            received = playerQuestGs.GetBoolean("received").HasValue && playerQuestGs.GetBoolean("received").Value
                        };
                        var gameEventIdx = 0;
                        foreach (var playerQuestGameEventOnStart in playerQuestGameEventsOnStartDict)
                        {
                            var playerQuestGameEventOnStartGs = (GSData) playerQuestGameEventOnStart.Value;
                            playerQuest.gameEventsOnStart[gameEventIdx++] = new PlayerQuestIdAmount
                            {
                                name = playerQuestGameEventOnStart.Key,
                                startCount = playerQuestGameEventOnStartGs.GetInt("startCount").Value
                            };
                        }

                        response.playerQuestData.runningQuests[questIdx++] = playerQuest;
                    }

                    // The daily quest total is the sum of its parts. For example, parts [3, 2]
                    // give `totalDailyQuestCount` 5.
                    var totalQuestCountParts = questDataGs.GetIntList("totalQuestCountParts");
                    foreach (var part in totalQuestCountParts)
                        response.playerQuestData.totalDailyQuestCount += part;
                    response.playerQuestData.totalQuestCountParts = totalQuestCountParts.ToArray();

                    // Quest definitions are optional. Quest rewards are read only inside this
                    // branch, so they stay unset when definitions are absent.
                    var questDataGsList = resp.ScriptData.GetGSDataList("quest_data");
                    if (questDataGsList != null)
                    {
                        response.quests = new Dictionary<string, Quest>(questDataGsList.Count);
                        foreach (var questEntryGs in questDataGsList)
                        {
                            var questDataDifficultiesGs = questEntryGs.GetGSDataList("difficulty");
                            var questData = new Quest
                            {
                                minDifficulty = questEntryGs.GetInt("minDifficulty").Value,
                                difficulties = new QuestDifficulty[questDataDifficultiesGs.Count],
                            };

                            // `questIdx` is reused here as the index into this quest's
                            // difficulties, and it restarts at 0 for each quest.
                            questIdx = 0;
                            foreach (var questDataDifficultyGs in questDataDifficultiesGs)
                            {
                                var gameEventsGs = questDataDifficultyGs.GetGSDataList("gameEvents");
                                // Battle tokens default to 0 and the battle pass requirement
                                // defaults to false when absent, while reward and amount values
                                // are required.
                                var questDataDifficulty = new QuestDifficulty
                                {
                                    reward = questDataDifficultyGs.GetInt("reward").Value,
                                    battleTokens = questDataDifficultyGs.GetInt("battleTokens") ?? 0,
                                    gameEvents = new QuestGameEvent[gameEventsGs.Count],
                                    isBattlePassRequired = questDataDifficultyGs.GetBoolean("isBattlePassRequired") ?? false
                                };
                                var gameEventIdx = 0;
                                foreach (var gameEventGs in gameEventsGs)
                                {
                                    questDataDifficulty.gameEvents[gameEventIdx++] = new QuestGameEvent
                                    {
                                        name = gameEventGs.GetString("name"),
                                        amount = gameEventGs.GetInt("amount").Value,
                                    };
                                }

                                questData.difficulties[questIdx++] = questDataDifficulty;
                            }

                            // `Dictionary.Add` throws if two definitions share a name, so quest
                            // names must be unique.
                            response.quests.Add(questEntryGs.GetString("name"), questData);
                        }

                        var questRewardGsList = resp.ScriptData.GetGSDataList("quest_rewards");
                        response.questRewards = new Dictionary<string, QuestReward>(questRewardGsList.Count);
                        foreach (var questRewardGs in questRewardGsList)
                        {
                            // Currency and item rewards are objects keyed by reward name, each
                            // holding min and max values; experience is a single min/max pair.
                            var currencyRewardDictGs = questRewardGs.GetGSData("currency_reward").BaseData;
                            var expRewardGs = questRewardGs.GetGSData("experience_reward");
                            var itemRewardDictGs = questRewardGs.GetGSData("item_reward").BaseData;
                            
                            var questReward = new QuestReward
                            {
                                needPointsToReceive = questRewardGs.GetInt("needPointsToReceive").Value,
                                currencyRewards = new QuestRewardCurrency[currencyRewardDictGs.Count],
                                itemRewards = new QuestRewardItem[itemRewardDictGs.Count],
                                experienceRewardMin = expRewardGs.GetInt("min").Value,
                                experienceRewardMax = expRewardGs.GetInt("max").Value,
                                battleTokenReward = questRewardGs.GetInt("battle_token_reward") ?? 0
                            };
                            // The reward is added to the dictionary before its arrays are filled;
                            // the arrays are filled through the same `questReward` reference
                            // afterwards.
                            response.questRewards.Add(questRewardGs.GetString("name"), questReward);

                            var curRewardIdx = 0;
                            foreach (var questRewardCurrency in currencyRewardDictGs)
                            {
                                var questRewardCurrencyGs = (GSData) questRewardCurrency.Value;
                                questReward.currencyRewards[curRewardIdx++] = new QuestRewardCurrency
                                {
                                    name = questRewardCurrency.Key,
                                    min = questRewardCurrencyGs.GetInt("min").Value,
                                    max = questRewardCurrencyGs.GetInt("max").Value
                                };
                            }

                            curRewardIdx = 0;
                            foreach (var questRewardItem in itemRewardDictGs)
                            {
                                var questRewardItemGs = (GSData) questRewardItem.Value;
                                questReward.itemRewards[curRewardIdx++] = new QuestRewardItem
                                {
                                    name = questRewardItem.Key,
                                    min = questRewardItemGs.GetInt("min").Value,
                                    max = questRewardItemGs.GetInt("max").Value,
                                };
                            }
                        }
                    }

                    // Chest lists are read from the player quest data under their daily and weekly
                    // keys.
                    response.playerQuestData.dailyRewardChests = ParseRewardChests(questDataGs, "dailyRewardChests");
                    response.playerQuestData.weeklyRewardChests = ParseRewardChests(questDataGs, "weeklyRewardChests");
                }

                callback(response);
            });
    }

    /// <summary>
    /// Replaces `characterUpgradeInfo` with a new object built from three lists.
    /// "customizationList" gives specializations and upgrade items, "characterLevelMap" gives cards
    /// needed per character, and "skillUpgradeInfo" gives requirements per skill level.
    /// </summary>
    public void SetCharacterUpgradeInfo(GSData scriptData)
    {
        var customizationListGs = scriptData.GetGSDataList("customizationList");
        
        characterUpgradeInfo = new CharacterUpgradeInfo();

        if (customizationListGs != null)
        {
            foreach (var upgradeItemDataGs in customizationListGs)
            {
                var name = upgradeItemDataGs.GetString("name");
                var props = upgradeItemDataGs.GetGSData("props");
                var requirements = props.GetGSData("requirements");
                var coords = props.GetGSData("coords");

                // Entries with a "characterType" are specializations of one character. Other
                // entries are shared upgrade items whose requirements and coordinates are keyed
                // per character index.
                if (props.ContainsKey("characterType"))
                {
                    var characterType = (CharacterType) (int) props.GetNumber("characterType").Value;
                    var skillEffectTypeConstStrings = props.GetStringList("slots");
                    var startSlots = (int) props.GetNumber("startSlots").Value;
                    var specStatsGsList = props.GetGSDataList("specStats");
                    var characterSpecialization = new SpecializationDescription
                    {
                        characterType = characterType,
                        name = name,
                        startSlots = startSlots,
                        specLevelStats = new SpecializationLevelStats[specStatsGsList.Count],
                    };
                    for (var i = 0; i < specStatsGsList.Count; i++)
                    {
                        var statsPerLevelGs = specStatsGsList[i];
                        var statsPerLevel = statsPerLevelGs.GetIntList("stats");
                        characterSpecialization.specLevelStats[i] = new SpecializationLevelStats
                        {
                            stats = statsPerLevel.ToArray(),
                        };
                    }

                    var effectTypes = new List<SkillEffectType>(4);
                    foreach (var skillEffectTypeConstStr in skillEffectTypeConstStrings)
                    {
                        // `Enum.Parse` throws on a slot name that is not a `SkillEffectType`
                        // member.
                        var skillEffectType = (SkillEffectType) Enum.Parse(typeof(SkillEffectType), skillEffectTypeConstStr);
                        effectTypes.Add(skillEffectType);
                    }

                    characterSpecialization.skillEffectTypes = effectTypes.ToArray();

                    characterUpgradeInfo.specializationDescriptionDict[name] = characterSpecialization;

                    // Levels are read from key "1" upward until the first missing key, and each
                    // level becomes its own upgrade item named with the level appended. For
                    // example, "spec" with keys "1" and "2" yields "spec1" and "spec2".
                    for (var lvl = 1; requirements != null && requirements.ContainsKey(lvl.ToString()); ++lvl)
                    {
                        var upgradeItemRequirements = new CharacterUpgradeInfo.UpgradeItemRequirements();

                        upgradeItemRequirements.name = name + lvl;
                        upgradeItemRequirements.requirements[characterType] = new List<string>();

                        var listReq = requirements.GetStringList(lvl.ToString());
                        foreach (var req in listReq)
                        {
                            upgradeItemRequirements.requirements[characterType].Add(req);
                        }

                        characterUpgradeInfo.upgradeItems.Add(upgradeItemRequirements);

                        // A coordinate list holds the column first and the row second.
                        if (coords != null && coords.ContainsKey(lvl.ToString()))
                        {
                            var coordsList = coords.GetIntList(lvl.ToString());
                            if (!characterUpgradeInfo.upgradeItemCoords.ContainsKey(upgradeItemRequirements.name))
                                characterUpgradeInfo.upgradeItemCoords[upgradeItemRequirements.name] =
                                    new CharacterUpgradeInfo.UpgradeItemCoordDescription();
                            characterUpgradeInfo.upgradeItemCoords[upgradeItemRequirements.name]
                                .coords[characterType] = new CharacterUpgradeInfo.UpgradeItemCoords
                                {
                                    column = coordsList[0],
                                    row = coordsList[1],
                                };
                        }
                    }
                }
                else
                {
                    var upgradeItemRequirements = new CharacterUpgradeInfo.UpgradeItemRequirements();

                    upgradeItemRequirements.name = name;

                    // Shared items are checked for character indexes 0 to 2 only; an index with no
                    // requirement key gets no requirement list.
                    for (int i = 0; i < 3; i++)
                    {
                        var charType = (CharacterType) i;
                        if (requirements.ContainsKey(i.ToString()))
                        {
                            upgradeItemRequirements.requirements[charType] = new List<string>();
                            var listReq = requirements.GetStringList(i.ToString());
                            foreach (var req in listReq)
                            {
                                upgradeItemRequirements.requirements[charType].Add(req);
                            }
                        }

                        if (coords != null && coords.ContainsKey(i.ToString()))
                        {
                            var coordsList = coords.GetIntList(i.ToString());
                            if (!characterUpgradeInfo.upgradeItemCoords.ContainsKey(name))
                                characterUpgradeInfo.upgradeItemCoords[name] =
                                    new CharacterUpgradeInfo.UpgradeItemCoordDescription();
                            characterUpgradeInfo.upgradeItemCoords[name].coords[charType] =
                                new CharacterUpgradeInfo.UpgradeItemCoords
                                {
                                    column = coordsList[0],
                                    row = coordsList[1],
                                };
                        }
                    }
                    // One shared item is added even if none of the three characters has
                    // requirements.
                    characterUpgradeInfo.upgradeItems.Add(upgradeItemRequirements);
                }
            }
        }

        // The list position is the `CharacterType` value, so entry 0 belongs to the first
        // character type.
        var characterLevelMapGsList = scriptData.GetGSDataList("characterLevelMap");
        for (var i = 0; i < characterLevelMapGsList.Count; i++)
        {
            var m = characterLevelMapGsList[i];
            var req = new CharacterUpgradeInfo.CharacterLevelRequirements
            {
                requirements = m.GetIntList("cardsToUnlock")
            };

            characterUpgradeInfo.characterLevelMap[(CharacterType)i] = req;
        }

        var skillUpgradeInfoGsList = scriptData.GetGSDataList("skillUpgradeInfo");
        for (int i = 0; i < skillUpgradeInfoGsList.Count; i++)
        {
            var req = new CharacterUpgradeInfo.SkillUpgradeRequirements();
            var reqGs = skillUpgradeInfoGsList[i];

            // Every key of an entry is a requirement name mapped to an integer amount.
            foreach (var skillReqKey in ((IDictionary<string,object>) reqGs.BaseData).Keys)
            {
                req.requirements[skillReqKey] = reqGs.GetInt(skillReqKey).Value;
            }

            // Stored under a 1-based level, so list index 0 becomes skill level 1.
            characterUpgradeInfo.skillUpgradeRequirements[i + 1] = req;
        }
    }

    /// <summary>
    /// Claims a season reward for a tier and count. The callback receives false on error, and
    /// otherwise true when the server's "result" is nonzero.
    /// </summary>
    public void ReceiveSeasonReward(int tier, int count, Action<bool> callback)
    {
        new LogEventRequest()
            .SetEventKey("receive_season_reward")
            .SetEventAttribute("tier", tier)
            .SetEventAttribute("count", count)
            .Send(resp =>
            {
                var response = new SeasonDataResponse();
                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                    Debug.LogError(resp.Errors.JSON);
                    callback(false);
                }
                else
                {
                    var result = (int)resp.ScriptData.GetNumber("result").Value;
                    callback(result != 0);
                }                
            });
    }

    /// <summary>
    /// Fetches the season state: per-tier basic and battle pass rewards, the end time, token and
    /// tier counters, and the battle pass flag. On error only `response.error` is set, and the
    /// callback runs on both paths.
    /// </summary>
    public void SeasonDataRequest(bool sendMeta, Action<SeasonDataResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("get_season_data")
            .SetEventAttribute("sendMeta", sendMeta ? 1 : 0)
            .Send(resp =>
            {
                var response = new SeasonDataResponse();

                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                    Debug.LogError(resp.Errors.JSON);
                }
                else
                {
                    var gameSparksData = resp.ScriptData;
                    var seasonTierRewardInfoList = gameSparksData.GetGSDataList("season_reward_data");

                    if (seasonTierRewardInfoList != null)
                    {
                        // Both arrays are sized by entry count but indexed by each entry's "tier",
                        // so tiers must run from 0 to count minus 1.
                        response.basicRewards = new RewardInfo[seasonTierRewardInfoList.Count];
                        response.battlePassRewards = new RewardInfo[seasonTierRewardInfoList.Count];

                        for (var i = 0; i < response.basicRewards.Length; i++)
                        {
                            var seasonTierRewardInfoGSData = seasonTierRewardInfoList[i];
                            var tier = seasonTierRewardInfoGSData.GetInt("tier").Value;

                            response.basicRewards[tier] = ParseRewardInfoFromGsData(seasonTierRewardInfoGSData.GetGSData("basic_reward"));
                            response.battlePassRewards[tier] = ParseRewardInfoFromGsData(seasonTierRewardInfoGSData.GetGSData("battle_pass_reward"));
                        }
                        
                        // The end time is set only when reward data is present, and its value is
                        // milliseconds since the epoch.
                        var epoch = new DateTime(1970, 1, 1);
                        response.seasonEndTime = epoch + TimeSpan.FromMilliseconds(gameSparksData.GetLong("season_end_time").Value);
                    }

                    // Token and tier counters are read with `.Value` and must be present in every
                    // successful reply.
                    response.battleTokens = gameSparksData.GetInt("battle_token_amount").Value;
                    response.currentTier = gameSparksData.GetInt("current_tier").Value;
                    
                    var rewardReceivedTiersGs = gameSparksData.GetGSData("received_reward_tier_count");
                    response.receivedBasicPassRewardTierCount = rewardReceivedTiersGs.GetInt("basicPass").Value;
                    response.receivedBattlePassRewardTierCount = rewardReceivedTiersGs.GetInt("battlePass").Value;
                    // Comparing the nullable value with 1 gives false when the key is missing, so
                    // an absent flag means the battle pass is not received.
                    response.isBattlePassReceived = gameSparksData.GetInt("is_battle_pass_received") == 1;
                }
                callback(response);
            });
    }

    /// <summary>
    /// Buys season tiers by pack number. The callback receives false on error, and otherwise true
    /// when the server's "result" is nonzero.
    /// </summary>
    public void PurchaseSeasonTier(int pack, Action<bool> callback)
    {
        new LogEventRequest()
            .SetEventKey("purchase_season_tier")
            .SetEventAttribute("pack", pack)
            .Send(resp =>
            {
                var response = new SeasonDataResponse();
                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                    Debug.LogError(resp.Errors.JSON);
                    callback(false);
                }
                else
                {
                    var result = (int)resp.ScriptData.GetNumber("result").Value;
                    callback(result != 0);
                }
            });
    }
}
