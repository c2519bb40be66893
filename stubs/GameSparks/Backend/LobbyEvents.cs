// Stand-in for the game's lobby server scripts (the GameSparks cloud code behind each LogEventRequest event key): each key
// reads or changes the one account in LobbyBackend and answers in the script-data fields the game's parsers read; not the game's server code.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Backend {
	static class LobbyEvents {
		static JObject Account => LobbyBackend.Account;
		static JObject Config => LobbyBackend.Config;

		static readonly Dictionary<string, Func<GSData, GSData>> handlers = new Dictionary<string, Func<GSData, GSData>> {
			{ "get_quest_data", GetQuestData },
			{ "receive_daily_quest_reward", ReceiveDailyQuestReward },
			{ "give_quest_chest_reward", GiveQuestChestReward },
			{ "get_season_data", GetSeasonData },
			{ "receive_season_reward", ReceiveSeasonReward },
			{ "receive_all_battle_pass_reward", ReceiveAllBattlePassReward },
			{ "purchase_season_tier", PurchaseSeasonTier },
			{ "get_achievements", GetAchievements },
			{ "GetLevelUpReward", GetLevelUpReward },
			{ "GiveAdsEnergyDrinkReward", GiveAdsEnergyDrinkReward },
			{ "UseEnergyDrink", UseEnergyDrink },
			{ "receive_character_resources", ReceiveCharacterResources },
			{ "speed_up_character", SpeedUpCharacter },
			{ "ReceiveCharacterCurrencyResources", ReceiveCharacterCurrencyResources },
			{ "give_advertisement_reward_in_shop", GiveAdvertisementRewardInShop },
			{ "increase_played_match_count", IncreasePlayedMatchCount },
			{ "equip_specialization", EquipSpecialization },
			{ "unlock_upgrade_item", UnlockUpgradeItem },
			{ "equip_skill", EquipSkill },
			{ "upgrade_skill", UpgradeSkill },
			{ "get_weekly_event_info", r => Weekly() },
			{ "weekly_event_sign_up_request", WeeklyEventSignUp },
			{ "get_weekly_event_reward_request", GetWeeklyEventReward },
			{ "get_random_names", r => LobbyBackend.Script(new JObject { ["user_names"] = Config["randomNames"].DeepClone() }) },
			{ "BuyVirtualGoods", BuyVirtualGoods },
			{ "convert_currency", ConvertCurrency },
			{ "change_name", ChangeName },
			{ "link_vk_account", LinkVkAccount },
			{ "SetSpecialDay1RetSent", SetSpecialDay1RetSent },
			{ "StartCrafting", StartCrafting },
			{ "ReceiveCraftingResult", ReceiveCraftingResult },
			{ "StartQuestCampaignChapter", StartQuestCampaignChapter },
			{ "FinishQuestCampaignEntity", FinishQuestCampaignEntity },
			{ "get_server_time", r => LobbyBackend.Script(new JObject { ["serverTime"] = LobbyBackend.Now() }) },
			{ "open_chest", OpenChest },
			{ "set_skill_slot", SetSkillSlot },
			{ "set_char_customization_item", SetCharCustomizationItem },
			{ "activate_vip_item", ActivateVIPItem }
		};

		// A request that changed the currencies and answers without them is followed by the currenciesInfo message.
		internal static GSData Handle(GSData request) {
			string key = request.GetString("eventKey") ?? "";
			var currencies = Account["currencies"].DeepClone();
			var answer = handlers.TryGetValue(key, out var handler) ? handler(request) : LobbyBackend.Error("eventKey", "UNRECOGNISED");
			if (!JToken.DeepEquals(currencies, Account["currencies"]) && answer.GetGSData("scriptData")?.GetInt("goldCurrencyAmount") == null) LobbyBackend.CurrenciesInfo();
			return answer;
		}

		static GSData Result(bool result) => LobbyBackend.Script(new JObject { ["result"] = result });

		static JObject Character(GSData request, string key) => (JObject)Account["charactersData"][request.GetInt(key) ?? 0];

		static JObject UpgradeData(GSData request) => (JObject)Account["characterUpgradeData"][(request.GetInt("characterType") ?? 0).ToString()];

		static GSData UpgradeAnswer(params Action<JObject>[] blocks) {
			var sd = new JObject { ["characterUpgradeData"] = Account["characterUpgradeData"].DeepClone() };
			foreach (var block in blocks) block(sd);
			return LobbyBackend.Script(sd);
		}

		static bool EventsReached(JToken gameEvents, JToken startCounts) {
			foreach (var e in gameEvents) {
				string name = (string)e["name"];
				long count = (long?)Account["gameEvents"][name]?["count"] ?? 0;
				long start = (long?)startCounts?[name]?["startCount"] ?? 0;
				if (count - start < (long)e["amount"]) return false;
			}
			return true;
		}

		// --- quests ---

		static GSData GetQuestData(GSData request) {
			var quests = (JObject)Account["quests"];
			if (request.GetInt("forceGiveNextQuests") == 1) {
				var running = new JObject();
				foreach (var quest in Config["quests"]) {
					var onStart = new JObject();
					foreach (var e in quest["difficulty"][(int)quest["minDifficulty"]]["gameEvents"]) {
						string name = (string)e["name"];
						onStart[name] = new JObject { ["startCount"] = (long?)Account["gameEvents"][name]?["count"] ?? 0 };
					}
					running[(string)quest["name"]] = new JObject { ["difficulty"] = quest["minDifficulty"], ["received"] = false, ["gameEventsOnStart"] = onStart };
				}
				quests["runningQuests"] = running;
				quests["dailyActivityPoints"] = 0;
				foreach (var chest in quests["dailyRewardChests"]) chest["received"] = false;
			}
			var playerQuestData = (JObject)quests.DeepClone();
			playerQuestData["totalQuestCountParts"] = Config["totalQuestCountParts"].DeepClone();
			var sd = new JObject { ["game_events"] = Account["gameEvents"].DeepClone(), ["player_quest_data"] = playerQuestData };
			if (request.GetInt("skipQuestList") != 1) {
				sd["quest_data"] = Config["quests"].DeepClone();
				sd["quest_rewards"] = Config["questRewards"].DeepClone();
			}
			return LobbyBackend.Script(sd);
		}

		// A quest done (its game events counted up to the amounts since it started) gives its points once.
		static GSData ReceiveDailyQuestReward(GSData request) {
			string name = request.GetString("questName") ?? "";
			var running = Account["quests"]["runningQuests"][name];
			var quest = Config["quests"].FirstOrDefault(q => (string)q["name"] == name);
			if (running == null || quest == null || (bool)running["received"]) return Result(false);
			var difficulty = quest["difficulty"][(int)running["difficulty"]];
			if (!EventsReached(difficulty["gameEvents"], running["gameEventsOnStart"])) return Result(false);
			running["received"] = true;
			var quests = (JObject)Account["quests"];
			foreach (string points in new[] { "dailyActivityPoints", "weeklyActivityPoints", "allTimeActivityPoints" }) {
				quests[points] = (int)quests[points] + (int)difficulty["reward"];
			}
			LobbyBackend.Grant(new JObject { ["battleTokens"] = difficulty["battleTokens"] ?? 0 });
			return Result(true);
		}

		// A chest opens once its list's points reach its requirement; it gives each reward's minimum.
		static GSData GiveQuestChestReward(GSData request) {
			string name = request.GetString("chestName") ?? "";
			var quests = Account["quests"];
			bool weekly = quests["weeklyRewardChests"].Any(c => (string)c["name"] == name);
			var chest = quests[weekly ? "weeklyRewardChests" : "dailyRewardChests"].FirstOrDefault(c => (string)c["name"] == name);
			var reward = Config["questRewards"].FirstOrDefault(r => (string)r["name"] == name);
			int points = (int)quests[weekly ? "weeklyActivityPoints" : "dailyActivityPoints"];
			if (chest == null || reward == null || (bool)chest["received"] || points < (int)reward["needPointsToReceive"]) {
				return LobbyBackend.Script(new JObject());
			}
			chest["received"] = true;
			var given = new JObject {
				["currencies"] = new JArray(((JObject)reward["currency_reward"]).Properties().Select(p => new JObject { ["name"] = p.Name, ["quantity"] = p.Value["min"] })),
				["items"] = new JArray(((JObject)reward["item_reward"]).Properties().Select(p => new JObject { ["name"] = p.Name, ["quantity"] = p.Value["min"] })),
				["experience"] = reward["experience_reward"]["min"],
				["battleTokens"] = reward["battle_token_reward"] ?? 0
			};
			LobbyBackend.Grant(given);
			return LobbyBackend.Script(new JObject { ["result"] = given });
		}

		// --- season ---

		static int TokensPerTier => (int)Config["season"]["tokensPerTier"];

		static int TierCount => ((JArray)Config["season"]["rewards"]).Count;

		static int ReachedTiers() => Math.Min((int)Account["season"]["battleTokens"] / TokensPerTier, TierCount);

		// The current tier and the tokens towards it, as the client reads them: once every tier is reached, the last tier full.
		static GSData GetSeasonData(GSData request) {
			var season = Account["season"];
			bool allReached = ReachedTiers() == TierCount;
			var sd = new JObject {
				["battle_token_amount"] = allReached ? TokensPerTier : (int)season["battleTokens"] % TokensPerTier,
				["current_tier"] = allReached ? TierCount - 1 : ReachedTiers(),
				["received_reward_tier_count"] = new JObject { ["basicPass"] = season["receivedBasic"], ["battlePass"] = season["receivedBattlePass"] },
				["is_battle_pass_received"] = (bool)season["battlePass"] ? 1 : 0
			};
			if (request.GetInt("sendMeta") == 1) {
				sd["season_reward_data"] = Config["season"]["rewards"].DeepClone();
				sd["season_end_time"] = Config["season"]["endTime"];
			}
			return LobbyBackend.Script(sd);
		}

		// Gives the next rewards in tier order: up to count basic rewards from tier on, each of a tier already reached.
		static GSData ReceiveSeasonReward(GSData request) {
			var season = Account["season"];
			int tier = request.GetInt("tier") ?? 0, count = request.GetInt("count") ?? 1, given = 0;
			for (int t = tier; t < tier + count && t < ReachedTiers() && t == (int)season["receivedBasic"]; t++) {
				LobbyBackend.Grant((JObject)Config["season"]["rewards"][t]["basic_reward"]);
				season["receivedBasic"] = t + 1;
				given++;
			}
			return LobbyBackend.Script(new JObject { ["result"] = given });
		}

		static GSData ReceiveAllBattlePassReward(GSData request) {
			var season = Account["season"];
			int given = 0;
			if ((bool)season["battlePass"]) {
				for (int t = (int)season["receivedBattlePass"]; t < ReachedTiers(); t++, given++) {
					LobbyBackend.Grant((JObject)Config["season"]["rewards"][t]["battle_pass_reward"]);
				}
				season["receivedBattlePass"] = ReachedTiers();
			}
			return LobbyBackend.Script(new JObject { ["result"] = given });
		}

		// Packs are keyed by the tiers they add (the Shop's tierAdd).
		static GSData PurchaseSeasonTier(GSData request) {
			var pack = Config["seasonTierPacks"][(request.GetInt("pack") ?? 0).ToString()];
			if (pack == null || LobbyBackend.Currency("Gold") < (int)pack["gold"]) return LobbyBackend.Script(new JObject { ["result"] = 0 });
			LobbyBackend.AddCurrency("Gold", -(int)pack["gold"]);
			LobbyBackend.Grant(new JObject { ["battleTokens"] = (request.GetInt("pack") ?? 0) * TokensPerTier });
			return LobbyBackend.Script(new JObject { ["result"] = 1 });
		}

		// --- achievements ---

		// An achievement (group and tier) whose game events are reached can be received once; "-" asks for none.
		static GSData GetAchievements(GSData request) {
			var received = (JObject)Account["achievements"];
			var sd = new JObject();
			string group = request.GetString("receiveAchievementCategory") ?? "-";
			int tier = request.GetInt("receiveAchievementTier") ?? 0;
			var achievement = Config["achievements"].FirstOrDefault(a => (string)a["group"] == group && (int)a["tier"] == tier);
			string key = group + "_" + tier;
			if (achievement != null && received[key] == null && EventsReached(achievement["gameEvents"], null)) {
				received[key] = new JObject { ["receiveDate"] = LobbyBackend.Now() };
				var currencies = new JArray(achievement["currencyRewards"].Select(c => new JObject { ["name"] = c["name"], ["quantity"] = c["amount"] }));
				LobbyBackend.Grant(new JObject { ["currencies"] = currencies });
				sd["achievement_reward"] = new JObject { ["currencies"] = currencies };
			}
			if (request.GetInt("skipAchievementsList") != 1) sd["achievement_data"] = Config["achievements"].DeepClone();
			sd["player_achievement_data"] = received.DeepClone();
			return LobbyBackend.Script(sd);
		}

		// --- levels, ads, energy, characters ---

		static GSData GetLevelUpReward(GSData request) {
			int level = request.GetInt("levelNum") ?? 0;
			var rewards = (JArray)Account["level"]["levelRewards"];
			var waiting = rewards.FirstOrDefault(l => (int)l == level);
			if (waiting == null) return LobbyBackend.Error("levelNum", "NO_REWARD");
			waiting.Remove();
			var levelInfo = Config["levels"].First(l => (int)l["level"] == level);
			LobbyBackend.Grant(new JObject { ["currencies"] = levelInfo["currenciesReward"].DeepClone(), ["vgoods"] = levelInfo["vGoodsReward"].DeepClone() });
			var sd = new JObject();
			LobbyBackend.Level(sd);
			LobbyBackend.Weekly(sd);
			LobbyBackend.Rating(sd);
			LobbyBackend.VirtualGoods(sd);
			LobbyBackend.Currencies(sd);
			LobbyBackend.SkillSet(sd);
			return LobbyBackend.Script(sd);
		}

		static GSData GiveAdsEnergyDrinkReward(GSData request) {
			long now = LobbyBackend.Now();
			if (now < (long)Account["energyDrinkAdsAvailableTime"]) return LobbyBackend.Error("error", "ADS_REWARD_NOT_AVAILABLE");
			string drink = (string)Config["energyDrink"]["name"];
			LobbyBackend.AddGood(drink, 1);
			Account["energyDrinkAdsAvailableTime"] = now + (long)Config["energyDrink"]["adsCooldownMs"];
			return LobbyBackend.Script(new JObject { ["energyDrinkName"] = drink, ["adsAvailableTime"] = Account["energyDrinkAdsAvailableTime"] });
		}

		static GSData UseEnergyDrink(GSData request) {
			string drink = request.GetString("vGoodName") ?? "";
			var character = Character(request, "character");
			if (LobbyBackend.Good(drink) < 1) return Result(false);
			LobbyBackend.AddGood(drink, -1);
			character["energy"] = Config["characterDefaults"]["maxEnergy"];
			character["lastEnergyRefreshTime"] = LobbyBackend.Now();
			return LobbyBackend.Script(new JObject { ["result"] = true, ["characterEnergy"] = character["energy"] });
		}

		// The resources a character brought back move into the player's goods.
		static GSData ReceiveCharacterResources(GSData request) {
			var goods = (JObject)Character(request, "character")["resources"]["vGoods"];
			if (!goods.HasValues) return Result(false);
			foreach (var good in goods.Properties()) LobbyBackend.AddGood(good.Name, (int)good.Value);
			goods.RemoveAll();
			return Result(true);
		}

		// A travelling character is back at once, for energy unless VIP status is on.
		static GSData SpeedUpCharacter(GSData request) {
			var character = Character(request, "character");
			long now = LobbyBackend.Now();
			if ((long)character["moveFinishTime"] <= now) return Result(false);
			character["moveStartTime"] = 0;
			character["moveFinishTime"] = 0;
			if ((long)Account["vipStatusEndTime"] <= now) {
				character["energy"] = Math.Max(0, (int)character["energy"] - (int)Config["characterDefaults"]["fastTravelCost"]);
			}
			character["lastEnergyRefreshTime"] = now;
			return Result(true);
		}

		// The last match's silver, doubled after an advertisement, once.
		static GSData ReceiveCharacterCurrencyResources(GSData request) {
			int silver = (int)Account["pendingMatchSilver"];
			if (silver <= 0) return Result(false);
			LobbyBackend.AddCurrency("Silver", silver * (request.GetInt("adsReward") == 1 ? 2 : 1));
			Account["pendingMatchSilver"] = 0;
			return Result(true);
		}

		static GSData GiveAdvertisementRewardInShop(GSData request) {
			var reward = Config["shopAdsReward"];
			LobbyBackend.AddCurrency("Silver", (int)reward["silver"]);
			LobbyBackend.AddGood((string)reward["skill"], 1);
			Account["adsRewardReceiveCount"] = (int)Account["adsRewardReceiveCount"] + 1;
			Account["adsRewardLastReceiveDatetime"] = LobbyBackend.Now();
			return LobbyBackend.Script(new JObject { ["silver_count"] = reward["silver"], ["reward_skill"] = reward["skill"] });
		}

		static GSData IncreasePlayedMatchCount(GSData request) {
			Account["playedMatchCount"] = (int)Account["playedMatchCount"] + 1;
			Account["matchCountInSession"] = (int)Account["matchCountInSession"] + 1;
			return LobbyBackend.Script(new JObject { ["PlayedMatchCount"] = Account["playedMatchCount"], ["MatchCountInSession"] = Account["matchCountInSession"] });
		}

		static GSData EquipSpecialization(GSData request) {
			var data = UpgradeData(request);
			string name = request.GetString("name") ?? "";
			if (data["specializations"][name] == null) return LobbyBackend.Error("name", "UNKNOWN_SPECIALIZATION");
			data["specialization"] = name;
			return UpgradeAnswer();
		}

		// An unlock costs the character's cards the client shows for its next level (characterLevelMap's cardsToUnlock at the
		// count unlocked so far), refused when short. Unlocking "<specialization><n>" opens that specialization for the character.
		static GSData UnlockUpgradeItem(GSData request) {
			var data = UpgradeData(request);
			string name = request.GetString("name") ?? "";
			int character = request.GetInt("characterType") ?? 0;
			var unlocked = (JArray)data["unlockedItems"];
			if (unlocked.Any(i => (string)i == name)) return LobbyBackend.Error("name", "ALREADY_UNLOCKED");
			int? cost = (int?)Config["characterLevelMap"][character]["cardsToUnlock"].ElementAtOrDefault(unlocked.Count);
			if (cost == null || LobbyBackend.Good("Character" + character) < cost) return LobbyBackend.Error("error", "INSUFFICIENT_CARDS");
			LobbyBackend.AddGood("Character" + character, -cost.Value);
			unlocked.Add(name);
			string specialization = name.TrimEnd("0123456789".ToCharArray());
			bool isSpecialization = Config["customizationList"].Any(c => (string)c["name"] == specialization && c["props"]["characterType"] != null);
			if (isSpecialization && data["specializations"][specialization] == null) {
				data["specializations"][specialization] = new JObject { ["skin"] = "", ["skills"] = new JArray("", "", "") };
			}
			return UpgradeAnswer(LobbyBackend.VirtualGoods);
		}

		static GSData EquipSkill(GSData request) {
			var specialization = UpgradeData(request)["specializations"][request.GetString("specialization") ?? ""];
			int slot = request.GetInt("slot") ?? -1;
			if (specialization == null || slot < 0) return LobbyBackend.Error("slot", "INVALID");
			var skills = (JArray)specialization["skills"];
			while (skills.Count <= slot) skills.Add("");
			skills[slot] = request.GetString("name") ?? "";
			return UpgradeAnswer();
		}

		// Raising a skill from level n costs skillUpgradeInfo[n], the entry the client reads for level n + 1: Silver from the
		// currencies, anything else from the goods.
		static GSData UpgradeSkill(GSData request) {
			var data = UpgradeData(request);
			string name = request.GetString("name") ?? "";
			var levels = (JObject)data["skillLevels"];
			int level = (int?)levels[name] ?? 1;
			var cost = (JObject)Config["skillUpgradeInfo"].ElementAtOrDefault(level);
			if (cost == null) return LobbyBackend.Error("name", "MAX_LEVEL");
			bool Has(JProperty p) => p.Name == "Silver" || p.Name == "Gold" ? LobbyBackend.Currency(p.Name) >= (int)p.Value : LobbyBackend.Good(p.Name) >= (int)p.Value;
			if (!cost.Properties().All(Has)) return LobbyBackend.Error("error", "INSUFFICIENT_RESOURCES");
			foreach (var p in cost.Properties()) {
				if (p.Name == "Silver" || p.Name == "Gold") LobbyBackend.AddCurrency(p.Name, -(int)p.Value);
				else LobbyBackend.AddGood(p.Name, -(int)p.Value);
			}
			levels[name] = level + 1;
			return UpgradeAnswer(LobbyBackend.VirtualGoods, LobbyBackend.Currencies);
		}

		// --- weekly tournament ---

		static GSData Weekly() {
			var sd = new JObject();
			LobbyBackend.Weekly(sd);
			return LobbyBackend.Script(sd);
		}

		// Signs the player up for the tournament running now, unless already in it.
		static GSData WeeklyEventSignUp(GSData request) {
			var weekly = LobbyBackend.WeeklyState();
			if (weekly["current"].Type == JTokenType.Null) {
				long period = (long)Config["weeklyEvent"]["durationMs"], id = LobbyBackend.Now() / period;
				weekly["current"] = new JObject { ["id"] = id, ["endTime"] = (id + 1) * period, ["score"] = 0 };
			}
			return Weekly();
		}

		// The last tournament's reward, by the player's place, is paid once.
		static GSData GetWeeklyEventReward(GSData request) {
			var last = LobbyBackend.WeeklyState()["last"];
			var reward = LobbyBackend.WeeklyReward();
			if (last.Type == JTokenType.Null || (bool)last["rewardReceived"] || reward == null) return LobbyBackend.Error("error", "NO_REWARD");
			LobbyBackend.Grant((JObject)reward["reward"]);
			last["rewardReceived"] = true;
			var sd = new JObject();
			LobbyBackend.VirtualGoods(sd);
			LobbyBackend.Currencies(sd);
			LobbyBackend.SkillSet(sd);
			LobbyBackend.Weekly(sd);
			return LobbyBackend.Script(sd);
		}

		// --- shop ---

		// Silver costs gold at GoldConvertationCost silver a gold (as the client counts it), other goods their gold price.
		static GSData BuyVirtualGoods(GSData request) {
			var goods = request.GetGSData("vGoods") ?? new GSData();
			int rate = (int)Config["goldConvertationCost"], gold = 0;
			foreach (string code in goods.BaseData.Keys) {
				int amount = goods.GetInt(code) ?? 0;
				var good = LobbyBackend.CatalogueGood(code);
				if (code != "Silver" && good == null) return Result(false);
				gold += code == "Silver" ? (int)Math.Ceiling((double)(amount / rate)) : (int)good["currencyCosts"]["Gold"] * amount;
			}
			if (LobbyBackend.Currency("Gold") < gold) return Result(false);
			LobbyBackend.AddCurrency("Gold", -gold);
			foreach (string code in goods.BaseData.Keys) {
				if (code == "Silver") LobbyBackend.AddCurrency("Silver", goods.GetInt(code) ?? 0);
				else LobbyBackend.AddGood(code, goods.GetInt(code) ?? 0);
			}
			return Result(true);
		}

		static GSData ConvertCurrency(GSData request) {
			var pack = Config["silverPacks"][request.GetString("pack") ?? ""];
			if (pack == null) return LobbyBackend.Error("pack", "UNRECOGNISED");
			if (LobbyBackend.Currency("Gold") < (int)pack["gold"]) return LobbyBackend.Error("error", "INSUFFICIENT_FUNDS");
			LobbyBackend.AddCurrency("Gold", -(int)pack["gold"]);
			LobbyBackend.AddCurrency("Silver", (int)pack["silver"]);
			return LobbyBackend.Script(new JObject { ["currencies"] = new JArray(new JObject { ["name"] = "Silver", ["quantity"] = pack["silver"] }) });
		}

		// --- account ---

		// Every change after the first costs silver.
		static GSData ChangeName(GSData request) {
			string name = (request.GetString("name") ?? "").Trim();
			var rules = Config["nameChange"];
			bool forbidden = rules["forbidden"].Any(f => name.IndexOf((string)f, StringComparison.OrdinalIgnoreCase) >= 0);
			if (name.Length < (int)rules["minLength"] || name.Length > (int)rules["maxLength"] || forbidden) {
				return LobbyBackend.Error("change_name_error", name);
			}
			if (request.GetInt("check_only") == 1) return LobbyBackend.Script(new JObject { ["result"] = "success_checked" });
			int changes = (int)Account["countOfChangedNames"] + 1;
			if (changes > 1) {
				if (LobbyBackend.Currency("Silver") < (int)rules["cost"]) return LobbyBackend.Script(new JObject { ["result"] = "change_error" });
				LobbyBackend.AddCurrency("Silver", -(int)rules["cost"]);
			}
			Account["countOfChangedNames"] = changes;
			Account["displayName"] = name;
			return LobbyBackend.Script(new JObject { ["result"] = "success_changed", ["name"] = name, ["countOfChangedNames"] = changes });
		}

		// The VK token can't be checked here; it links a VK account to this one. Result 1: linked now, 2: it already was.
		static GSData LinkVkAccount(GSData request) {
			if (string.IsNullOrEmpty(request.GetString("vk_access_token"))) return LobbyBackend.Error("vk_access_token", "REQUIRED");
			bool linked = Account["vkAccount"].Type != JTokenType.Null;
			if (!linked) Account["vkAccount"] = 1;
			return LobbyBackend.Script(new JObject {
				["result"] = linked ? 2 : 1,
				["name"] = Account["displayName"],
				["login"] = Account["userName"],
				["password"] = Account["password"]
			});
		}

		static GSData SetSpecialDay1RetSent(GSData request) {
			Account["gameEvents"]["specialDay1RetSent"] = new JObject { ["count"] = 1, ["lastReceiveDate"] = LobbyBackend.Now() };
			return LobbyBackend.Script(new JObject());
		}

		// --- craft ---

		static GSData StartCrafting(GSData request) {
			string name = request.GetString("recipeName") ?? "";
			var recipe = Config["craft"]["recipes"][name];
			var craft = Account["craft"];
			if (recipe == null || craft["result"].Type != JTokenType.Null) return Result(false);
			var resources = ((JObject)recipe["resources"]).Properties();
			if (resources.Any(r => LobbyBackend.Good(r.Name) < (int)r.Value)) return Result(false);
			foreach (var r in resources) LobbyBackend.AddGood(r.Name, -(int)r.Value);
			craft["result"] = name;
			// A second past the duration, as the client counts the finish it shows (GameSparksInitializer.StartCraft).
			craft["finishTimestamp"] = LobbyBackend.Now() + (long)recipe["duration"] + 1000;
			return Result(true);
		}

		// A craft not yet finished can be finished at once for gold: speedUpCost a minute left, rounded up, as the client's label counts it.
		static GSData ReceiveCraftingResult(GSData request) {
			var craft = Account["craft"];
			if (craft["result"].Type == JTokenType.Null) return Result(false);
			long left = (long)craft["finishTimestamp"] - LobbyBackend.Now();
			if (left > 0) {
				if (request.GetInt("speedUp") != 1) return Result(false);
				int gold = (int)Math.Ceiling((int)Config["craft"]["speedUpCost"] * left / 60000.0);
				if (LobbyBackend.Currency("Gold") < gold) return Result(false);
				LobbyBackend.AddCurrency("Gold", -gold);
			}
			LobbyBackend.AddGood((string)craft["result"], 1);
			craft["result"] = null;
			craft["finishTimestamp"] = 0;
			var sd = new JObject { ["result"] = true };
			LobbyBackend.Currencies(sd);
			return LobbyBackend.Script(sd);
		}

		// --- chests, boosters, customization, VIP ---

		// A chest opens free once less than 5 minutes are left (as ChestSlotInfo.GetCrackingCost counts), earlier only forcibly
		// for 0.14 gold a minute left, up to its crackingTime; its reward goes to the account. An emptied slot means an
		// earlier request opened it.
		static GSData OpenChest(GSData request) {
			var slots = (JArray)Account["chestSlots"];
			int slot = request.GetInt("slot") ?? -1;
			if (slot < 0 || slot >= slots.Count) return LobbyBackend.Error("slot", "INVALID");
			if (slots[slot].Type == JTokenType.Null) return LobbyBackend.Error("error", "concurrent_access");
			var chest = (JObject)slots[slot]["chest"];
			double left = Math.Max(0, ((long)slots[slot]["endTime"] - LobbyBackend.Now()) / 1000.0);
			left = left < 5 * 60 ? 0 : Math.Min(left, (double)chest["crackingTime"]);
			int gold = (int)Math.Ceiling((float)(left / 60) * 0.14f);
			if (gold > 0 && request.GetInt("forcibly") != 1) return LobbyBackend.Error("error", "not_ready");
			if (LobbyBackend.Currency("Gold") < gold) return LobbyBackend.Error("error", "not_enough_gold");
			LobbyBackend.AddCurrency("Gold", -gold);
			LobbyBackend.Grant((JObject)chest["reward"]);
			slots[slot] = null;
			var opened = Account["gameEvents"]["chestOpened"];
			opened["count"] = (long)opened["count"] + 1;
			var sd = new JObject();
			LobbyBackend.ChestSlots(sd);
			LobbyBackend.VirtualGoods(sd);
			LobbyBackend.Currencies(sd);
			return LobbyBackend.Script(sd);
		}

		// A booster the account holds goes into a slot (a negative one: the one holding it, else the first empty), leaving
		// any other slot it was in; "" empties the slot.
		static GSData SetSkillSlot(GSData request) {
			var set = (JArray)Account["skillSet"];
			string skill = request.GetString("skill") ?? "";
			int slot = request.GetInt("slot") ?? -1;
			var names = set.Select(s => (string)s).ToList();
			if (skill != "" && LobbyBackend.Good(skill) < 1) return LobbyBackend.Error("skill", "NOT_OWNED");
			if (skill != "" && slot < 0) slot = names.Contains(skill) ? names.IndexOf(skill) : names.IndexOf("");
			if (slot < 0 || slot >= set.Count) return LobbyBackend.Error("slot", "INVALID");
			for (int i = 0; i < set.Count; i++) {
				if (names[i] == skill) set[i] = "";
			}
			set[slot] = skill;
			var sd = new JObject();
			LobbyBackend.SkillSet(sd);
			return LobbyBackend.Script(sd);
		}

		// Items are listed per character in ItemType order; only an item the account holds can be put on. A skin (ItemType 3)
		// is also the skin of the character's specialization, where the client reads it.
		static GSData SetCharCustomizationItem(GSData request) {
			var characters = (JArray)Account["charactersCustomization"]["data"]["characters"];
			int character = request.GetInt("characterType") ?? -1, itemType = request.GetInt("itemType") ?? -1;
			string name = request.GetString("name") ?? "";
			if (character < 0 || character >= characters.Count) return LobbyBackend.Error("characterType", "INVALID");
			var items = (JArray)characters[character]["items"];
			if (itemType < 0 || itemType >= items.Count) return LobbyBackend.Error("itemType", "INVALID");
			if (LobbyBackend.Good(name) < 1) return LobbyBackend.Error("name", "NOT_OWNED");
			items[itemType] = name;
			var data = UpgradeData(request);
			if (itemType == 3) data["specializations"][(string)data["specialization"]]["skin"] = name;
			return UpgradeAnswer(sd => sd["charactersCustomization"] = Account["charactersCustomization"].ToString(Newtonsoft.Json.Formatting.None));
		}

		// A VIP item used up adds its minutes to the VIP status, from its end or, when it has run out, from now.
		static GSData ActivateVIPItem(GSData request) {
			string name = request.GetString("name") ?? "";
			var item = Config["vipStatusInfo"]["items"].FirstOrDefault(i => (string)i["name"] == name);
			if (item == null) return LobbyBackend.Error("name", "UNRECOGNISED");
			if (LobbyBackend.Good(name) < 1) return LobbyBackend.Error("name", "NOT_OWNED");
			LobbyBackend.AddGood(name, -1);
			long from = Math.Max((long)Account["vipStatusEndTime"], LobbyBackend.Now());
			Account["vipStatusEndTime"] = from + (long)((double)item["time"] * 60000);
			var sd = new JObject { ["vipStatusEndTime"] = Account["vipStatusEndTime"] };
			LobbyBackend.VirtualGoods(sd);
			return LobbyBackend.Script(sd);
		}

		// --- quest campaign ---

		// The campaigns, chapters and quests of the config, each reward as RewardInfo JSON (QuestCampaignParserGS reads them).
		internal static JArray QuestCampaignConfig() {
			var entities = (JArray)Config["questCampaign"].DeepClone();
			foreach (var entity in entities) entity["rewardInfo"] = entity["rewardInfo"]?.ToString(Newtonsoft.Json.Formatting.None);
			return entities;
		}

		static JArray Conditions => (JArray)Account["questCampaignConditions"];

		static JToken CampaignEntity(string id, string type) => Config["questCampaign"].FirstOrDefault(e => (string)e["id"] == id && (string)e["type"] == type);

		// A chapter's condition is kept per campaign, a quest's per campaign and chapter.
		static JToken Condition(string type, string id, string campaign, string chapter) => Conditions.FirstOrDefault(c => (string)c["type"] == type
			&& (string)c["configId"] == id && (type == "Campaign" || (string)c["parentCampaignId"] == campaign) && (type != "Quest" || (string)c["parentChapterId"] == chapter));

		static bool IsFinished(JToken condition) => (string)condition?["status"] == "Finished";

		static long EventCount(string name) => (long?)Account["gameEvents"][name]?["count"] ?? 0;

		// A new condition in progress, with the counts of its game events now.
		static void AddCondition(JToken entity, string campaign, string chapter) {
			var startCounts = (entity["eventConditions"] ?? new JArray()).Select(e => new JObject { ["eventName"] = e["eventName"], ["amount"] = EventCount((string)e["eventName"]) });
			var condition = new JObject {
				["configId"] = entity["id"], ["type"] = entity["type"], ["parentCampaignId"] = campaign, ["parentChapterId"] = chapter,
				["status"] = "InProgress", ["startEventConditions"] = new JArray(startCounts)
			};
			if ((long?)entity["timeLimit"] > 0) condition["endTime"] = LobbyBackend.Now() + (long)entity["timeLimit"];
			Conditions.Add(condition);
		}

		static GSData CampaignAnswer(params Action<JObject>[] blocks) {
			var sd = new JObject { ["questCampaignConditions"] = Conditions.DeepClone() };
			foreach (var block in blocks) block(sd);
			return LobbyBackend.Script(sd);
		}

		// A chapter of the campaign, not yet started and unlocked (each entity it waits for finished, its time reached), starts
		// with its quests; the campaign starts with its first chapter.
		static GSData StartQuestCampaignChapter(GSData request) {
			string id = request.GetString("entityId"), campaignId = request.GetString("parentCampaignId");
			var campaign = CampaignEntity(campaignId, "Campaign");
			var chapter = CampaignEntity(id, "Chapter");
			if (campaign == null || chapter == null || !campaign["childEntities"].Any(c => (string)c == id)) return LobbyBackend.Error("entityId", "UNRECOGNISED");
			if (Condition("Chapter", id, campaignId, null) != null) return LobbyBackend.Error("entityId", "ALREADY_STARTED");
			foreach (var constraint in chapter["unlockConstraints"] ?? new JArray()) {
				bool locked = (string)constraint["type"] == "ReachTime" ? LobbyBackend.Now() < (long)constraint["unlockTime"]
					: !Config["questCampaign"].Any(e => (string)e["id"] == (string)constraint["entityId"] && IsFinished(Condition((string)e["type"], (string)e["id"], campaignId, null)));
				if (locked) return LobbyBackend.Error("entityId", "LOCKED");
			}
			if (Condition("Campaign", campaignId, null, null) == null) AddCondition(campaign, null, null);
			AddCondition(chapter, campaignId, null);
			foreach (string quest in chapter["childEntities"]) AddCondition(CampaignEntity(quest, "Quest"), campaignId, id);
			return CampaignAnswer();
		}

		// An entity in progress finishes once it is done (a quest: each game event counted up to its amount since it started; a
		// chapter or campaign: each child finished), and pays its reward.
		static GSData FinishQuestCampaignEntity(GSData request) {
			string id = request.GetString("entityId"), campaignId = request.GetString("parentCampaignId"), chapterId = request.GetString("parentChapterId");
			string type = chapterId != null ? "Quest" : campaignId != null ? "Chapter" : "Campaign";
			var entity = CampaignEntity(id, type);
			var condition = Condition(type, id, campaignId, chapterId);
			if (entity == null || (string)condition?["status"] != "InProgress") return LobbyBackend.Error("entityId", "NOT_IN_PROGRESS");
			bool done = type == "Quest"
				? entity["eventConditions"].All(e => EventCount((string)e["eventName"]) - (long)condition["startEventConditions"].First(s => (string)s["eventName"] == (string)e["eventName"])["amount"] >= (long)e["amount"])
				: entity["childEntities"].All(c => IsFinished(type == "Chapter" ? Condition("Quest", (string)c, campaignId, id) : Condition("Chapter", (string)c, id, null)));
			if (!done) return LobbyBackend.Error("entityId", "NOT_DONE");
			condition["status"] = "Finished";
			LobbyBackend.Grant((JObject)entity["rewardInfo"]);
			return CampaignAnswer(LobbyBackend.VirtualGoods, LobbyBackend.Currencies, LobbyBackend.Level);
		}
	}
}
