/*
 * Sends analytics events to the registered analytics backends and to the AppsFlyer tracker, runs
 * crafting and server-version requests through GameSparks, and handles incoming GameSparks
 * messages. Each analytics event gets session counters added and is held to ten parameters before
 * it goes out. InitAnalytics fills and starts the backend list that the analytics forwarders write
 * to. The message listeners update state shared with the rest of the class: matchmaking status,
 * the match player array, the local profile, currencies and weekly event info. IncomingPacket
 * wraps a realtime packet and reads its fields one after another, starting at index 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using Client.Lobby.CraftSystem;
using Client.Network.Game;
using Client.Network.Lobby.Skills;
using GameSparks.RT;
using System.Threading;
using Client.Network.Lobby;
using Client.Game;
using Client.Game.Items;
using Client.Lobby;
using UnityEngine.Purchasing;
using Client.Lobby.CharCustomization;
using Client.Network;
using Client;
using Analytics = Client.Analytics;
using ItemData = Client.Game.Items.ItemData;

public partial class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
    public static int ProxyIndex = 0;
    public static object lockObject = new object();

    /// <summary>
    /// Session data is added only once a profile is loaded and a session number is positive. The
    /// size check comes after that, so an event that arrives close to the limit can pass it here
    /// and then fail the check below. The same parameter set feeds both the analytics backends and
    /// the string-valued AppsFlyer dictionary.
    /// </summary>
    public void SendAnalyticsEvent(Analytics.AnalyticsData gameEvent) {
        //Добавляем в событие номер сессии и количество сыгранных в сессии матчей,
        //а также количество сыгранных матчей, если этой информации нет в событии
        if (localProfile != null && SessionNum > 0) {
            gameEvent.AddParam("sessionNum", SessionNum);
            gameEvent.AddParam("matchesInSession", MatchInCurrentSessionCount);
            // playedMatchCount is optional. It is added only while there is room under ten and the
            // caller has not already supplied it. sessionNum and matchesInSession are added with
            // no such guard.
            if (gameEvent.Params.Count < 10 && !gameEvent.Params.ContainsKey("playedMatchCount")) {
                gameEvent.AddParam("playedMatchCount", PlayedMatchCount);
            }
        }
        // The throw happens before any backend is called, so an oversized event reaches neither
        // the analytics backends nor AppsFlyer.
        if (gameEvent.Params.Count > 10) {
            throw new OverflowException("Maximum number of events in analytics exceeded!");
        }

        analytics.SendEvent(gameEvent);

        //AppsFlyer
        Dictionary<string, string> eventValues = new Dictionary<string, string>(gameEvent.Params.Count);
        foreach (var param in gameEvent.Params) {
            // AppsFlyer takes only string values, so each parameter value is converted with
            // Convert.ToString.
            eventValues.Add(param.Key, Convert.ToString(param.Value));
        }
        // The dictionary is always built, but the AppsFlyer call is made only when a dev key is
        // configured.
        if (!string.IsNullOrEmpty(GameSparksSettings.AnalyticsConfig.AppsFlyerDevKey)) {
            AppsFlyer.trackRichEvent(gameEvent.Name, eventValues);
        }
    }

    /// <summary>
    /// This method and the ones after it, down to AnalyticProgressionStarted, pass their input
    /// straight to the shared analytics instance.
    /// </summary>
    public void SetAnalyticsUserData(Dictionary<string, object> data) {
        analytics.SetUserData(data);
    }

    public void IncAnalyticsUserData(Dictionary<string, object> data) {
        analytics.IncUserDataVal(data);
    }

    public void StartAnalyticProgression(Analytics.ProgressionLocation location, Analytics.ProgressionEventParams progressionParams) {
        analytics.StartProgression(location, progressionParams);
    }

    public void EndAnalyticProgression(Analytics.ProgressionLocation location, Analytics.ProgressionEventParams progressionParams) {
        analytics.EndProgression(location, progressionParams);
    }

    public bool AnalyticProgressionStarted {
        get { return analytics.ProgressionStarted; }
    }

    public int GoldConvertationCost {
        get;
        private set;
    }

    /// <summary>
    /// Backends are queued in a fixed order: DevToDev always, then AppMetrica when an API key is
    /// set, then Firebase when enabled. They are registered in that order after the list is
    /// cleared, and only then is analytics started.
    /// </summary>
    void InitAnalytics() {
        Queue<Analytics.IClientAnalyticsImpl> analyticList = new Queue<Analytics.IClientAnalyticsImpl>();
        var analEngine = GameSparksSettings.AnalyticsConfig;
        analyticList.Enqueue(new Analytics.DevToDevAnalytics(analEngine.DevToDevAppId, analEngine.DevToDevSecretKey));
        if(analEngine.YandexAppMetricaApiKey != string.Empty)
        {
            // The AppMetrica component must already sit on the same GameObject. It is given its
            // key, enabled and initialised before its analytics wrapper is queued.
            AppMetrica metrica = transform.GetComponent<AppMetrica>();
            metrica.ApiKey = analEngine.YandexAppMetricaApiKey;
            metrica.enabled = true;
            metrica.InitMetrica();
            analyticList.Enqueue(new Analytics.AppMetricaAnalytics(analEngine.YandexAppMetricaApiKey));
        }
        if (GameSparksSettings.AnalyticsConfig.FirebaseAnalyticsEnabled)
        {
            Debug.Log("Imple");
            analyticList.Enqueue(new Analytics.FirebaseAnalytics());
        }
        // Clearing first means the registered backends are exactly the ones queued by this call.
        analytics.ClearImplementors();
        while (analyticList.Count != 0)
            analytics.AddClientAnalytics(analyticList.Dequeue());
        analytics.Start();
        // The flag is set just before the DevToDev session is started.
        devToDevSessionInProgress = true;
        DevToDev.Analytics.StartSession();
        Debug.Log("Start session");
    }

    public void SendInAppPurchaseAnalytic(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency) {
        analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
    }

    //IN_APP_PURCHASE отправляем при покупках за реальные деньги.
    public void SendRealPaymentAnalytic(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) {
        // Preview builds skip this method entirely, so neither the analytics payment event nor the
        // Facebook purchase log is sent.
        if (GameSparksSettings.PreviewBuild) {
            return;
        }
        analytics.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
        var purchaseData = new Dictionary<string, object>();
        purchaseData["mygame_packagename"] = inAppName;
        purchaseData["transaction_id"] = paymentId;
        Facebook.Unity.FB.LogPurchase(inAppPrice, inAppCurrencyISOCode, purchaseData);
    }

    /// <summary>
    /// Asks the server to start a recipe. On success the local inventory and craft state are
    /// changed in place to match, without reloading the profile. The callback always runs, with
    /// false on any failure.
    /// </summary>
    public void StartCraft(string recipeName, Action<bool> callback) {
        new LogEventRequest()
                .SetEventKey("StartCrafting")
                .SetEventAttribute("recipeName", recipeName)
                .Send((resp) => {
                    if (resp.HasErrors) {
                        Debug.LogError(resp.Errors.JSON);
                    }
                    // The result is false when there is no response, no script data or no "result"
                    // key. Only an explicit true counts as success.
                    var result = resp != null && resp.ScriptData != null ? resp.ScriptData.GetBoolean("result") ?? false : false;
                    if (result) {
                        Recipe recipe = CraftRecipes.GetRecipe(recipeName);
                        //Убираем с аккаунта требуемые ресурсы
                        for (int i = 0; i < recipe.Resources.Length; ++i) {
                            // Each recipe resource is a key/amount pair. The amount is taken off
                            // the matching virtual good and written back.
                            VirtualGoodInfo vg = virtualGoodsInfo.GetVirtualGoodInfo(recipe.Resources[i].Key);
                            vg.possessionAmount -= recipe.Resources[i].Value;
                            virtualGoodsInfo.SetVGood(vg);
                        }
                        //Обновляем список кистов на аккаунте
                        VirtualGoodsInfo = virtualGoodsInfo;
                        //Обновляем информацию о крафте
                        LocalProfile.PlayerCraftData.Result = recipeName;
                        // One second is added on top of the recipe duration. A 60-second recipe
                        // started now gets a finish time 61 seconds from now.
                        LocalProfile.PlayerCraftData.FinishTime =  DateTime.UtcNow + recipe.Duration + TimeSpan.FromSeconds(1);
                        // Version is raised on every local change to craft data, both here and
                        // when the result is received.
                        LocalProfile.PlayerCraftData.Version++;
                    }
                    // The callback runs even when the response had errors, in which case result is
                    // false.
                    callback(result);
                });
    }

    /// <summary>
    /// Claims the finished craft. speedUp is sent as 0 or 1. On success the crafted item is added
    /// locally and the craft state is reset.
    /// </summary>
    public void ReceiveCraftResult(bool speedUp, Action<bool> callback) {
        new LogEventRequest()
                .SetEventKey("ReceiveCraftingResult")
                .SetEventAttribute("speedUp", Convert.ToInt32(speedUp))
                .Send((resp) => {
                    if (resp.HasErrors) {
                        Debug.LogError(resp.Errors.JSON);
                    }
                    var result = resp != null && resp.ScriptData != null ? resp.ScriptData.GetBoolean("result") ?? false : false;
                    if (result) {
                        // The recipe is looked up from PlayerCraftData.Result, so this relies on
                        // the name that StartCraft stored. The name is cleared only after this
                        // lookup.
                        Recipe recipe = CraftRecipes.GetRecipe(LocalProfile.PlayerCraftData.Result);
                        VirtualGoodInfo vg = virtualGoodsInfo.GetVirtualGoodInfo(recipe.Result);
                        vg.possessionAmount += 1;
                        // The name is set explicitly in case the good was not yet on the account.
                        vg.name = recipe.Result;
                        virtualGoodsInfo.SetVGood(vg);
                        VirtualGoodsInfo = virtualGoodsInfo;
                        //Сбрасываем информацию о крафте
                        LocalProfile.PlayerCraftData.Result = null;
                        // A default DateTime together with a null Result marks that no craft is in
                        // progress.
                        LocalProfile.PlayerCraftData.FinishTime = new DateTime();
                        LocalProfile.PlayerCraftData.Version++;
                        if (speedUp) {
                            // Only a speed-up spends currency, so balances are re-read from the
                            // response only in that case.
                            ParseAndUpdateCurrencies(resp.ScriptData, true, true);
                        }
                    }
                    callback(result);
                });
    }

    /// <summary>
    /// Only one request runs at a time. The lobby network manager stays disabled until the response
    /// arrives, and then both it and the guard flag are reset.
    /// </summary>
    public void UpdateServerVersion() {
        if (updateServerVersionInProgress) {
            return;
        }
        updateServerVersionInProgress = true;
        Client.MainMenu.LobbyNetworkManager.enabled = false;
        var getConfigRequest = new GSRequestData();
        getConfigRequest.AddBoolean("getConfig", true);
        // A registration request with empty credentials and a getConfig flag is used as the
        // carrier for the status query. The parser is given the response's Errors data, not its
        // ScriptData.
        new RegistrationRequest()
                .SetUserName(string.Empty)
                .SetPassword(string.Empty)
                .SetDisplayName(string.Empty)
                .SetScriptData(getConfigRequest)
                .Send((resp) =>
                {
                    Client.MainMenu.LobbyNetworkManager.enabled = true;
                    updateServerVersionInProgress = false;
                    SetServerStatus(resp.Errors);
                });
    }

    /// <summary>
    /// The previous version and stack status are saved before the parser overwrites them, so the
    /// reload check can compare old and new values.
    /// </summary>
    void SetServerStatus(GSData gsData) {
        string oldServerVer = ServerVersion;
        StackStatus oldStackStatus = StackStatus;
        string newServerVer;
        StackStatus newStackStatus;
        Assets.Scripts.Network.Parsers.ServerStateParserGS.Parse(gsData, out newServerVer, out newStackStatus);
        ServerVersion = newServerVer;
        StackStatus = newStackStatus;
        // The && binds tighter than the ||. The profile is reloaded when a non-empty version
        // differs from the previous one, or when the stack has just switched to Crash. An
        // empty version never triggers a reload, and staying Crash does not reload again.
        if (!string.IsNullOrEmpty(ServerVersion) && !ServerVersion.Equals(oldServerVer) ||
                (oldStackStatus != StackStatus.Crash && StackStatus == StackStatus.Crash)) {
            UpdateProfile();
        }
    }

    /// <summary>
    /// Tracks lobby connectivity. On regaining the server it resets the platform's
    /// connection-attempt counter. On losing it, any matchmaking in progress is marked as failed.
    /// </summary>
    void GameSparksAvailableListener(bool isAvailable) {
        Debug.Log("GameSparks changed available status! IsAvailable: " + isAvailable);
        if (isAvailable) {//Если имеем доступ к серверу
            lobbyNetworkStatus = LobbyNetworkStatus.Connected;
            // The counter is a shared static on the platform and is reset atomically.
            Interlocked.Exchange(ref GameSparks.Platforms.DefaultPlatform.connectAttempts, 0);
            var platform = GS.GSPlatform as GameSparks.Platforms.PlatformBase;
            // firstAvailable makes sure the exception reporter is attached only once, even when
            // availability flips many times.
            if (this.firstAvailable && platform != null) {
                platform.ExceptionReporter += e => {
                    Client.Main.HandleLog(e.Message, e.StackTrace, LogType.Exception);
                };
                this.firstAvailable = false;
            }
        } else {
            //Если потеряли связь с сервером
            lobbyNetworkStatus = LobbyNetworkStatus.Disconnected; //Состояние в любом случае - Disconnected
            // Only an in-progress search is marked failed. A found or finished match keeps its
            // status.
            if (matchMakingStatus == MatchMakingStatus.InProgress) {
                matchMakingStatus = MatchMakingStatus.Failed;
            }
        }
    }

    static void SessionTerminatedListener(SessionTerminatedMessage message) {
        Debug.Log("SESSION IS TERMINATED");
        // Static, so it touches only global client state and no instance fields.
        Client.Main.SetInactiveState();
    }

    /// <summary>
    /// Rebuilds matchPlayers from the participant list with only peer id, name and player id. This
    /// replaces the fuller entries set by MatchFoundListener.
    /// </summary>
    void UpdateMatchListener(MatchUpdatedMessage message) {
        if (message.HasErrors) {
            MatchMakingStatus = MatchMakingStatus.Failed;
            Debug.LogError("MatchUpdateMessage received with errors! Details: " + message.Errors.JSON);
        } else {
            var infoList = new List<PlayerInfo>();
            foreach (var p in message.Participants) {
                infoList.Add(new PlayerInfo() {
                    peerId = p.PeerId.Value,
                    name = p.DisplayName,
                    playerId = p.Id,
                });                
            }
            matchPlayers = infoList.ToArray();
            // newPlayers holds peer ids waiting for names. For example, with pending [3, 5] and
            // participants with peers 1 and 3, connectHandler is called only for 3. Peer 5 is then
            // dropped by the Clear below.
            for (int i = 0; i < newPlayers.Count; ++i) {
                int peerId = newPlayers[i];
                for (int j = 0; j < matchPlayers.Length; ++j) {
                    PlayerInfo player = matchPlayers[j];
                    if (player.peerId == peerId) {
                        connectHandler(new PlayerInfo() {
                            peerId = peerId,
                            name = player.name
                        });
                    }
                }
            }
            newPlayers.Clear();
        }
    }

    enum UpdateWeeklyEventStatus { Default, InProgress }

    void MatchFoundListener(MatchFoundMessage message) {
        if (message.HasErrors) {
            MatchMakingStatus = MatchMakingStatus.Failed;
            Debug.LogError("MatchFoundMessage received with errors! Details: " + message.Errors.JSON);
        } else {
            // A match found while no search is in progress is ignored completely: no status
            // change, no player list and no analytics.
            if (matchMakingStatus != MatchMakingStatus.InProgress) {
                Debug.LogWarning("Incorrect MatchMakingStatus on MatchFound message!");
                return;
            }
            int mapIndex = -1;
            // A missing mapIndex falls back to map 0, with an error logged.
            if (!message.MatchData.ContainsKey("mapIndex")) {
                Debug.LogError("No mapIndex in matchData");
                mapIndex = 0;
            } else {
                mapIndex = (int) message.MatchData.GetNumber("mapIndex");
            }

            int actualLoc = -1;
            // The last character of the short code is read as the location digit. TryParse leaves
            // 0 on failure, so a non-digit ending counts as location 0. A mismatch is only logged,
            // and mapIndex is still used.
            int.TryParse(message.MatchShortCode.Substring(message.MatchShortCode.Length - 1), out actualLoc);
            if (actualLoc != mapIndex) {
                Debug.LogError("Wrong mapIndex!");
            }
            
            matchInfo = new MatchInfo(
                message.MatchId,
                message.Host,
                message.Port.Value,
                message.AccessToken,
                message.MatchShortCode.StartsWith("Tutorial"),
                mapIndex);

            // The status is set before the player array is built. The played-match counter also
            // rises here, once per accepted match.
            MatchMakingStatus = MatchMakingStatus.MatchFound;

            //Counting matches
            IncreasePlayedMatchCount();

            var infoList = new List<PlayerInfo>();
            // characterTypes lines up with the participant order. iter advances once per
            // participant, so the list needs at least as many entries as there are participants.
            var types = message.ScriptData.GetIntList("characterTypes");
            int iter = 0;
            foreach (var p in message.Participants) {
                SkillSet activeSkillSet = null;
                SkillSet passiveSkillSet = null;
                int anomaliesAmount = 0;
                int partsAmount = 0;
                // Only the local player's entry gets skill sets and anomaly/part amounts. Every
                // other participant gets null sets and zeros.
                if(p.Id == localProfile.id) {
                    activeSkillSet = localProfile.activeSkillSet;
                    passiveSkillSet = localProfile.passiveSkillSet;
                    anomaliesAmount = message.ScriptData.GetInt("anomaliesAmount") ?? 0;
                    partsAmount = message.ScriptData.GetInt("partsAmount") ?? 0;
                }
                infoList.Add(new PlayerInfo() {
                    playerId = p.Id,
                    peerId = p.PeerId.Value,
                    name = p.DisplayName,
                    characterType = (CharacterType)types[iter++],
                    activeSkillSet = activeSkillSet,
                    passiveSkillSet = passiveSkillSet,
                    specialization = p.ParticipantData.GetString("specialization"),
                    skin = p.ParticipantData.GetString("skin"),
                    parachute = p.ParticipantData.GetString("parachute"),
                    level = (int)p.ParticipantData.GetNumber("level"),
                    meleeWeaponId = (int)p.ParticipantData.GetNumber("meleeWeapon"),
                    placeOfDeathItemIndex = (int)p.ParticipantData.GetNumber("placeOfDeathItemIndex"),
                    anomaliesAmount = anomaliesAmount,
                    partsAmount = partsAmount
                });
            }
            matchPlayers = infoList.ToArray();

            //Отсылаем аналитику о начале матча
            Analytics.AnalyticsData matchFoundEvent = new Analytics.AnalyticsData("MatchFound");
            // The event carries five parameters before SendAnalyticsEvent adds the session fields.
            matchFoundEvent.AddParam("mapIndex", mapIndex);
            matchFoundEvent.AddParam("characterType", localProfile.curCharacterType.ToString());
            matchFoundEvent.AddParam("characterSkin", localProfile.customizationInfo.GetItem(localProfile.curCharacterType, ItemType.Skin).name);
            matchFoundEvent.AddParam("passiveSkills", localProfile.passiveSkillSet.ToString());
            matchFoundEvent.AddParam("playersCount", matchPlayers.Length);
            SendAnalyticsEvent(matchFoundEvent);
        }
    }

    /// <summary>
    /// Unlike MatchFoundListener, an unexpected status here only logs a warning. The status is
    /// still set to MatchNotFound.
    /// </summary>
    void MatchNotFoundListener(MatchNotFoundMessage message) {
        if (message.HasErrors) {
            MatchMakingStatus = MatchMakingStatus.Failed;
            Debug.LogError("MatchNotFoundMessage received with errors! Details: " + message.Errors.JSON);
        } else {
            if (matchMakingStatus != MatchMakingStatus.InProgress) {
                Debug.LogWarning("Incorrect MatchMakingStatus on MatchNotFound message!");
            }
            MatchMakingStatus = MatchMakingStatus.MatchNotFound;
        }
    }

    /// <summary>
    /// Dispatches on ExtCode. Codes that match none of the branches are ignored.
    /// </summary>
    void ScriptMessageListener(ScriptMessage message) {
        if (message.ExtCode == "weeklyEventInfoUpdated") {
            string weeklyEventInfoJson = message.Data.GetString("currentWeeklyEventInfo");
            localProfile.curWeeklyEventInfo = ParseWeeklyEventInfo(weeklyEventInfoJson);
            weeklyEventInfoJson = message.Data.GetString("lastWeeklyEventInfo");
            localProfile.lastWeeklyEventInfo = ParseWeeklyEventInfo(weeklyEventInfoJson);
            // Listeners are told only after both the current and the last weekly info have been
            // parsed and stored.
            if (OnWeeklyEventInfoUpdate != null) {
                OnWeeklyEventInfoUpdate();
            }
        } else if (message.ExtCode == "chestSlots") {
            UpdateChestSlots(message.Data);
        } else if (message.ExtCode == "MatchResultMessage") {
            string matchId = message.Data.GetString("matchId");
            // A reward is applied only when it names the current match. Results with no current
            // match, or for another match, are discarded.
            if (matchInfo == null || matchInfo.matchId != matchId) {
                Debug.LogWarning("SKIP INVALID MATCH REWARD!");
                return;
            }
            string chestInfoJson = message.Data.GetString("chestInfoJSON");
            ExperienceRewardsInfo experienceInfo = default(ExperienceRewardsInfo);
            string experienceRewardJson = message.Data.GetString("experienceRewardJSON");
            // Without experience JSON, experienceInfo stays at its default value.
            if (experienceRewardJson != null) {
                experienceInfo = JsonUtility.FromJson<ExperienceRewardsInfo>(experienceRewardJson);
            }
            List<int> killedCharacterTypes = message.Data.GetIntList("killedCharacterTypes");
            List<int> characterCards = message.Data.GetIntList("characterCards");
            // Missing fields default to place 1 and zero counts. Missing kill or card lists become
            // zero arrays with one slot per CharacterType value.
            MatchResultInfo matchResult = new MatchResultInfo() {
                reward = ParseRewardInfo(message.Data),
                place = message.Data.GetInt("place") ?? 1,
                killsCount = message.Data.GetInt("killsCount") ?? 0,
                lifeTime = message.Data.GetFloat("lifeTime") ?? 0f,
                chest = string.IsNullOrEmpty(chestInfoJson) ? default(ChestInfo) : JsonUtility.FromJson<ChestInfo>(chestInfoJson),
                damage = message.Data.GetInt("damage") ?? 0,
                haveNoEmptySlots = message.Data.GetBoolean("allSlotsBusy") ?? false,
                receivedRating = message.Data.GetInt("receivedRating") ?? 0,
                receivedExp = message.Data.GetInt("receivedExp") ?? 0,
                playerKicked = message.Data.GetBoolean("playerKicked") ?? false,
                experienceInfo = experienceInfo,
                matchId = matchId,
                charType = localProfile.curCharacterType,
                killedCharacterTypes = killedCharacterTypes == null ? new int[Enum.GetValues(typeof(CharacterType)).Length] : killedCharacterTypes.ToArray(),
                characterCards = characterCards == null ? new int[Enum.GetValues(typeof(CharacterType)).Length] : characterCards.ToArray()
            };
            // For a kicked player, level, rating, currencies and analytics are not updated, but
            // the result is still passed on.
            if (!matchResult.playerKicked) {
                localProfile.LevelInfo = new Assets.Scripts.Network.LevelInfoParserGS().GetProfileLevelInfo(message.Data);
                UpdateRatingSystemInfo(message.Data);
                ParseAndUpdateCurrencies(message.Data, false, false);
                SendMatchResultAnalytic(matchResult);
            }
            SetMatchResult(matchResult);
        } else if (message.ExtCode == "currenciesInfo") {
            ParseAndUpdateCurrencies(message.Data, true, false);
        } else if (message.ExtCode == "SkillSet") {
            SetSkillSetInfo(message.Data);
        } else if (message.ExtCode == "RatingSystemInfo") {
            UpdateRatingSystemInfo(message.Data);
        } else if (message.ExtCode == "matchDamageTakenStats") {
            List<int> weaponIds = message.Data.GetIntList("weaponIds");
            List<int> damage = message.Data.GetIntList("damage");
            // Tracked items are matched by item name. Tracked sources are matched by negative
            // weapon ids cast to DamageSource.
            string[] trackedItems = { "Mine", "Grenade", "Molotov" };
            DamageSource[] trackedSources = { DamageSource.Zone };
            Analytics.AnalyticsData damageEvent = new Analytics.AnalyticsData("DamageTakenStats");
            foreach (string itemName in trackedItems) {
                // Every tracked key starts at 0, so the event always has four parameters, even for
                // sources that dealt no damage.
                damageEvent.AddParam(itemName, 0);
            }
            foreach (DamageSource source in trackedSources) {
                damageEvent.AddParam(source.ToString(), 0);
            }
            // weaponIds and damage are parallel lists of the same length. Entry i of damage
            // belongs to weapon i.
            for (int i = 0; i < weaponIds.Count; ++i) {
                int weaponId = weaponIds[i];
                ItemData item = Client.MonoBehaviours.Settings.Instance.itemSettings.GetItem(weaponId);
                // Unknown non-negative ids are skipped. Negative ids skip the item lookup, so a
                // null item is not dereferenced on that path.
                if (item == null && weaponId >= 0) {
                    continue;
                }
                int index = weaponId < 0
                        ? Array.IndexOf(trackedSources, (DamageSource)weaponId)
                        : Array.IndexOf(trackedItems, item.name);
                // Ids that map to an untracked item or source are skipped. For example, a Grenade
                // item gives index 1, and damage[i] is written under "Grenade".
                if (index < 0) {
                    continue;
                }
                string paramName = weaponId < 0 ? trackedSources[index].ToString() : trackedItems[index];
                damageEvent.AddParam(paramName, damage[i]);
            }
            SendAnalyticsEvent(damageEvent);
        }
    }

    /// <summary>
    /// Serializable so that JsonUtility can map a JSON object holding a "skills" array of key/value
    /// entries.
    /// </summary>
    [Serializable]
    class _SkillData
    {
        public _SkillDataItem[] skills;
    }

    [Serializable]
    class _SkillDataItem
    {
        public string key;
        public int value;
    }

    /// <summary>
    /// A sequential reader over a realtime packet. Fields must be read in the same order, and with
    /// the same types, as they were written. Each numeric or vector read calls .Value, which throws
    /// when the getter returns no value.
    /// </summary>
    class IncomingPacket : IIncomingPacket
    {
        readonly RTPacket packet;
        /// <summary>
        /// Field indices start at 1. Every Read call moves to the next index, whether or not it
        /// succeeds.
        /// </summary>
        uint index = 1;

        public IncomingPacket(RTPacket packet) {
            this.packet = packet;
        }

        public int Sender {
            get { return packet.Sender; }
        }

        public int ReadInt() {
            return packet.Data.GetInt(index++).Value;
        }

        public long ReadLong() {
            return packet.Data.GetLong(index++).Value;
        }

        public float ReadFloat() {
            return packet.Data.GetFloat(index++).Value;
        }

        public double ReadDouble() {
            return packet.Data.GetDouble(index++).Value;
        }

        public string ReadString() {
            // Unlike the other readers, this one passes a missing string through as null instead
            // of throwing.
            return packet.Data.GetString(index++);
        }

        public Vector2 ReadVector2() {
            return packet.Data.GetVector2(index++).Value;
        }

        public Vector3 ReadVector3() {
            return packet.Data.GetVector3(index++).Value;
        }

        public Vector4 ReadVector4() {
            return packet.Data.GetVector4(index++).Value;
        }

        public Quaternion ReadQuaternion() {
            // The RTVector is read as one field, and each of its four components must have a
            // value.
            var rtVector = packet.Data.GetRTVector(index++).Value;
            return new Quaternion(rtVector.x.Value, rtVector.y.Value, rtVector.z.Value, rtVector.w.Value);
        }
    }
}
