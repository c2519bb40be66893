/*
 * Sends player-profile, achievement, quest, battle-pass, character-upgrade and weekly-event
 * requests to the GameSparks backend through LogEventRequest and AccountDetailsRequest. Each
 * response's ScriptData is turned into client response objects or written into the cached local
 * profile. Each public method builds a request from an event key and attributes, sends it, and
 * handles the result in the response delegate, either by calling the caller's callback or by
 * writing into localProfile and other instance state. UpdateProfile is the main entry: it refuses
 * to run while disconnected, unauthorized or already in flight, then runs a fixed sequence of
 * parsers over one account-details response. Helpers such as SetCharacterUpgradeData and
 * UpdateWeeklyEventInfo(GSData) are shared between the full profile refresh and the narrower
 * upgrade and weekly-event requests, so a change to their parsing affects both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Parsers;
using Client;
using Client.Analytics;
using Client.Game;
using Client.MainMenu;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using Client.Lobby;
using Client.Lobby.CraftSystem;
using Client.Lobby.Character;
using ClientUnity.VIPStatus;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

public partial class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
	/// <summary>
	/// Asks the server to grant every pending battle pass reward. The callback gets false on any
	/// error; otherwise it gets true when the numeric "result" is non-zero, so 1 yields true and 0
	/// yields false.
	/// </summary>
	public void ReceiveAllBattlePassReward(Action<bool> callback)
	{
		new LogEventRequest().SetEventKey("receive_all_battle_pass_reward").Send(delegate(LogEventResponse resp)
		{
			SeasonDataResponse seasonDataResponse = new SeasonDataResponse();
			if (resp.HasErrors)
			{
				seasonDataResponse.error = resp.Errors.JSON;
				Debug.LogError(resp.Errors.JSON);
				callback(false);
				return;
			}
			int result = (int)resp.ScriptData.GetNumber("result").Value;
			callback(result != 0);
		});
	}

	/// <summary>
	/// Fetches achievement definitions and the player's progress, and can claim one tier reward in
	/// the same call. The callback is invoked in every case; when the response has errors, only
	/// error is set.
	/// </summary>
	public void AchievementDataRequest(bool skipAchievementList, string receiveAchievementRewardCategory, int receiveAchievementRewardTier, Action<AchievementDataResponse> callback)
	{
		// The skip flag is sent as 1 or 0. A null or empty category is sent as "-", so that
		// attribute is never empty. The tier is sent as given.
		new LogEventRequest().SetEventKey("get_achievements").SetEventAttribute("skipAchievementsList", (!skipAchievementList) ? 0 : 1).SetEventAttribute("receiveAchievementCategory", (!string.IsNullOrEmpty(receiveAchievementRewardCategory)) ? receiveAchievementRewardCategory : "-").SetEventAttribute("receiveAchievementTier", receiveAchievementRewardTier).Send(delegate(LogEventResponse resp)
		{
			AchievementDataResponse achievementDataResponse = new AchievementDataResponse();
			if (resp.HasErrors)
			{
				achievementDataResponse.error = resp.Errors.JSON;
			}
			else
			{
				// The definition list is optional. When it is absent, achievements stays unset,
				// but the player achievement data below is still read.
				List<GSData> achievementList = resp.ScriptData.GetGSDataList("achievement_data");
				if (achievementList != null)
				{
					achievementDataResponse.achievements = new AchievementDataResponse.Achievement[achievementList.Count];
					int achievementIndex = 0;
					foreach (GSData achievementData in achievementList)
					{
						List<GSData> gameEventList = achievementData.GetGSDataList("gameEvents");
						List<GSData> currencyRewardList = achievementData.GetGSDataList("currencyRewards");
						string categoryName = achievementData.GetString("category");
						AchievementDataResponse.Achievement.Category category;
						// Category strings are matched exactly. Any other value, including null,
						// falls back to CompleteMoney, so an unknown server category shows up as
						// CompleteMoney.
						if (categoryName == "General")
						{
							category = AchievementDataResponse.Achievement.Category.General;
						}
						else if (categoryName == "Match")
						{
							category = AchievementDataResponse.Achievement.Category.Match;
						}
						else if (categoryName == "Weapon")
						{
							category = AchievementDataResponse.Achievement.Category.Weapon;
						}
						else
						{
							category = AchievementDataResponse.Achievement.Category.CompleteMoney;
						}
						// gameEvents and currencyRewards are sized from their lists, so both lists
						// have to be present in every entry. Tier is read through .Value, so the
						// "tier" key has to be present as well.
						AchievementDataResponse.Achievement achievement = new AchievementDataResponse.Achievement
						{
							category = category,
							group = achievementData.GetString("group"),
							tier = achievementData.GetInt("tier").Value,
							gameEvents = new AchievementDataResponse.Achievement.GameEvent[gameEventList.Count],
							currencyRewards = new AchievementDataResponse.Achievement.CurrencyReward[currencyRewardList.Count]
						};
						int itemIndex = 0;
						foreach (GSData gameEventData in gameEventList)
						{
							achievement.gameEvents[itemIndex++] = new AchievementDataResponse.Achievement.GameEvent
							{
								name = gameEventData.GetString("name"),
								amount = gameEventData.GetInt("amount").Value
							};
						}
						itemIndex = 0;
						foreach (GSData currencyRewardData in currencyRewardList)
						{
							// Each currency reward reads its quantity from the "amount" key,
							// unlike the reward info below, which uses "quantity".
							achievement.currencyRewards[itemIndex++] = new AchievementDataResponse.Achievement.CurrencyReward
							{
								name = currencyRewardData.GetString("name"),
								quantity = currencyRewardData.GetInt("amount").Value
							};
						}
						achievementDataResponse.achievements[achievementIndex++] = achievement;
					}
				}
				// Each key of player_achievement_data maps to an object whose receiveDate is in
				// milliseconds since the Unix epoch; for example, 86400000 becomes one day after
				// the epoch.
				IDictionary<string, object> baseData = resp.ScriptData.GetGSData("player_achievement_data").BaseData;
				achievementDataResponse.playerAchievements = new Dictionary<string, AchievementDataResponse.PlayerAchievement>(baseData.Count);
				foreach (KeyValuePair<string, object> keyValuePair in baseData)
				{
					GSData playerAchievementData = (GSData)keyValuePair.Value;
					achievementDataResponse.playerAchievements.Add(keyValuePair.Key, new AchievementDataResponse.PlayerAchievement
					{
						receiveDate = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds((double)playerAchievementData.GetLong("receiveDate").Value)
					});
				}
				// The reward block is optional. If it has no currencies list, currencies stays
				// null in the RewardInfo that is returned.
				GSData rewardData = resp.ScriptData.GetGSData("achievement_reward");
				if (rewardData != null)
				{
					RewardInfo rewardInfo = new RewardInfo();
					List<GSData> currencyList = rewardData.GetGSDataList("currencies");
					if (currencyList != null)
					{
						rewardInfo.currencies = new RewardInfo.VirtualGood[currencyList.Count];
						for (int i = 0; i < currencyList.Count; i++)
						{
							GSData currencyData = currencyList[i];
							rewardInfo.currencies[i] = new RewardInfo.VirtualGood
							{
								name = currencyData.GetString("name"),
								quantity = currencyData.GetInt("quantity").Value
							};
						}
					}
					achievementDataResponse.achievementRewardInfo = rewardInfo;
				}
			}
			callback(achievementDataResponse);
		});
	}

	/// <summary>
	/// Reads the named list of chest objects into an array in server order. A chest whose
	/// "received" flag is missing counts as not received.
	/// </summary>
	private static QuestDataResponse.PlayerQuestData.Chest[] ParseRewardChests(GSData gsData, string name)
	{
		List<GSData> chestList = gsData.GetGSDataList(name);
		QuestDataResponse.PlayerQuestData.Chest[] array = new QuestDataResponse.PlayerQuestData.Chest[chestList.Count];
		int index = 0;
		foreach (GSData chestData in chestList)
		{
			QuestDataResponse.PlayerQuestData.Chest chest = new QuestDataResponse.PlayerQuestData.Chest
			{
				name = chestData.GetString("name"),
				received = (chestData.GetBoolean("received") != null && chestData.GetBoolean("received").Value)
			};
			array[index++] = chest;
		}
		return array;
	}

	/// <summary>
	/// Claims the named daily quest reward. The callback gets true only when the response has no
	/// errors and contains a true "result"; a missing result counts as false.
	/// </summary>
	public void ReceiveDailyQuestReward(string questName, Action<bool> callback)
	{
		new LogEventRequest().SetEventKey("receive_daily_quest_reward").SetEventAttribute("questName", questName).Send(delegate(LogEventResponse resp)
		{
			if (resp.HasErrors)
			{
				Debug.LogError(resp.Errors.JSON);
				callback(false);
				return;
			}
			callback(resp.ScriptData.GetBoolean("result") != null && resp.ScriptData.GetBoolean("result").Value);
		});
	}

	/// <summary>
	/// Claims the named quest chest. The callback gets null on errors or when "result" is absent;
	/// otherwise it gets the RewardInfo that ParseRewardInfoFromGsData builds from that object.
	/// </summary>
	public void ReceiveQuestChestReward(string chestName, Action<RewardInfo> callback)
	{
		new LogEventRequest().SetEventKey("give_quest_chest_reward").SetEventAttribute("chestName", chestName).Send(delegate(LogEventResponse resp)
		{
			if (resp.HasErrors)
			{
				Debug.LogError(resp.Errors.JSON);
				callback(null);
				return;
			}
			GSData resultData = resp.ScriptData.GetGSData("result");
			if (resultData == null)
			{
				callback(null);
				return;
			}
			RewardInfo obj = GameSparksInitializer.ParseRewardInfoFromGsData(resultData);
			callback(obj);
		});
	}

	/// <summary>
	/// Refreshes the whole local profile from one account-details response. Calls made while
	/// disconnected or unauthorized only set updateProfileRequested. Calls made while a request is
	/// in progress are dropped, so this method keeps at most one request outstanding.
	/// </summary>
	public void UpdateProfile()
	{
		if (this.lobbyNetworkStatus != LobbyNetworkStatus.Connected || !this.IsAuthorized)
		{
			this.updateProfileRequested = true;
			return;
		}
		if (this.requestingProfileStatus == RequestingProfileStatus.InProgress)
		{
			return;
		}
		// The status is set before sending, so a second call that arrives before the response
		// returns early at the check above.
		this.requestingProfileStatus = RequestingProfileStatus.InProgress;
		new AccountDetailsRequest().Send(delegate(AccountDetailsResponse response)
		{
			if (response.HasErrors)
			{
				// On failure the request flag is set again, so the refresh stays pending for
				// whatever code reads updateProfileRequested.
				this.requestingProfileStatus = RequestingProfileStatus.Failed;
				Debug.LogError("UpdateProfile failed! Details: " + response.Errors.JSON);
				this.updateProfileRequested = true;
				return;
			}
			// The flag is cleared and the status set to Success before parsing, so the status
			// reads Success even when the server status check below stops parsing early.
			this.updateProfileRequested = false;
			this.requestingProfileStatus = RequestingProfileStatus.Success;
			this.SetServerStatus(response.ScriptData);
			// When the server version or stack status recorded by SetServerStatus is not valid,
			// the rest of the profile is left as it was.
			if (!LobbyNetworkManager.GetIsServerStatusValid(this.ServerVersion, this.StackStatus))
			{
				return;
			}
			// Falls back to 4 when the server sends no GoldConvertationCost.
			this.GoldConvertationCost = ((response.ScriptData.GetInt("GoldConvertationCost") == null) ? 4 : response.ScriptData.GetInt("GoldConvertationCost").Value);
			this.SetCharactersData(response.ScriptData);
			Client.Main.GameEventManager.Init(response.ScriptData.GetGSData("game_events").JSON);
			this.playerCreationTimestamp = response.ScriptData.GetNumber("playerCreationTime").Value;
			this.localProfile.countOfChangedNames = (int)response.ScriptData.GetNumber("countOfChangedNames").Value;
			this.localProfile.advertisementRewardReceiveCount = response.ScriptData.GetInt("ads_reward_receive_count").Value;
			// The ad reward time is in milliseconds since the Unix epoch and is built with an
			// unspecified DateTime kind. The energy-drink time below is marked UTC and defaults to
			// the epoch itself when adsAvailableTime is missing.
			this.localProfile.advertisementRewardReceiveDatetime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds((double)response.ScriptData.GetLong("ads_reward_last_receive_datetime").Value);
			long value = (response.ScriptData.GetLong("adsAvailableTime") == null) ? 0L : response.ScriptData.GetLong("adsAvailableTime").Value;
			this.localProfile.EnergyDrinkAdsAvailableTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds((double)value);
			this.PlayedMatchCount = response.ScriptData.GetInt("PlayedMatchCount").Value;
			this.MatchInCurrentSessionCount = response.ScriptData.GetInt("MatchCountInSession").Value;
			// When the key is absent, the newsfeed is reset to null rather than keeping an earlier
			// list.
			if (response.ScriptData.ContainsKey("general_newsfeed"))
			{
				this.generalNewsfeed = response.ScriptData.GetStringList("general_newsfeed").ToArray();
			}
			else
			{
				this.generalNewsfeed = null;
			}
			this.localProfile.displayName = response.DisplayName;
			this.localProfile.id = response.UserId;
			this.SetVirtualGoodsInfo(response.ScriptData);
			// Level tables, character upgrade info, craft recipes and rating system info are
			// parsed only on a refresh that finds them empty or null. Later refreshes keep those
			// cached values and re-read only the per-player data.
			if (this.LevelsInfo.MaxLevel == 0)
			{
				this.SetLevelsInfo(response.ScriptData);
			}
			this.localProfile.LevelInfo = new LevelInfoParserGS().GetProfileLevelInfo(response.ScriptData);
			// Missing Gold or Silver currency entries count as 0 before the totals are applied.
			int gold = (response.Currencies.GetInt("Gold") == null) ? 0 : response.Currencies.GetInt("Gold").Value;
			int silver = (response.Currencies.GetInt("Silver") == null) ? 0 : response.Currencies.GetInt("Silver").Value;
			this.UpdateCurrencies(gold, silver, false, false);
			this.SetSkillSetInfo(response.ScriptData);
			this.SetCharCustomizationInfo(response.ScriptData);
			this.UpdateWeeklyEventInfo(response.ScriptData);
			this.UpdateChestSlots(response.ScriptData);
			if (this.characterUpgradeInfo == null)
			{
				this.SetCharacterUpgradeInfo(response.ScriptData);
			}
			CraftSystemParserGS craftSystemParserGS = new CraftSystemParserGS();
			if (this.CraftRecipes == null)
			{
				this.CraftRecipes = craftSystemParserGS.ParseRecipes(response.ScriptData);
			}
			PlayerCraftData playerCraftData = this.localProfile.PlayerCraftData;
			craftSystemParserGS.ParsePlayerData(response.ScriptData, ref playerCraftData);
			this.SetCharacterUpgradeData(response.ScriptData);
			this.localProfile.LocationResourcesInfo = new LocationResourcesParserGS().Parse(response.ScriptData);
			// Linked accounts are rebuilt on every refresh. The array is empty when VkAccount is
			// absent; otherwise it holds a single VK entry with the number stored as text.
			int? vkAccountId = response.ScriptData.GetInt("VkAccount");
			if (vkAccountId == null)
			{
				this.localProfile.linkedAccounts = new Profile.LinkedAccount[0];
			}
			else
			{
				this.localProfile.linkedAccounts = new Profile.LinkedAccount[1];
				this.localProfile.linkedAccounts[0] = new Profile.LinkedAccount
				{
					linkedAccountType = Profile.LinkedAccount.LinkedAccountType.VK,
					id = vkAccountId.ToString()
				};
			}
			// A "GY" external id is appended as an OKAccount entry, so with both ids present the
			// array holds two entries, VK first.
			if (response.ExternalIds.ContainsKey("GY"))
			{
				List<Profile.LinkedAccount> list = new List<Profile.LinkedAccount>(this.localProfile.linkedAccounts.Length + 1);
				list.AddRange(this.localProfile.linkedAccounts);
				list.Add(new Profile.LinkedAccount
				{
					linkedAccountType = Profile.LinkedAccount.LinkedAccountType.OKAccount,
					id = response.ExternalIds.GetString("GY")
				});
				this.localProfile.linkedAccounts = list.ToArray();
			}
			// ratingSystemInfo has to be set by the time the analytics dictionary below reads
			// ratingSystemInfo.score.
			if (this.localProfile.ratingSystemInfo == null)
			{
				this.UpdateRatingSystemInfo(response.ScriptData);
			}
			// ProfileReceived is false only until the first full parse, so PlayerLogin is sent
			// once while ProfileUpdated is sent on every refresh.
			if (!this.ProfileReceived)
			{
				this.SendAnalyticsEvent(new AnalyticsData("PlayerLogin"));
			}
			AnalyticsData analyticsData = new AnalyticsData("ProfileUpdated");
			this.SendAnalyticsEvent(analyticsData);
			this.QuestCampaignConfig = QuestCampaignParserGS.GetConfig(response.ScriptData);
			this.localProfile.QuestCampaignConditions = QuestCampaignParserGS.GetConditions(response.ScriptData);
			VIPStatusInfoParserGS.InitVIPStatusInfo(response.ScriptData);
			this.SetProfileVIPStatus(response.ScriptData);
			// Runs after the game event manager was initialized above, because the check looks up
			// a game event by name.
			this.CheckAndSendSpecialDay1RetEvent();
			this.ProfileReceived = true;
			// Gold and silver are cast to float for the analytics user data; the rating score is
			// passed as stored.
			Dictionary<string, object> userInfo = new Dictionary<string, object>
			{
				{
					"HardCurrency",
					(float)this.localProfile.gold
				},
				{
					"SoftCurrency",
					(float)this.localProfile.silver
				},
				{
					"Rating",
					this.localProfile.ratingSystemInfo.score
				},
				{
					"GameSparksID",
					response.UserId
				},
				{
					"UserName",
					response.DisplayName
				}
			};
			this.SetAnalyticsUserData(userInfo);
			// GetLastLevelUp returning -1 is treated as no recorded level. Otherwise a level-up
			// event is sent whenever the recorded level differs from the profile level, for
			// example recorded 4 and profile 5.
			int lastLevelUp = this.analytics.GetLastLevelUp();
			if (lastLevelUp != -1 && lastLevelUp != this.localProfile.LevelInfo.level)
			{
				this.SendAnalyticLevelUp();
			}
		});
	}

	/// <summary>
	/// Sends the SpecialDay1Ret analytics event when at least three days have passed since player
	/// creation and neither the local PlayerPrefs flag nor a server game event of that name shows
	/// it was already sent.
	/// </summary>
	private void CheckAndSendSpecialDay1RetEvent()
	{
		TimeSpan timeSpan = DateTime.Now - this.PlayerCreationTime;
		if (timeSpan.TotalDays < 3.0 || PlayerPrefs.GetInt(GameEventManager.EventNames.specialDay1RetSent, 0) != 0)
		{
			return;
		}
		GameEventManager.GameEvent gameEvent = default(GameEventManager.GameEvent);
		if (Client.Main.GameEventManager.TryGetDataByName(GameEventManager.EventNames.specialDay1RetSent, out gameEvent))
		{
			return;
		}
		this.SendAnalyticsEvent(new AnalyticsData("SpecialDay1Ret"));
		// The local flag is written before the server is told, and the server request has no
		// callback, so a failed request is not retried from here while the local flag still blocks
		// repeats on this device.
		PlayerPrefs.SetInt(GameEventManager.EventNames.specialDay1RetSent, 1);
		new LogEventRequest().SetEventKey("SetSpecialDay1RetSent").Send(null);
	}

	/// <summary>
	/// Applies per-character upgrade data from "characterUpgradeData". It returns silently when the
	/// key is missing, so responses without it leave the profile's upgrade data untouched.
	/// </summary>
	private void SetCharacterUpgradeData(GSData scriptData)
	{
		if (!scriptData.ContainsKey("characterUpgradeData"))
		{
			return;
		}
		GSData upgradeData = scriptData.GetGSData("characterUpgradeData");
		foreach (string characterKey in upgradeData.BaseData.Keys)
		{
			GSData characterData = upgradeData.GetGSData(characterKey);
			GSData specializationsData = characterData.GetGSData("specializations");
			CharacterUpgradeData characterUpgradeData = new CharacterUpgradeData();
			// Each specialization's entry is keyed by its name and carries its skin and its skill
			// list.
			foreach (string specializationName in specializationsData.BaseData.Keys)
			{
				GSData specializationData = specializationsData.GetGSData(specializationName);
				SpecializationEntry specializationEntry = new SpecializationEntry();
				specializationEntry.name = specializationName;
				specializationEntry.skin = specializationData.GetString("skin");
				specializationEntry.skills = specializationData.GetStringList("skills");
				characterUpgradeData.specializationDict[specializationName] = specializationEntry;
			}
			characterUpgradeData.unlockedItems = characterData.GetStringList("unlockedItems");
			characterUpgradeData.specialization = characterData.GetString("specialization");
			// skillLevels is optional. Its numbers are truncated to int; for example, 3.0 becomes
			// 3.
			if (characterData.ContainsKey("skillLevels"))
			{
				GSData skillLevelsData = characterData.GetGSData("skillLevels");
				foreach (string skillName in skillLevelsData.BaseData.Keys)
				{
					characterUpgradeData.skillLevels[skillName] = (int)skillLevelsData.GetNumber(skillName).Value;
				}
			}
			// The character key is parsed only here, after the entry is built. A numeric key such
			// as "2" maps to (CharacterType)2, while a non-numeric key makes int.Parse throw.
			this.LocalProfile.CharactersUpgradeData.SetCharacterData((CharacterType)int.Parse(characterKey), characterUpgradeData);
		}
	}

	/// <summary>
	/// Equips a specialization. On success the returned upgrade data is applied; a "timeout" error
	/// is only logged as a warning, and any other error throws inside the response delegate.
	/// </summary>
	public void EquipSpecializationRequest(CharacterType characterType, string specialization)
	{
		new LogEventRequest().SetEventKey("equip_specialization").SetEventAttribute("name", specialization).SetEventAttribute("characterType", (int)characterType).Send(delegate(LogEventResponse resp)
		{
			if (!resp.HasErrors)
			{
				this.SetCharacterUpgradeData(resp.ScriptData);
				return;
			}
			if (resp.Errors.GetString("error") != null && resp.Errors.GetString("error").Equals("timeout"))
			{
				Debug.LogWarning(resp.Errors.JSON);
				return;
			}
			throw new Exception(resp.Errors.JSON);
		});
	}

	/// <summary>
	/// Unlocks an upgrade item and, on success, re-reads virtual goods and upgrade data. The
	/// callback runs after success or a timeout, but not when another error throws first.
	/// </summary>
	public void UnlockUpgradeItem(CharacterType characterType, string item, Action callback)
	{
		new LogEventRequest().SetEventKey("unlock_upgrade_item").SetEventAttribute("name", item).SetEventAttribute("characterType", (int)characterType).Send(delegate(LogEventResponse resp)
		{
			if (!resp.HasErrors)
			{
				this.SetVirtualGoodsInfo(resp.ScriptData);
				this.SetCharacterUpgradeData(resp.ScriptData);
			}
			else
			{
				if (resp.Errors.GetString("error") != null && resp.Errors.GetString("error").Equals("timeout"))
				{
					Debug.LogWarning(resp.Errors.JSON);
				}
				else
				{
					throw new Exception(resp.Errors.JSON);
				}
			}
			if (callback != null)
			{
				callback();
			}
		});
	}

	/// <summary>
	/// Equips a skill into the given slot for a specialization; success, timeout and error handling
	/// match EquipSpecializationRequest.
	/// </summary>
	public void EquipSkill(CharacterType characterType, string name, int slot, string specialization)
	{
		new LogEventRequest().SetEventKey("equip_skill").SetEventAttribute("name", name).SetEventAttribute("characterType", (int)characterType).SetEventAttribute("slot", slot).SetEventAttribute("specialization", specialization).Send(delegate(LogEventResponse resp)
		{
			if (!resp.HasErrors)
			{
				this.SetCharacterUpgradeData(resp.ScriptData);
				return;
			}
			if (resp.Errors.GetString("error") != null && resp.Errors.GetString("error").Equals("timeout"))
			{
				Debug.LogWarning(resp.Errors.JSON);
				return;
			}
			throw new Exception(resp.Errors.JSON);
		});
	}

	/// <summary>
	/// Upgrades a skill. Success also refreshes virtual goods and currencies from the same
	/// response; timeout and error handling match the other upgrade requests.
	/// </summary>
	public void UpgradeSkill(CharacterType characterType, string name)
	{
		new LogEventRequest().SetEventKey("upgrade_skill").SetEventAttribute("name", name).SetEventAttribute("characterType", (int)characterType).Send(delegate(LogEventResponse resp)
		{
			if (!resp.HasErrors)
			{
				this.SetCharacterUpgradeData(resp.ScriptData);
				this.SetVirtualGoodsInfo(resp.ScriptData);
				this.ParseAndUpdateCurrencies(resp.ScriptData, true, true);
				return;
			}
			if (resp.Errors.GetString("error") != null && resp.Errors.GetString("error").Equals("timeout"))
			{
				Debug.LogWarning(resp.Errors.JSON);
				return;
			}
			throw new Exception(resp.Errors.JSON);
		});
	}

	/// <summary>
	/// Requests fresh weekly event info unless a request sent by this method is still in progress.
	/// </summary>
	public void UpdateWeeklyEventInfo()
	{
		if (this.weeklyEventUpdateStatus == GameSparksInitializer.UpdateWeeklyEventStatus.InProgress)
		{
			return;
		}
		this.weeklyEventUpdateStatus = GameSparksInitializer.UpdateWeeklyEventStatus.InProgress;
		new LogEventRequest().SetEventKey("get_weekly_event_info").Send(delegate(LogEventResponse resp)
		{
			// The status is reset first, so a timeout or a thrown error still lets the next call
			// send.
			this.weeklyEventUpdateStatus = GameSparksInitializer.UpdateWeeklyEventStatus.Default;
			if (!resp.HasErrors)
			{
				this.UpdateWeeklyEventInfo(resp.ScriptData);
				return;
			}
			if (resp.Errors.GetString("error") != null && resp.Errors.GetString("error").Equals("timeout"))
			{
				Debug.LogWarning(resp.Errors.JSON);
				return;
			}
			throw new Exception(resp.Errors.JSON);
		});
	}

	/// <summary>
	/// Returns the default value for an empty string or the literal "null". Otherwise it
	/// deserializes with JsonUtility and flags the first participant whose id equals the local
	/// profile id as the local player.
	/// </summary>
	private WeeklyEventInfo ParseWeeklyEventInfo(string infoJson)
	{
		if (string.IsNullOrEmpty(infoJson) || infoJson.Equals("null"))
		{
			return default(WeeklyEventInfo);
		}
		WeeklyEventInfo result = JsonUtility.FromJson<WeeklyEventInfo>(infoJson);
		for (int i = 0; i < result.participants.Length; i++)
		{
			if (result.participants[i].id == this.localProfile.id)
			{
				result.participants[i].isLocalPlayer = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Both the current and the last weekly event JSON strings have to be non-empty. If either is
	/// missing, neither is updated and OnWeeklyEventInfoUpdate is not raised.
	/// </summary>
	private void UpdateWeeklyEventInfo(GSData scriptData)
	{
		string curInfoJson = scriptData.GetString("curWeeklyEventInfo");
		string lastInfoJson = scriptData.GetString("lastWeeklyEventInfo");
		if (string.IsNullOrEmpty(curInfoJson) || string.IsNullOrEmpty(lastInfoJson))
		{
			return;
		}
		this.localProfile.curWeeklyEventInfo = this.ParseWeeklyEventInfo(curInfoJson);
		this.localProfile.lastWeeklyEventInfo = this.ParseWeeklyEventInfo(lastInfoJson);
		LeaderboardParticipant[] participants = this.localProfile.curWeeklyEventInfo.participants;
		if (participants != null)
		{
			// isLocalPlayer is set by ParseWeeklyEventInfo only on the entry matching the local
			// id, so tournament place and score are sent to analytics only when that flag is
			// present.
			LeaderboardParticipant leaderboardParticipant = participants.FirstOrDefault((LeaderboardParticipant info) => info.id == this.localProfile.id);
			if (leaderboardParticipant.isLocalPlayer)
			{
				Dictionary<string, object> analyticsUserData = new Dictionary<string, object>
				{
					{
						"TournamentPlace",
						(float)leaderboardParticipant.rank
					},
					{
						"TournamentScore",
						(float)leaderboardParticipant.score
					}
				};
				this.SetAnalyticsUserData(analyticsUserData);
			}
		}
		// endTime is reduced by ServerTimeDiff in milliseconds; with a diff of 2 seconds it drops
		// by 2000. Only the current event is adjusted, and this runs on every update, even when
		// participants is null.
		this.localProfile.curWeeklyEventInfo.endTime -= (long)this.ServerTimeDiff.TotalMilliseconds;
		if (this.OnWeeklyEventInfoUpdate != null)
		{
			this.OnWeeklyEventInfoUpdate();
		}
	}

	/// <summary>
	/// Converts the VIP end time to whole seconds since the Unix epoch for analytics, so one day
	/// after the epoch gives 86400. It then initializes the profile's VIP status with the same UTC
	/// end time.
	/// </summary>
	private void SetProfileVIPStatus(GSData scriptData)
	{
		DateTime vipStatusEndTimeUtc = VIPStatusInfoParserGS.GetVIPStatusEndTimeUTC(scriptData);
		Dictionary<string, object> userInfo = new Dictionary<string, object>();
		int value = (int)(vipStatusEndTimeUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		userInfo.Add("VIPStatusEndTimestamp", value);
		this.SetAnalyticsUserData(userInfo);
		this.localProfile.vipStatusInfo.Initialize(vipStatusEndTimeUtc);
	}
}
