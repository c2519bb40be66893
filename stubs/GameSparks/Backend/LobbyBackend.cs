// Stand-in for the game's lobby server (its GameSparks backend and cloud scripts): one player account and the server's
// configuration, read from Data/account.json and Data/config.json and kept in memory; each request is answered from them,
// and requests that change something change the account; not the game's server code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Api.Messages;
using GameSparks.Core;
using GameSparks.Platforms;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Backend {
	public static class LobbyBackend {
		static JObject account;
		static JObject config;
		static string sessionToken;
		static string sessionDevice;
		static int matchCount;
		static JObject search;
		static readonly List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();

		// The player's account as the server holds it now (tests read and may change it).
		public static JObject Account {
			get {
				EnsureLoaded();
				return account;
			}
		}

		// The server's configuration.
		public static JObject Config {
			get {
				EnsureLoaded();
				return config;
			}
		}

		// The match found last (matchId, matchShortCode, accessToken, mapIndex, character, startTime, finished), or null.
		public static JObject CurrentMatch { get; private set; }

		// Back to the data files and to no connection: the account is read again, pending answers, the match and the
		// game's listeners dropped.
		public static void Reset() {
			account = null;
			config = null;
			EnsureLoaded();
			sessionToken = null;
			sessionDevice = null;
			search = null;
			timers.Clear();
			CurrentMatch = null;
			RealTimeSession.Close();
			GSInstance.Current.Clear();
			GS.GameSparksAvailable = null;
			SessionTerminatedMessage.Listener = null;
			ScriptMessage.ClearListener();
			MatchFoundMessage.ClearListener();
			MatchUpdatedMessage.ClearListener();
			MatchNotFoundMessage.ClearListener();
		}

		// Ends the current match now, as the server does when it is over: the result goes to the player as a ScriptMessage.
		public static void FinishMatch() {
			if (CurrentMatch == null || (bool)CurrentMatch["finished"]) return;
			CurrentMatch["finished"] = true;
			RealTimeSession.Close();
			float lifeTime = Time.unscaledTime - (float)CurrentMatch["startTime"];
			var data = MatchResult(CurrentMatch, lifeTime);
			GSInstance.Current.Post(() => ScriptMessage.Raise(new ScriptMessage(data)));
		}

		// The currencies the server pushes as the currenciesInfo ScriptMessage.
		internal static void CurrenciesInfo() {
			var data = new JObject();
			Currencies(data);
			var message = (GSData)GSData.FromJToken(new JObject { ["@class"] = ".ScriptMessage", ["extCode"] = "currenciesInfo", ["data"] = data });
			GSInstance.Current.Post(() => ScriptMessage.Raise(new ScriptMessage(message)));
		}

		static void EnsureLoaded() {
			if (account != null) return;
			account = Load("account.json");
			config = Load("config.json");
		}

		static JObject Load(string file) {
			using (var stream = typeof(LobbyBackend).Assembly.GetManifestResourceStream("GameSparks.Data." + file))
			using (var reader = new StreamReader(stream)) {
				return JObject.Parse(reader.ReadToEnd());
			}
		}

		internal static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		internal static void After(float seconds, Action action) => timers.Add(new KeyValuePair<float, Action>(Time.unscaledTime + seconds, action));

		internal static void Update() {
			var due = timers.Where(t => t.Key <= Time.unscaledTime).ToList();
			foreach (var timer in due) {
				timers.Remove(timer);
				timer.Value();
			}
		}

		internal static GSData Handle(GSData request, PlatformBase platform) {
			EnsureLoaded();
			string type = (request.GetString("@class") ?? "").TrimStart('.');
			try {
				switch (type) {
					case "RegistrationRequest": return Registration();
					case "DeviceAuthenticationRequest": return DeviceAuthentication(request);
					case "AuthenticationRequest": return Authentication(request);
					case "GooglePlayConnectRequest": return GooglePlayConnect(request, platform);
				}
				if (sessionToken == null || platform.AuthToken != sessionToken || platform.UserId != (string)account["userId"]) {
					return Error("authentication", "NOTAUTHORIZED");
				}
				switch (type) {
					case "AccountDetailsRequest": return AccountDetails();
					case "LogEventRequest": return LobbyEvents.Handle(request);
					case "SocialDisconnectRequest": return SocialDisconnect(request);
					case "GetLeaderboardEntriesRequest": return LeaderboardEntries(request);
					case "GooglePlayBuyGoodsRequest": return GooglePlayBuyGoods(request);
					case "BuyVirtualGoodsRequest": return BuyVirtualGoods(request);
					case "ListVirtualGoodsRequest": return ListVirtualGoods(request);
					case "MatchmakingRequest": return Matchmaking(request);
				}
				return Error("@class", "UNRECOGNISED");
			} catch (Exception e) {
				Debug.LogWarning("Lobby backend failed on " + request.JSON + ": " + e);
				return Error("error", e.Message);
			}
		}

		// --- answers ---

		internal static GSData Answer(string responseClass, JObject fields) {
			fields["@class"] = "." + responseClass;
			return (GSData)GSData.FromJToken(fields);
		}

		internal static GSData Script(JObject scriptData) => Answer("LogEventResponse", new JObject { ["scriptData"] = scriptData });

		internal static GSData Error(string key, string value) => Answer("Response", new JObject { ["error"] = new JObject { [key] = value } });

		// Server state: the version a client must have and the stack status, read by ServerStateParserGS.
		static JObject ServerState() => new JObject { ["serverVersion"] = config["serverVersion"], ["stackStatus"] = config["stackStatus"] };

		static GSData Registration() => Answer("RegistrationResponse", new JObject { ["error"] = ServerState() });

		// The one device that signs in without naming another (the SDK names this device by itself).
		const string ThisDevice = "this-device";

		// A sign-in on another device ends the session this connection holds, as the server tells it with SessionTerminatedMessage.
		// The account's creation time is its first sign-in.
		static GSData SignIn(string device = ThisDevice) {
			if (sessionToken != null && device != sessionDevice) {
				var ended = (GSData)GSData.FromJToken(new JObject { ["@class"] = ".SessionTerminatedMessage" });
				GSInstance.Current.Post(() => SessionTerminatedMessage.Listener?.Invoke(new SessionTerminatedMessage(ended)));
			}
			sessionDevice = device;
			if ((long)account["playerCreationTime"] == 0) account["playerCreationTime"] = Now();
			foreach (var character in account["charactersData"].Children<JObject>().Where(c => (long)c["lastEnergyRefreshTime"] == 0)) character["lastEnergyRefreshTime"] = Now();
			sessionToken = Guid.NewGuid().ToString("N");
			account["sessionNum"] = (int)account["sessionNum"] + 1;
			account["matchCountInSession"] = 0;
			var scriptData = new JObject {
				["sessionNum"] = account["sessionNum"],
				["skill_set"] = account["skillSet"].DeepClone(),
				["customizationList"] = config["customizationList"].DeepClone(),
				["characterLevelMap"] = config["characterLevelMap"].DeepClone(),
				["skillUpgradeInfo"] = config["skillUpgradeInfo"].DeepClone()
			};
			return Answer("AuthenticationResponse", new JObject {
				["authToken"] = sessionToken,
				["userId"] = account["userId"],
				["displayName"] = account["displayName"],
				["newPlayer"] = false,
				["scriptData"] = scriptData
			});
		}

		// This device's account is the one account; a VK token finds it only once VK is linked to it.
		static GSData DeviceAuthentication(GSData request) {
			if (request.GetGSData("segments")?.GetString("VkAccessToken") != null) {
				if (account["vkAccount"].Type == JTokenType.Null) return Error("VkError", "NOT_LINKED");
				return Answer("AuthenticationResponse", new JObject {
					["error"] = new JObject { ["VkError"] = "Success" },
					["scriptData"] = new JObject { ["AccountUserName"] = account["userName"], ["AccountPassword"] = account["password"] }
				});
			}
			return SignIn(request.GetString("deviceId") ?? ThisDevice);
		}

		static GSData Authentication(GSData request) {
			if (request.GetString("userName") != (string)account["userName"] || request.GetString("password") != (string)account["password"]) {
				return Error("DETAILS", "UNRECOGNISED");
			}
			return SignIn();
		}

		// The Google Play account (its server auth code can't be checked here) is linked to, and signs in to, the one account.
		static GSData GooglePlayConnect(GSData request, PlatformBase platform) {
			if (string.IsNullOrEmpty(request.GetString("code"))) return Error("code", "REQUIRED");
			((JObject)account["externalIds"])["GY"] = "google-play-local-user";
			if (request.GetBoolean("syncDisplayName") == true && !string.IsNullOrEmpty(request.GetString("displayName"))) {
				account["displayName"] = request.GetString("displayName");
			}
			return SignIn();
		}

		static GSData SocialDisconnect(GSData request) {
			((JObject)account["externalIds"]).Remove(request.GetString("systemId") ?? "");
			return Answer("SocialDisconnectResponse", new JObject());
		}

		static GSData AccountDetails() {
			var currencies = (JObject)account["currencies"];
			return Answer("AccountDetailsResponse", new JObject {
				["displayName"] = account["displayName"],
				["userId"] = account["userId"],
				["currencies"] = currencies.DeepClone(),
				["externalIds"] = account["externalIds"].DeepClone(),
				["scriptData"] = Profile()
			});
		}

		// The whole profile, in the keys GameSparksInitializer.UpdateProfile and its parsers read.
		static JObject Profile() {
			var sd = ServerState();
			sd["GoldConvertationCost"] = config["goldConvertationCost"];
			sd["charactersData"] = account["charactersData"].DeepClone();
			sd["game_events"] = account["gameEvents"].DeepClone();
			sd["playerCreationTime"] = account["playerCreationTime"];
			sd["countOfChangedNames"] = account["countOfChangedNames"];
			sd["ads_reward_receive_count"] = account["adsRewardReceiveCount"];
			sd["ads_reward_last_receive_datetime"] = account["adsRewardLastReceiveDatetime"];
			sd["adsAvailableTime"] = account["energyDrinkAdsAvailableTime"];
			sd["PlayedMatchCount"] = account["playedMatchCount"];
			sd["MatchCountInSession"] = account["matchCountInSession"];
			sd["general_newsfeed"] = config["generalNewsfeed"].DeepClone();
			sd["levelsInfo"] = new JObject { ["levels"] = config["levels"].DeepClone() }.ToString(Newtonsoft.Json.Formatting.None);
			sd["charactersCustomization"] = account["charactersCustomization"].ToString(Newtonsoft.Json.Formatting.None);
			sd["customizationList"] = config["customizationList"].DeepClone();
			sd["characterLevelMap"] = config["characterLevelMap"].DeepClone();
			sd["skillUpgradeInfo"] = config["skillUpgradeInfo"].DeepClone();
			sd["CraftSystemConfig"] = config["craft"]["recipes"].DeepClone();
			sd["CraftSystemSpeedUpCost"] = config["craft"]["speedUpCost"];
			sd["CraftSystemPrivateData"] = account["craft"].DeepClone();
			sd["characterUpgradeData"] = account["characterUpgradeData"].DeepClone();
			sd["LocationResourcesProperties"] = config["locationResourcesProperties"].DeepClone();
			sd["LocationResourcesPrivateData"] = account["locationResources"].DeepClone();
			if (account["vkAccount"].Type != JTokenType.Null) sd["VkAccount"] = account["vkAccount"];
			sd["vipStatusEndTime"] = account["vipStatusEndTime"];
			sd["vipStatusInfo"] = config["vipStatusInfo"].DeepClone();
			sd["questCampaignConfig"] = LobbyEvents.QuestCampaignConfig();
			sd["questCampaignConditions"] = account["questCampaignConditions"].DeepClone();
			ChestSlots(sd);
			Level(sd);
			SkillSet(sd);
			Weekly(sd);
			Rating(sd);
			VirtualGoods(sd);
			Currencies(sd);
			return sd;
		}

		// --- blocks of script data shared by several answers ---

		internal static void Currencies(JObject sd) {
			sd["goldCurrencyAmount"] = account["currencies"]["Gold"];
			sd["silverCurrencyAmount"] = account["currencies"]["Silver"];
		}

		internal static void Level(JObject sd) {
			sd["level"] = account["level"]["level"];
			sd["experience"] = account["level"]["experience"];
			sd["levelRewards"] = account["level"]["levelRewards"].DeepClone();
		}

		internal static void SkillSet(JObject sd) => sd["skill_set"] = account["skillSet"].DeepClone();

		// Every good the account holds or the catalogue sells, in VirtualGoodInfo's fields; read by VirtualGoodsInfoParserGS.
		internal static void VirtualGoods(JObject sd) {
			var goods = new JArray();
			var owned = (JObject)account["virtualGoods"];
			var names = config["virtualGoods"].Select(g => (string)g["shortCode"]).Union(owned.Properties().Select(p => p.Name));
			foreach (string name in names) {
				var catalogue = CatalogueGood(name);
				goods.Add(new JObject {
					["name"] = name,
					["possessionAmount"] = Good(name),
					["hardCurrencyCost"] = (int?)catalogue?["currencyCosts"]?["Gold"] ?? 0,
					["softCurrencyCost"] = (int?)catalogue?["currencyCosts"]?["Silver"] ?? 0,
					["tags"] = catalogue?["tags"]?.DeepClone() ?? new JArray()
				});
			}
			sd["virtualGoods"] = goods;
		}

		internal static void Rating(JObject sd) {
			int score = (int)account["rating"]["score"];
			var ranks = (JArray)config["ranksInfo"];
			int playerRank = 0, playerLeague = 0;
			for (int r = 0; r < ranks.Count; r++) {
				var leagues = (JArray)ranks[r]["leagues"];
				for (int l = 0; l < leagues.Count; l++) {
					int max = (int)leagues[l]["maxPoints"];
					if (score >= (int)leagues[l]["minPoints"] && (max == -1 || score <= max)) {
						playerRank = r;
						playerLeague = l;
					}
				}
			}
			var rankParticipants = new JArray();
			for (int r = 0; r < ranks.Count; r++) {
				var participants = new JArray();
				if (r == playerRank) participants.Add(Participant(1, score));
				rankParticipants.Add(new JObject { ["participants"] = participants });
			}
			sd["RatingSystemInfo"] = new JObject {
				["ranksInfo"] = ranks.DeepClone(),
				["score"] = score,
				["rankParticipants"] = rankParticipants,
				["playersMaxRankNum"] = playerRank,
				["playersMaxLeagueNum"] = playerLeague
			}.ToString(Newtonsoft.Json.Formatting.None);
		}

		// A weekly tournament runs each period of durationMs, its id the period's number. The one the player signed up for ends
		// at its end time and becomes the last one, whose reward (by place) waits to be claimed.
		internal static JObject WeeklyState() {
			var weekly = (JObject)account["weekly"];
			var current = weekly["current"];
			if (current.Type != JTokenType.Null && Now() >= (long)current["endTime"]) {
				weekly["last"] = new JObject { ["id"] = current["id"], ["score"] = current["score"], ["rewardReceived"] = false };
				weekly["current"] = null;
			}
			return weekly;
		}

		// The reward of the smallest place requirement the player's place (alone, the first) meets, or null.
		internal static JToken WeeklyReward() => config["weeklyEvent"]["rewardsInfo"].OrderBy(r => (int)r["placeRequirement"]).FirstOrDefault(r => (int)r["placeRequirement"] >= 1);

		internal static void Weekly(JObject sd) {
			var weekly = WeeklyState();
			long period = (long)config["weeklyEvent"]["durationMs"], id = Now() / period;
			var current = weekly["current"];
			sd["curWeeklyEventInfo"] = WeeklyInfo(id, (id + 1) * period, current.Type == JTokenType.Null ? null : current, false);
			var last = weekly["last"];
			sd["lastWeeklyEventInfo"] = last.Type == JTokenType.Null ? "null"
				: WeeklyInfo((long)last["id"], ((long)last["id"] + 1) * period, last, !(bool)last["rewardReceived"] && WeeklyReward() != null);
		}

		static string WeeklyInfo(long id, long endTime, JToken entry, bool reward) {
			var weekly = (JObject)config["weeklyEvent"];
			var participants = new JArray();
			if (entry != null) participants.Add(Participant(1, (int)entry["score"]));
			return new JObject {
				["id"] = id,
				["leaderboardNames"] = weekly["leaderboardNames"].DeepClone(),
				["leaderboardWeights"] = weekly["leaderboardWeights"].DeepClone(),
				["participants"] = participants,
				["participantsGlobalScore"] = new JArray(participants.Select(p => p["score"])),
				["endTime"] = endTime,
				["reward"] = reward,
				["rewardsInfo"] = weekly["rewardsInfo"].DeepClone(),
				["totalPlayers"] = participants.Count
			}.ToString(Newtonsoft.Json.Formatting.None);
		}

		// Slots hold ChestInfo JSON or "null", with the time each chest opens.
		internal static void ChestSlots(JObject sd) {
			var infos = new JArray();
			var endTimes = new JArray();
			foreach (var slot in (JArray)account["chestSlots"]) {
				infos.Add(slot.Type == JTokenType.Null ? "null" : slot["chest"].ToString(Newtonsoft.Json.Formatting.None));
				endTimes.Add(slot.Type == JTokenType.Null ? 0L : (long)slot["endTime"]);
			}
			sd["chestsInfo"] = infos;
			sd["endTimes"] = endTimes;
		}

		static JObject Participant(int rank, int score) => new JObject {
			["rank"] = rank,
			["score"] = score,
			["displayName"] = account["displayName"],
			["id"] = account["userId"],
			["isLocalPlayer"] = false
		};

		// --- the account's goods and currencies ---

		internal static JToken CatalogueGood(string shortCode) => config["virtualGoods"].FirstOrDefault(g => (string)g["shortCode"] == shortCode);

		internal static int Good(string name) => (int?)account["virtualGoods"][name] ?? 0;

		internal static void AddGood(string name, int amount) => account["virtualGoods"][name] = Good(name) + amount;

		internal static int Currency(string name) => (int?)account["currencies"][name] ?? 0;

		internal static void AddCurrency(string name, int amount) => account["currencies"][name] = Currency(name) + amount;

		// Experience is the total; each level's expRequirement is the total needed to reach it, and a level reached adds its reward.
		internal static void AddExperience(int amount) {
			var level = (JObject)account["level"];
			level["experience"] = (int)level["experience"] + amount;
			foreach (var next in config["levels"].Where(l => (int)l["level"] > (int)level["level"]).OrderBy(l => (int)l["level"])) {
				if ((int)level["experience"] < (int)next["expRequirement"]) break;
				level["level"] = next["level"];
				((JArray)level["levelRewards"]).Add(next["level"]);
			}
		}

		// Gives a reward in the RewardInfo form {currencies|items|vgoods|VGoods:[{name,quantity}], experience?, battleTokens?}.
		internal static void Grant(JObject reward) {
			foreach (var c in reward["currencies"] ?? new JArray()) AddCurrency((string)c["name"], (int)c["quantity"]);
			foreach (var g in reward["items"] ?? reward["vgoods"] ?? reward["VGoods"] ?? new JArray()) AddGood((string)g["name"], (int)g["quantity"]);
			if (reward["experience"] != null) AddExperience((int)reward["experience"]);
			if (reward["battleTokens"] != null) account["season"]["battleTokens"] = (int)account["season"]["battleTokens"] + (int)reward["battleTokens"];
		}

		// --- other requests ---

		static GSData LeaderboardEntries(GSData request) {
			var answer = new JObject();
			foreach (string board in request.GetStringList("leaderboards") ?? new List<string>()) {
				string gameEvent = (string)config["leaderboards"][board];
				if (gameEvent == null) continue;
				answer[board] = new JObject {
					["userId"] = account["userId"],
					["userName"] = account["displayName"],
					["rank"] = 1,
					["scorer"] = (long?)account["gameEvents"][gameEvent]?["count"] ?? 0
				};
			}
			return Answer("GetLeaderboardEntriesResponse", answer);
		}

		// The purchase's Google signature can't be verified here, so it is refused with verification error 1.
		static GSData GooglePlayBuyGoods(GSData request) {
			if (string.IsNullOrEmpty(request.GetString("signedData"))) return Error("signedData", "REQUIRED");
			if (string.IsNullOrEmpty(request.GetString("signature"))) return Error("signature", "REQUIRED");
			return Error("verificationError", "1");
		}

		// A good bought for a currency comes with the goods bundled in it.
		static GSData BuyVirtualGoods(GSData request) {
			string shortCode = request.GetString("shortCode");
			string currency = request.GetString("currencyShortCode");
			int quantity = request.GetInt("quantity") ?? 1;
			var good = CatalogueGood(shortCode);
			if (good == null) return Error("shortCode", "UNRECOGNISED");
			int? price = (int?)good["currencyCosts"]?[currency ?? ""];
			if (price == null) return Error("currencyShortCode", "UNRECOGNISED");
			int cost = price.Value * quantity;
			if (Currency(currency) < cost) return Error("currency", "INSUFFICIENT_FUNDS");
			AddCurrency(currency, -cost);
			AddGood(shortCode, quantity);
			foreach (var bundled in good["bundledGoods"]) AddGood((string)bundled["shortCode"], (int)bundled["qty"] * quantity);
			var sd = new JObject();
			Currencies(sd);
			VirtualGoods(sd);
			return Answer("BuyVirtualGoodsResponse", new JObject { ["scriptData"] = sd });
		}

		static GSData ListVirtualGoods(GSData request) {
			var tags = request.GetStringList("tags") ?? new List<string>();
			var goods = config["virtualGoods"].Where(g => tags.All(t => g["tags"].Any(gt => (string)gt == t)));
			return Answer("ListVirtualGoodsResponse", new JObject { ["virtualGoods"] = new JArray(goods.Select(g => g.DeepClone())) });
		}

		// --- matches ---

		// A search finds a match after a short delay: the local player alone, on the map the short code ends with.
		static GSData Matchmaking(GSData request) {
			if (request.GetString("action") == "cancel") {
				search = null;
				return Answer("MatchmakingResponse", new JObject());
			}
			string shortCode = request.GetString("matchShortCode") ?? "";
			var participantData = request.GetGSData("participantData") ?? new GSData();
			int mapIndex = shortCode.Length > 0 && char.IsDigit(shortCode[shortCode.Length - 1])
				? shortCode[shortCode.Length - 1] - '0'
				: participantData.GetInt("location") ?? 0;
			var thisSearch = new JObject {
				["matchShortCode"] = shortCode,
				["mapIndex"] = mapIndex,
				["participantData"] = GSData.ToJToken(participantData)
			};
			search = thisSearch;
			After((float)config["matchmaking"]["delaySeconds"], () => {
				if (search == thisSearch) MatchFound(thisSearch);
			});
			return Answer("MatchmakingResponse", new JObject {
				["scriptData"] = new JObject { ["PlayedMatchCount"] = account["playedMatchCount"] }
			});
		}

		static void MatchFound(JObject found) {
			search = null;
			var participantData = (JObject)found["participantData"];
			int mapIndex = (int)found["mapIndex"];
			var resources = ((JArray)account["locationResources"]).ElementAtOrDefault(mapIndex);
			CurrentMatch = new JObject {
				["matchId"] = "match-" + (++matchCount) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8),
				["matchShortCode"] = found["matchShortCode"],
				["accessToken"] = Guid.NewGuid().ToString("N"),
				["mapIndex"] = mapIndex,
				["character"] = (int?)participantData["character"] ?? 0,
				["participantData"] = participantData,
				["startTime"] = Time.unscaledTime,
				["finished"] = false
			};
			var message = new JObject {
				["@class"] = ".MatchFoundMessage",
				["matchId"] = CurrentMatch["matchId"],
				["matchShortCode"] = found["matchShortCode"],
				["matchData"] = new JObject { ["mapIndex"] = mapIndex },
				["host"] = config["matchmaking"]["host"],
				["port"] = config["matchmaking"]["port"],
				["accessToken"] = CurrentMatch["accessToken"],
				["participants"] = new JArray(new JObject {
					["id"] = account["userId"],
					["peerId"] = RealTimeSession.PlayerPeerId,
					["displayName"] = account["displayName"],
					["participantData"] = participantData
				}),
				["scriptData"] = new JObject {
					["characterTypes"] = new JArray(CurrentMatch["character"]),
					["anomaliesAmount"] = resources?["anomaliesCount"] ?? 0,
					["partsAmount"] = resources?["partsCount"] ?? 0
				}
			};
			var data = (GSData)GSData.FromJToken(message);
			GSInstance.Current.Post(() => MatchFoundMessage.Raise(new MatchFoundMessage(data)));
		}

		// The place and kills the real-time session recorded (first place and no kill when it recorded none) count as game events,
		// with the client's game events it recorded, and in the weekly tournament, by its weights for kills and wins; the match's
		// silver waits for ReceiveCharacterCurrencyResources.
		static GSData MatchResult(JObject match, float lifeTime) {
			int place = (int?)match["place"] ?? 1, kills = (int?)match["kills"] ?? 0, wins = place == 1 ? 1 : 0;
			var reward = (JObject)config["matchResult"];
			int silver = (int)reward["silver"], experience = (int)reward["experience"], rating = (int)reward["rating"];
			AddExperience(experience);
			account["rating"]["score"] = (int)account["rating"]["score"] + rating;
			account["pendingMatchSilver"] = silver;
			var events = (JObject)account["gameEvents"];
			var counts = new Dictionary<string, int> { ["matchPlayed"] = 1, ["win"] = wins, ["kill"] = kills };
			foreach (var recorded in (JObject)match["gameEvents"] ?? new JObject()) counts[recorded.Key] = (int)recorded.Value;
			foreach (var gameEvent in counts) {
				if (events[gameEvent.Key] == null) events[gameEvent.Key] = new JObject { ["count"] = 0 };
				events[gameEvent.Key]["count"] = (long)events[gameEvent.Key]["count"] + gameEvent.Value;
			}
			var tournament = WeeklyState()["current"];
			if (tournament.Type != JTokenType.Null) {
				var weights = config["weeklyEvent"]["leaderboardWeights"];
				tournament["score"] = (int)tournament["score"] + kills * (int)weights[0] + wins * (int)weights[1];
			}
			TripHome(match);
			// A character's cards count the kills of its kind (the result's kills card shows them less this match's).
			var killed = (JObject)match["killedCharacterTypes"] ?? new JObject();
			foreach (var kind in killed) AddGood("Character" + kind.Key, (int)kind.Value);
			int characterTypes = ((JArray)config["characterLevelMap"]).Count;
			var data = new JObject {
				["matchId"] = match["matchId"],
				["rewardInfoJSON"] = new JObject {
					["name"] = "match", ["quantity"] = 0, ["comment"] = "", ["reason"] = "match",
					["currencies"] = new JArray(new JObject { ["name"] = "Silver", ["quantity"] = silver }),
					["VGoods"] = new JArray(), ["experience"] = experience, ["battleTokens"] = 0
				}.ToString(Newtonsoft.Json.Formatting.None),
				["chestInfoJSON"] = "",
				["experienceRewardJSON"] = new JObject {
					["rewards"] = new JArray(new JObject { ["expCount"] = experience, ["reason"] = "place" })
				}.ToString(Newtonsoft.Json.Formatting.None),
				["killedCharacterTypes"] = new JArray(Enumerable.Range(0, characterTypes).Select(i => (int?)killed[i.ToString()] ?? 0)),
				["characterCards"] = new JArray(Enumerable.Range(0, characterTypes).Select(i => Good("Character" + i))),
				["place"] = place,
				["killsCount"] = kills,
				["lifeTime"] = lifeTime,
				["damage"] = 0,
				["allSlotsBusy"] = account["chestSlots"].All(s => s.Type != JTokenType.Null),
				["receivedRating"] = rating,
				["receivedExp"] = experience,
				["playerKicked"] = false
			};
			Level(data);
			Rating(data);
			Currencies(data);
			return (GSData)GSData.FromJToken(new JObject { ["@class"] = ".ScriptMessage", ["extCode"] = "MatchResultMessage", ["data"] = data });
		}

		// The character goes home from the match's location (location 0 is the base, map i is location i + 1), taking the
		// location's travel time, with the resources it picked up (item ids named by config resourceItems).
		static void TripHome(JObject match) {
			int mapIndex = (int)match["mapIndex"];
			var character = (JObject)account["charactersData"][(int)match["character"]];
			var travelTimes = (JArray)config["locationTravelTimeMs"];
			character["moveSourceLocation"] = mapIndex + 1;
			character["moveTargetLocation"] = 0;
			character["moveStartTime"] = Now();
			character["moveFinishTime"] = Now() + (long)travelTimes[Mathf.Clamp(mapIndex, 0, travelTimes.Count - 1)];
			var goods = (JObject)character["resources"]["vGoods"];
			foreach (var picked in (JObject)match["resources"] ?? new JObject()) {
				string name = (string)config["resourceItems"][picked.Key];
				if (name != null) goods[name] = ((int?)goods[name] ?? 0) + (int)picked.Value;
			}
		}
	}
}
