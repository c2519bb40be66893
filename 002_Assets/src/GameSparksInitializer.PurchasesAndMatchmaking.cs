/*
 * Implements the lobby and match client calls over GameSparks: purchase verification, virtual good
 * and currency purchases, character energy and resources, weekly events, name changes and
 * matchmaking. Every public method builds a GameSparks request, sends it, and in the response
 * handler turns the reply into a client response or bool for the caller. Handlers also patch the
 * shared local state (localProfile, virtualGoodsInfo and the currencies) so the UI reflects the
 * server result without a full reload. Matchmaking keeps its own state in matchMakingStatus and
 * matchShortCode, so CancelMatchMaking only works after StartMatchMaking has put the status in
 * InProgress.
 */
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Client;
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Responses;
using Client.Network.Responses.Lobby;

using ChangeNameResult = Client.Network.Responses.Lobby.ChangeNameResponse.Result;
using ReceiveGoogleProductResult = Client.Network.Responses.Lobby.ReceiveGoogleProductResponse.VerificationResult;

public partial class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
    /// <summary>
    /// Sends a Google Play receipt for server verification. The callback is invoked in every branch
    /// without a null check, so it must be non-null.
    /// </summary>
    public void ReceiveGoogleProductRequest(string signature, string signedData, int compensation,
        Action<ReceiveGoogleProductResponse> callback)
    {
        // Compensation is added to the script data only when it is positive, so zero or a negative
        // value sends no "compensation" key at all.
        var requestData = new GSRequestData();
        if (compensation > 0)
        {
            requestData.AddNumber("compensation", compensation);
        }
        new GooglePlayBuyGoodsRequest()
            .SetSignature(signature)
            .SetSignedData(signedData)
            .SetScriptData(requestData)
            .Send(resp =>
            {
                // The result starts as VERIFICATION_SUCCESS and only the "verificationError"
                // branch changes it. Other errors leave it at success and only fill r.error, so
                // callers must check error as well as verificationResult.
                var r = new ReceiveGoogleProductResponse {verificationResult = ReceiveGoogleProductResult.VERIFICATION_SUCCESS};
                if (resp.HasErrors)
                {
                    if (resp.Errors.ContainsKey("verificationError"))
                    {
                        // The server code arrives as a string and is cast straight to the enum
                        // without a range check. For example, "3" becomes (VerificationResult)3,
                        // and a code with no enum name prints as its number in the message.
                        var error = int.Parse(resp.Errors.GetString("verificationError"));
                        r.verificationResult = (ReceiveGoogleProductResponse.VerificationResult)error;
                        r.error = $"Verification error! Code: {r.verificationResult} ({error})";
                    }
                    else if (resp.Errors.ContainsKey("signedData"))
                        r.error = "The signedData is required but not provided!";
                    else if (resp.Errors.ContainsKey("signature"))
                        r.error = "The signature is required but not provided!";
                    else
                        r.error = resp.Errors.JSON;
                }
                else
                {
                    Debug.Log("Result purchase: " + resp.JSONString);
                    // Currencies granted by the purchase are added on top of the cached balances,
                    // with a missing key counting as 0. For example, 100 cached gold plus Gold 50
                    // gives 150. UpdateProfile then runs for every successful reply.
                    if (resp.CurrenciesAdded != null)
                    {
                        var gold = resp.CurrenciesAdded.GetInt("Gold") ?? 0;
                        var silver = resp.CurrenciesAdded.GetInt("Silver") ?? 0;
                        UpdateCurrencies((int)localProfile.gold + gold, (int)localProfile.silver + silver, true, true);
                    }
                    UpdateProfile();
                }
                callback(r);
            });
    }

    /// <summary>
    /// Spends one energy drink on a character. The server's "characterEnergy" replaces the local
    /// energy value, and one unit of the good is removed from the local inventory. The callback may
    /// be null.
    /// </summary>
    public void UseEnergyDrink(CharacterType charType, string shortCode, Action<bool> callback)
    {
        new LogEventRequest()
            .SetEventKey("UseEnergyDrink")
            .SetEventAttribute("character", (int) charType)
            .SetEventAttribute("vGoodName", shortCode)
            .Send(resp =>
            {
                if (resp.HasErrors)
                {
                    Debug.LogError("Use energy drink error! Message: " + resp.Errors.JSON);
                    if (callback != null)
                    {
                        callback.Invoke(false);
                    }
                }
                else
                {
                    // A missing "result" counts as false, so nothing local changes and the
                    // callback receives false.
                    var result = resp.ScriptData.GetBoolean("result") ?? false;
                    if (result)
                    {
                        var energy = resp.ScriptData.GetInt("characterEnergy") ?? 0;
                        localProfile.characterData[(int) charType].energy = energy;
                        // The refresh time is stamped with the client's UTC clock at the moment
                        // the reply arrives, not with a server time.
                        localProfile.characterData[(int) charType].lastEnergyRefreshTime = DateTime.UtcNow;

                        // After the element is edited, the array is copied and the copy is
                        // assigned back, so localProfile.characterData holds a new array reference
                        // with the same elements.
                        var charData = new CharacterData[localProfile.characterData.Length];
                        localProfile.characterData.CopyTo(charData, 0);
                        localProfile.characterData = charData;

                        var virtGoodData = virtualGoodsInfo.GetVirtualGoodInfo(shortCode);
                        // The count is decremented only when the local entry is initialized. An
                        // unknown good leaves the inventory unchanged.
                        if (virtGoodData.initialized)
                        {
                            virtGoodData.possessionAmount--;
                            virtualGoodsInfo.SetVGood(virtGoodData);
                        }
                    }
                    callback?.Invoke(result);
                }
            });
    }

    /// <summary>
    /// Claims the resources held on a character. Once the server confirms, the resources stored
    /// locally on that character are moved into the global virtual good inventory. The reward shown
    /// to the caller is built from local data, not from the server reply.
    /// </summary>
    public void ReceiveCharacterResourcesRequest(CharacterType characterType,
        Action<ReceiveCharacterResourcesResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("receive_character_resources")
            .SetEventAttribute("character", (int)characterType)
            .Send(resp =>
            {
                var response = new ReceiveCharacterResourcesResponse();
                if (resp.HasErrors)
                {
                    Debug.LogError("Receive character resources response error! Message: " + resp.Errors.JSON);
                    response.error = resp.Errors.JSON;
                }
                else
                {
                    var result = resp.ScriptData.GetBoolean("result") ?? false;
                    // When the server refuses, hasReward is false, error stays null and the local
                    // resources are left untouched. The early return prevents the callback at the
                    // end from being invoked a second time.
                    if (!result)
                    {
                        response.hasReward = false;
                        if (callback != null)
                        {
                            callback.Invoke(response);
                        }
                        return;
                    }
                    var charData = localProfile.characterData[(int)characterType];
                    response.hasReward = charData.resources.Count > 0;
                    if (response.hasReward)
                    {
                        response.reward = new RewardInfo();
                        response.reward.VGoods = new RewardInfo.VirtualGood[charData.resources.Count];
                        var index = 0;
                        // Each reward entry is named by the dictionary key, while the inventory
                        // lookup uses the value's name field. For example, an entry holding
                        // possessionAmount 3 yields a reward of quantity 3 and adds 3 to that
                        // inventory good.
                        foreach(var res in charData.resources)
                        {
                            response.reward.VGoods[index++] = new RewardInfo.VirtualGood()
                            {
                                name = res.Key,
                                quantity = res.Value.possessionAmount
                            };
                            var virtGood = virtualGoodsInfo.GetVirtualGoodInfo(res.Value.name);
                            // Marking the good initialized means a good that was not yet known
                            // locally counts as owned once the amount has been added.
                            virtGood.initialized = true;
                            virtGood.possessionAmount += res.Value.possessionAmount;
                            virtualGoodsInfo.SetVGood(virtGood);
                        }
                    }
                    // The character's resources are cleared even when there were none, so the same
                    // claim is never applied to the local inventory twice.
                    charData.resources.Clear();
                    //Update local profile
                    var charactersData = new CharacterData[localProfile.characterData.Length];
                    localProfile.characterData.CopyTo(charactersData, 0);
                    localProfile.characterData = charactersData;
                }
                if (callback != null)
                {
                    callback.Invoke(response);
                }
            });
    }

    /// <summary>
    /// Finishes a character's travel at once. The callback is invoked without a null check, so it
    /// must be non-null. On success the local copy of the character stops moving and pays the
    /// fast-travel energy cost.
    /// </summary>
    public void SpeedUpCharacterRequest(CharacterType characterType, Action<bool> callback)
    {
        new LogEventRequest()
            .SetEventKey("speed_up_character")
            .SetEventAttribute("character", (int) characterType)
            .Send(resp =>
            {
                if(resp.HasErrors)
                {
                    Debug.LogError("Speed up character response error! Message: " + resp.Errors.JSON);
                    callback.Invoke(false);
                }
                else
                {
                    var result = resp.ScriptData.GetBoolean("result") ?? false;
                    if (result)
                    {
                        var charsData = new CharacterData[localProfile.characterData.Length];
                        localProfile.characterData.CopyTo(charsData, 0);
                        //Reset move start time
                        charsData[(int) characterType].moveStartTime = charsData[(int) characterType].moveFinishTime =
                            default(DateTime);
                        // VIP players skip the energy cost. For everyone else the cost is
                        // subtracted and floored at zero, so 3 energy with a cost of 5 gives 0
                        // rather than -2.
                        if (!LocalProfile.vipStatusInfo.IsVIPStatusActive)
                        {
                            charsData[(int) characterType].energy =
                                Mathf.Max(0,
                                    charsData[(int) characterType].energy -
                                    CharacterDataDescription.fastTravelCost);
                        }
                        charsData[(int)characterType].lastEnergyRefreshTime = DateTime.UtcNow;

                        // Unlike the other handlers, this one edits a fresh copy of the array and
                        // then assigns it, so the old array is never modified.
                        localProfile.characterData = charsData;
                    }
                    callback.Invoke(result);
                }
            });
    }

    /// <summary>
    /// Signs the player up for the weekly event. A "timeout" error is only logged as a warning and
    /// leaves response.error null, so the caller sees no error. Any other error text goes into
    /// response.error.
    /// </summary>
    public void WeeklyEventSignUpRequest(Action<WeeklyEventSignUpResponse> callback)
    {
        new LogEventRequest()
                .SetEventKey("weekly_event_sign_up_request")
                .Send(resp =>
                {
                    var response = new WeeklyEventSignUpResponse();
                    if (resp.HasErrors)
                    {
                        string errorType = resp.Errors.GetString("error");
                        if (errorType != null && errorType.Equals("timeout"))
                        {
                            Debug.LogWarning(resp.Errors.JSON);
                        }
                        else
                        {
                            response.error = resp.Errors.JSON;
                        }

                        // With no callback there is no one to receive the error, so the handler
                        // throws instead. After a timeout the exception message is null.
                        if(callback == null)
                            throw new Exception(response.error);
                    }
                    else
                    {
                        // On success only the weekly event info is refreshed from the script data.
                        UpdateWeeklyEventInfo(resp.ScriptData);
                    }
                    if (callback != null)
                    {
                        callback.Invoke(response);
                    }
                });
    }

    /// <summary>
    /// Fetches name suggestions. The callback is invoked with null on error, or with the
    /// "user_names" list as an array otherwise. The callback must be non-null.
    /// </summary>
    public void GetRandomNames(Action<string[]> callback)
    {
        new LogEventRequest()
            .SetEventKey("get_random_names")
                .Send(resp =>
                {
                    if (resp.HasErrors)
                    {
                        Debug.LogError(resp.Errors.JSON);
                        callback(null);
                    }
                    else
                    {
                        callback(resp.ScriptData.GetStringList("user_names").ToArray());
                    }
                });
    }

    /// <summary>
    /// Claims the weekly event reward. Errors are handled the same way as in the sign-up call. On
    /// success, virtual goods, currencies, skill sets and weekly event info are all refreshed from
    /// the same script data, in that order.
    /// </summary>
    public void GetWeeklyEventRewardRequest(Action<GetWeeklyEventRewardResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("get_weekly_event_reward_request")
            .Send(resp =>
            {
                var response = new GetWeeklyEventRewardResponse();
                if (resp.HasErrors)
                {
                    string errorType = resp.Errors.GetString("error");
                    if (errorType != null && errorType.Equals("timeout"))
                    {
                        Debug.LogWarning(resp.Errors.JSON);
                    }
                    else
                    {
                        response.error = resp.Errors.JSON;
                    }
                    if (callback == null)
                        throw new Exception(response.error);
                }
                else
                {
                    SetVirtualGoodsInfo(resp.ScriptData);
                    ParseAndUpdateCurrencies(resp.ScriptData, true, false);
                    SetSkillSetInfo(resp.ScriptData);
                    UpdateWeeklyEventInfo(resp.ScriptData);
                }
                if (callback != null)
                    callback(response);
            });
    }

    /// <summary>
    /// Always reruns UpdateActiveSkillSet, even when the type is unchanged. SetCurrentCharacterType
    /// further down skips both steps in that case.
    /// </summary>
    public void SetCharacterType(CharacterType type)
    {
        localProfile.curCharacterType = type;
        UpdateActiveSkillSet();
    }
    
    /// <summary>
    /// Queues a matchmaking search with the current character's look and loadout. The packet queue
    /// is cleared before the connection and status checks, so it is emptied even by a call that
    /// then throws.
    /// </summary>
    public void StartMatchMaking(string matchType, int location)
    {
        packetQueue.Clear();

        CheckConnectionAndAuthorization();
        // A new search may start only from an idle, failed or not-found state. A second call while
        // matchmaking is active throws instead of sending a duplicate request.
        if (matchMakingStatus != MatchMakingStatus.Inactive
            && matchMakingStatus != MatchMakingStatus.Failed
            && matchMakingStatus != MatchMakingStatus.MatchNotFound)
            throw new Exception("Matchmaking already running!");

        matchShortCode = matchType;
        MatchMakingStatus = MatchMakingStatus.InProgress;
        // The start time is recorded from Unity's game clock (Time.time), not from wall time.
        matchmakingStartTime = Time.time;

        AnalyticsData analyticsData =
            new AnalyticsData("MatchmakingRequested")
                .AddParam("mapIndex", location)
                .AddParam("characterType", localProfile.curCharacterType.ToString());

        SendAnalyticsEvent(analyticsData);

        GSRequestData data = new GSRequestData();
        var characterType = localProfile.curCharacterType;
        var curCharUpgradeData = localProfile.CharactersUpgradeData.GetCharacterData(characterType);

        string skin = curCharUpgradeData.specializationDict[curCharUpgradeData.specialization].skin;

        // When the specialization has no stored skin, the loop picks the first skin item that is
        // marked default for that specialization. If none matches, skin stays null or empty and is
        // sent that way.
        if (string.IsNullOrEmpty(skin))
        {
            var itemsCount = CustomizationItemsInfo.GetCount(characterType, ItemType.Skin);
            for (var i = 0; i < itemsCount; i++)
            {
                var item = CustomizationItemsInfo.GetItem(characterType, ItemType.Skin, i) as SkinItemData;
                if (item.specializationName == curCharUpgradeData.specialization && item.isDefault)
                {
                    skin = item.name;
                    break;
                }
            }
        }

        data.AddNumber("character", (int)characterType);
        // The specialization string is the specialization name followed by the number of unlocked
        // items whose names start with it. For example, specialization "X" with unlocked items
        // "X1", "X2" and "Y1" sends "X2".
        data.AddString("specialization",
            curCharUpgradeData.specialization +
            curCharUpgradeData.unlockedItems.Count(s => s.StartsWith(curCharUpgradeData.specialization)));
        data.AddString("skin", skin);
        data.AddString("parachute", localProfile.customizationInfo.GetItem(characterType, ItemType.Parachute).name);
        data.AddNumber("level", localProfile.LevelInfo.level);
        data.AddNumber("location", location);
        data.AddNumber("meleeWeapon", localProfile.customizationInfo.GetMeleeWeaponId(characterType));
        data.AddNumber("placeOfDeathItemIndex", localProfile.customizationInfo.GetPlaceOfDeathItemIndex(characterType));

        new MatchmakingRequest()
            .SetMatchShortCode(matchType)
            .SetSkill(0)
            .SetParticipantData(data)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    // An error only marks the status as Error if the search is still the active
                    // one. A cancel that already set Inactive is not overwritten.
                    if (matchMakingStatus == MatchMakingStatus.InProgress)
                    {
                        matchMakingStatus = MatchMakingStatus.Failed;
                    }

                    Debug.LogError("MatchMaking request error! Details: " + (response.Errors.JSON).ToString());
                    return;
                }

                // A successful reply only updates PlayedMatchCount and leaves the status in
                // InProgress.
                PlayedMatchCount = (int)response.ScriptData.GetInt("PlayedMatchCount");
            });


        // MatchResultInfo is cleared right after Send is called, so the result of an earlier match
        // does not carry over into the new search.
        MatchResultInfo = null;
    }

    /// <summary>
    /// Cancels the running search. It throws unless the status is InProgress.
    /// </summary>
    public void CancelMatchMaking()
    {
        CheckConnectionAndAuthorization();
        if (matchMakingStatus != MatchMakingStatus.InProgress)
            throw new Exception("Matchmaking is not running!");

        // The status is set to Inactive before the cancel is sent. The start handler then sees a
        // non-InProgress status and does not turn a late error into Failed.
        MatchMakingStatus = MatchMakingStatus.Inactive;

        new MatchmakingRequest()
            .SetMatchShortCode(matchShortCode)
            .SetAction("cancel")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    // A failed cancel is only logged, and the local status stays Inactive.
                    Debug.LogError("MatchMaking cancel request error! Details: " + (response.Errors.JSON).ToString());
                }
            });

        var analyticsData = new AnalyticsData("CancelMatchmaking");
        int mapIndex = -1;
        // The analytics map index is taken from the last character of the match short code only.
        // "match3" reports 3, "map12" reports 2, and a non-digit ending omits the parameter.
        string mapIndexString = matchShortCode.Substring(matchShortCode.Length - 1);
        if (int.TryParse(mapIndexString, out mapIndex))
            analyticsData.AddParam("mapIndex", mapIndex);
        SendAnalyticsEvent(analyticsData);
    }

    /// <summary>
    /// Only changes the type, and only reruns UpdateActiveSkillSet, when the type actually differs.
    /// </summary>
    void SetCurrentCharacterType(CharacterType type){
        if (localProfile.curCharacterType == type)
            return;

        localProfile.curCharacterType = type;
        UpdateActiveSkillSet();
    }

    /// <summary>
    /// Buys a set of virtual goods, each given by short code and count. The vGoods sequence is
    /// enumerated again inside the handler, so it must still yield the same pairs when the reply
    /// arrives.
    /// </summary>
    public void BuyVirtualGoods(IEnumerable<KeyValuePair<string, int>> vGoods, string currency, Action<bool> callback)
    {
        var vg = new GSRequestData();
        foreach (var vgood in vGoods)
        {
            vg.AddNumber(vgood.Key, vgood.Value);
        }
        new LogEventRequest()
            .SetEventKey("BuyVirtualGoods")
            .SetEventAttribute("vGoods", vg)
            .SetEventAttribute("currency", currency)
            .Send(resp =>
            {
                if(resp.HasErrors)
                {
                    Debug.LogError(resp.Errors.JSON);
                }

                // The script data is read even when the reply has errors. A missing or false
                // result triggers UpdateProfile to reload the profile instead of patching it
                // locally.
                var result = resp.ScriptData.GetBoolean("result") ?? false;
                if (!result)
                {
                    UpdateProfile();
                }
                else
                {
                    int costGold = 0;
                    int costSilver = 0;
                    foreach (var vgood in vGoods)
                    {
                        // A "Silver" entry means buying silver with gold. The amount divided by
                        // GoldConvertationCost, passed through Mathf.CeilToInt, is charged in
                        // gold, and the amount itself is added to silver.
                        if (vgood.Key.Equals("Silver"))
                        {
                            costGold += Mathf.CeilToInt(vgood.Value / GoldConvertationCost);
                            costSilver += vgood.Value;
                        }
                        else
                        {
                            var virtGood = virtualGoodsInfo.GetVirtualGoodInfo(vgood.Key);
                            virtGood.name = vgood.Key;
                            virtGood.possessionAmount += vgood.Value;
                            virtualGoodsInfo.SetVGood(virtGood);
                            // Every other entry is added to the local inventory and charged
                            // hardCurrencyCost times its count in gold. For example, 2 of a good
                            // costing 5 adds 2 to the inventory and subtracts 10 gold.
                            costGold += virtGood.hardCurrencyCost * vgood.Value;
                        }
                    }
                    VirtualGoodsInfo = virtualGoodsInfo;
                    UpdateCurrencies((int)(localProfile.gold - costGold), (int)(localProfile.silver + costSilver), true, true);
                }
                callback?.Invoke(result);
            });
    }

    public void BuyGameSparksVirtualGood(string shortCode, string currency, Action<Response> callback)
    {
        // The counter is raised before the request is sent and lowered first thing in the handler,
        // so it counts purchases still awaiting a reply.
        ++gameSparksVirtualGoodBuyInprogressCount;
        new BuyVirtualGoodsRequest()
            .SetShortCode(shortCode)
            .SetCurrencyShortCode(currency)
            .SetQuantity(1)
            .Send(response =>
            {
                --gameSparksVirtualGoodBuyInprogressCount;
                var res = new Response();
                if (response.HasErrors)
                {
                    Debug.LogError(response.JSONString);

                    string errorType = response.Errors.GetString("error");
                    if (errorType != null && errorType.Equals("timeout"))
                    {
                        Debug.LogWarning(response.Errors.JSON);
                    }
                    else
                    {
                        Debug.LogError(response.Errors.JSON);
                    }
                    // Every error, including a timeout, is passed to the caller through res.error.
                    // The full response has already been logged as an error above.
                    res.error = response.Errors.JSON;
                }
                else
                {
                    ParseAndUpdateCurrencies(response.ScriptData, false, false);
                    SetVirtualGoodsInfo(response.ScriptData);
                    int cost = 0;
                    // The analytics cost is read from the goods info just refreshed from the
                    // reply. Gold uses hardCurrencyCost, Silver uses softCurrencyCost, and any
                    // other currency reports 0.
                    if (currency == "Gold")
                    {
                        cost = VirtualGoodsInfo.GetVirtualGoodInfo(shortCode).hardCurrencyCost;
                    }
                    else if (currency == "Silver")
                    {
                        cost = VirtualGoodsInfo.GetVirtualGoodInfo(shortCode).softCurrencyCost;
                    }
                    SendInAppPurchaseAnalytic(shortCode, "GameSparksVirtualGood", 1, cost, currency);
                }
                callback?.Invoke(res);
            });
    }

    /// <summary>
    /// Exchanges a currency pack. The callback is invoked with null on error, or with the parsed
    /// reward otherwise, and must be non-null.
    /// </summary>
    public void ConvertCurrencyRequest(string pack, Action<RewardInfo> callback)
    {
        new LogEventRequest()
            .SetEventKey("convert_currency")
            .SetEventAttribute("pack", pack)
            .Send(resp =>
            {
                if (resp.HasErrors)
                {
                    Debug.LogError(resp.Errors.JSON);
                    callback(null);
                }
                else
                {
                    var info = ParseRewardInfoFromGsData(resp.ScriptData);
                    if (info.currencies != null)
                    {
                        var newGold = (int)localProfile.gold;
                        var newSilver = (int) localProfile.silver;
                        // Only entries named "Silver" or "Gold" are added to the cached balances;
                        // other currency names are ignored. For example, 200 cached silver plus
                        // Silver 500 gives 700.
                        foreach (var curr in info.currencies)
                        {
                            if (curr.name == "Silver")
                            {
                                newSilver += (int) curr.quantity;
                            }
                            else if (curr.name == "Gold")
                            {
                                newGold += (int) curr.quantity;
                            }
                        }
                        UpdateCurrencies(newGold, newSilver, true, true);
                    }

                    callback(info);
                }
            });
    }

    /// <summary>
    /// Validates or applies a new display name. check_only is sent as 1 or 0. A check-only success
    /// returns Ok without changing anything, and an applied change also updates the cached name and
    /// change count.
    /// </summary>
    public void ChangeNameRequest(string newName, bool checkOnly, Action<ChangeNameResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("change_name")
            .SetEventAttribute("name", newName)
            .SetEventAttribute("check_only", checkOnly ? 1 : 0)
            .Send(r =>
            {
                var response = new ChangeNameResponse();
                if (r.HasErrors)
                {
                    string profanityList = r.Errors.GetString("change_name_error");
                    // The presence of "change_name_error" alone decides BadName; its contents are
                    // not read. Other errors copy the "error" text.
                    if (profanityList != null)
                        response.result = ChangeNameResult.BadName;
                    else
                    {
                        response.error = r.Errors.GetString("error");
                        Debug.LogError("Change name error: " + response.error);
                    }
                }
                else
                {
                   switch (r.ScriptData.GetString("result"))
                   {
                        case "success_checked":
                            response.result = ChangeNameResult.Ok;
                            break;
                        case "success_changed":
                            response.result = ChangeNameResult.OkAndChanged;
                            localProfile.displayName = r.ScriptData.GetString("name");
                            localProfile.countOfChangedNames = (int)r.ScriptData.GetNumber("countOfChangedNames").Value;
                            //Take money on second and later name changing
                            if (localProfile.countOfChangedNames > 1)
                            {
                                // The first change is free. When the server reports a count of 2
                                // or more, 10000 silver is subtracted locally, mirroring the
                                // charge on the server.
                                localProfile.silver -= 10000u;
                            }
                            break;
                        case "change_error":
                            response.result = ChangeNameResult.ChangeFailed;
                            break;
                        // Any unrecognized result string, including a missing one, is treated as
                        // an invalid reply and reported through response.error.
                        default:
                            response.error = "Invalid change name response!";
                            Debug.LogError("Invalid change name response: " + r.JSONString);
                            break;
                   }
                }
                callback?.Invoke(response);
            });
    }

    /// <summary>
    /// Lists the store goods tagged with the given category. On error the handler only logs, and
    /// the callback is not invoked.
    /// </summary>
    public void GetVirtualGoods(string category, Action<VirtualGood[]> callback)
    {
        new ListVirtualGoodsRequest()
            .SetTags(new List<string>() { category })
            .Send((resp) =>
            {
                if (resp.HasErrors)
                {
                    Debug.LogError(resp.Errors.JSON);
                }
                else
                {
                    List<VirtualGood> vGoods = new List<VirtualGood>();
                    foreach (var vg in resp.VirtualGoods)
                    {
                        var vGood = new VirtualGood();
                        vGood.name = vg.Name;
                        vGood.description = vg.Description;
                        vGood.code = vg.ShortCode;
                        var prices = vg.CurrencyCosts;
                        var goldPrice = prices.GetInt("Gold");
                        var silverPrice = prices.GetInt("Silver");
                        // A missing price in either currency becomes 0, so a good priced only in
                        // gold has costSilver 0.
                        vGood.costGold = goldPrice ?? 0;
                        vGood.costSilver = silverPrice ?? 0;
                        var rewardInfo = new List<RewardInfo.VirtualGood>();
                        // The bundled goods become the content list, one entry per bundled short
                        // code with its quantity.
                        foreach (var bundled in vg.BundledGoods)
                        {
                            rewardInfo.Add(
                                new RewardInfo.VirtualGood()
                                {
                                    name = bundled.ShortCode,
                                    quantity = bundled.Qty.Value
                                }
                            );
                        }
                        vGood.content = rewardInfo.ToArray();
                        vGoods.Add(vGood);
                    }
                    // OrderBy is stable, so goods with equal silver cost, such as gold-only goods
                    // at 0, keep the server's order and come first.
                    callback(vGoods.OrderBy(g=>g.costSilver).ToArray());
                }
            });
    }
}
