using System;
using System.Collections.Generic;
using Assets.Scripts.Network.GSRequests;
using Client;
using Client.Game;
using Client.Lobby;
using Client.Lobby.QuestCampaign;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses;
using Client.Network.Responses.Lobby;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.RT;
using UnityEngine;
using CustomizationItemData = Client.Lobby.CharCustomization.ItemData;

public partial class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
    void Update()
    {
        analytics.Update();
    }

    #region Lobby requests

    /// <summary>
    /// The server answers with its clock in Unix milliseconds; half the round trip is added, so
    /// ServerTimeDiff is the server clock minus the local UTC clock at the moment it answered.
    /// </summary>
    private void ClockSyncRequest()
    {
        DateTime sendTime = DateTime.UtcNow;
        new LogEventRequest()
            .SetEventKey("get_server_time")
            .Send(resp =>
            {
                long? serverTime = resp.HasErrors ? null : resp.ScriptData.GetLong("serverTime");
                if (serverTime == null)
                {
                    Debug.LogWarning("Clock sync failed! " + (resp.HasErrors ? resp.Errors.JSON : resp.JSONString));
                    return;
                }
                DateTime receiveTime = DateTime.UtcNow;
                DateTime serverNow = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(serverTime.Value)
                                     + TimeSpan.FromTicks((receiveTime - sendTime).Ticks / 2);
                ServerTimeDiff = serverNow - receiveTime;
            });
    }

    public void OpenChestRequest(int slot, bool forcibly, Action<OpenChestResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("open_chest")
            .SetEventAttribute("slot", slot)
            .SetEventAttribute("forcibly", forcibly ? 1 : 0)
            .Send(resp =>
            {
                var response = new OpenChestResponse();
                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                    string error = resp.Errors.GetString("error");
                    if (error == "not_enough_gold")
                        response.status = OpenChestResponse.Status.NotEnoughGold;
                    else if (error == "concurrent_access")
                        response.status = OpenChestResponse.Status.ConcurrentAccessError;
                    else
                        response.status = OpenChestResponse.Status.UnknownError;
                    // The menu already shows the chest as opened, so the profile is reloaded to
                    // put the slots back as the server has them.
                    UpdateProfile();
                }
                else
                {
                    UpdateChestSlots(resp.ScriptData);
                    SetVirtualGoodsInfo(resp.ScriptData);
                    ParseAndUpdateCurrencies(resp.ScriptData, true, false);
                }
                callback?.Invoke(response);
            });
    }

    /// <summary>
    /// Puts a booster into a passive slot (a negative slot is the first empty one) or, with a null
    /// skill, empties the slot. The change shows at once; the server's skill set replaces it when
    /// it answers. Skill requests go out one at a time, in call order.
    /// </summary>
    public void SetSkillSlot(Skill skill, int slotIndex, Action<SkillResponse> callback)
    {
        if (skill != null)
            localProfile.passiveSkillSet.SetSkillInSlot(skill, slotIndex);
        else
            localProfile.passiveSkillSet.UnequipSkill(localProfile.passiveSkillSet.GetSkill(slotIndex));

        SendSkillAction(new LogEventRequest()
            .SetEventKey("set_skill_slot")
            .SetEventAttribute("skill", skill != null ? skill.Code : string.Empty)
            .SetEventAttribute("slot", slotIndex), callback);
    }

    /// <summary>
    /// Buys one booster for silver; a targetSlot of -1 or more then equips it there, a lower one
    /// only buys it.
    /// </summary>
    public void SkillPurchaseRequest(Skill skill, int targetSlot)
    {
        BuyGameSparksVirtualGood(skill.Code, "Silver", response =>
        {
            if (!response.HasError && targetSlot >= -1)
                SetSkillSlot(skill, targetSlot, null);
        });
    }

    private void SendSkillAction(LogEventRequest request, Action<SkillResponse> callback)
    {
        Action send = () =>
        {
            waitingSkillActionResp = true;
            request.Send(resp =>
            {
                waitingSkillActionResp = false;
                var response = new SkillResponse();
                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                    Debug.LogWarning("Skill action error! " + resp.Errors.JSON);
                    UpdateProfile();
                }
                // The server's skill set is applied only when nothing is queued, so it can't undo
                // changes already shown for later requests.
                else if (skillActionsQueue.Count == 0)
                {
                    SetSkillSetInfo(resp.ScriptData);
                }
                callback?.Invoke(response);

                if (skillActionsQueue.Count > 0)
                    skillActionsQueue.Dequeue()();
            });
        };

        if (waitingSkillActionResp)
            skillActionsQueue.Enqueue(send);
        else
            send();
    }

    /// <summary>
    /// Pays in gold when the good has a gold price, else in silver. The reward is what the purchase
    /// added to the player's goods; null when nothing was added.
    /// </summary>
    public void BuyVirtualGood(string code, Action<BuyVirtualGoodResponse> callback)
    {
        string currency = VirtualGoodsInfo.GetVirtualGoodInfo(code).hardCurrencyCost > 0 ? "Gold" : "Silver";
        var before = new Dictionary<string, int>();
        foreach (var good in VirtualGoodsInfo)
            before[good.Key] = good.Value.possessionAmount;

        BuyGameSparksVirtualGood(code, currency, res =>
        {
            var response = new BuyVirtualGoodResponse { error = res.error };
            if (!res.HasError)
            {
                var received = new List<RewardInfo.VirtualGood>();
                foreach (var good in VirtualGoodsInfo)
                {
                    int amount;
                    before.TryGetValue(good.Key, out amount);
                    if (good.Key != "Gold" && good.Key != "Silver" && good.Value.possessionAmount > amount)
                        received.Add(new RewardInfo.VirtualGood { name = good.Key, quantity = good.Value.possessionAmount - amount });
                }
                if (received.Count > 0)
                    response.rewardInfo = new RewardInfo { currencies = new RewardInfo.VirtualGood[0], VGoods = received.ToArray() };
            }
            callback?.Invoke(response);
        });
    }

    /// <summary>
    /// Equips the item at once; the server's customization (and, for a skin, its specialization's) replaces it when it answers.
    /// </summary>
    public void SetCharCustomizationItem(CharacterType characterType, CustomizationItemData item, Action<SetCharCustomizationItemResponse> callback)
    {
        VirtualGoodInfo itemInfo = VirtualGoodsInfo.GetVirtualGoodInfo(item.name);
        itemInfo.name = item.name;
        itemInfo.initialized = true;
        localProfile.customizationInfo.SetItem(characterType, item.type, itemInfo);

        new LogEventRequest()
            .SetEventKey("set_char_customization_item")
            .SetEventAttribute("characterType", (int)characterType)
            .SetEventAttribute("itemType", (int)item.type)
            .SetEventAttribute("name", item.name)
            .Send(resp =>
            {
                var response = new SetCharCustomizationItemResponse();
                if (resp.HasErrors)
                {
                    response.error = resp.Errors.JSON;
                    Debug.LogWarning("Set customization item error! " + resp.Errors.JSON);
                    UpdateProfile();
                }
                else
                {
                    SetCharCustomizationInfo(resp.ScriptData);
                    SetCharacterUpgradeData(resp.ScriptData);
                }
                callback?.Invoke(response);
            });
    }

    /// <summary>
    /// The callback runs only once the server has started the VIP status.
    /// </summary>
    public void ActivateVIPItem(string code, Action callback)
    {
        new LogEventRequest()
            .SetEventKey("activate_vip_item")
            .SetEventAttribute("name", code)
            .Send(resp =>
            {
                if (resp.HasErrors)
                {
                    Debug.LogWarning("Activate VIP item error! " + resp.Errors.JSON);
                    UpdateProfile();
                    return;
                }
                SetVirtualGoodsInfo(resp.ScriptData);
                SetProfileVIPStatus(resp.ScriptData);
                callback?.Invoke();
            });
    }

    public void StartQuestCampaignChapter(string id, string parentCampaignId, Action<QuestCampaignEntityResponse> callback)
    {
        new StartQuestCampaignChapter()
            .SetEntityId(id)
            .SetParentCampaignId(parentCampaignId)
            .Send(response =>
            {
                if (!response.HasError)
                    localProfile.QuestCampaignConditions = (ConditionEntityCollection)response.questConditions;
                callback?.Invoke(response);
            });
    }

    /// <summary>
    /// A finished quest or chapter pays out, so the goods, currencies and level of the reply are
    /// applied too.
    /// </summary>
    public void FinishQuestCampaignEntity(string id, string parentCampaignId, string parentChapterId, Action<QuestCampaignEntityResponse> callback)
    {
        new FinishQuestCampaignEntity()
            .SetEntityId(id)
            .SetParentCampaignId(parentCampaignId)
            .SetParentChapterId(parentChapterId)
            .Send(response =>
            {
                if (!response.HasError)
                {
                    localProfile.QuestCampaignConditions = (ConditionEntityCollection)response.questConditions;
                    if (response.virtualGoodsInfo.Count > 0)
                        VirtualGoodsInfo = response.virtualGoodsInfo;
                    UpdateCurrencies(response.playersGold, response.playersSilver, true, false);
                    localProfile.LevelInfo = response.profileLevelInfo;
                }
                callback?.Invoke(response);
            });
    }

    public void IncrementGoldStars(int amount)
    {
        IncAnalyticsUserData(new Dictionary<string, object> { { "GoldStars", amount } });
    }

    #endregion

    #region Real-time

    public void Connect(MatchInfo data)
    {
        gameNetworkStatus = GameNetworkStatus.Connecting;
        gameSparksRtUnity.Configure(data.host, data.port, data.accessToken, OnRealTimePacket, OnRealTimeReady);
        gameSparksRtUnity.Connect();
    }

    public void Disconnect()
    {
        gameSparksRtUnity.Disconnect();
        gameNetworkStatus = GameNetworkStatus.Disconnected;
    }

    private void OnRealTimeReady(bool ready)
    {
        gameNetworkStatus = ready ? GameNetworkStatus.Connected : GameNetworkStatus.Disconnected;
        if (!ready)
            Debug.LogWarning("Cannot connect to the real-time session!");
    }

    /// <summary>
    /// Every handler reads the packet from its first field.
    /// </summary>
    private void OnRealTimePacket(RTPacket packet)
    {
        anyPacketHandler?.Invoke(new IncomingPacket(packet));
        Action<IIncomingPacket> handler;
        if (handlers.TryGetValue((PacketKind)packet.OpCode, out handler))
            handler(new IncomingPacket(packet));
    }

    public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false)
    {
        return CreatePacket(kind, deliveryIntent, sendAll, null);
    }

    public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers)
    {
        return CreatePacket(kind, deliveryIntent, false, targetPeers);
    }

    /// <summary>
    /// Packets come from the pool Send returns them to.
    /// </summary>
    private IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll, int[] targetPeers)
    {
        OutgoingBufferPacket packet = packetQueue.Count > 0 ? packetQueue.Dequeue() : new OutgoingBufferPacket(this);
        packet.Configure(kind, (GameSparksRT.DeliveryIntent)deliveryIntent, gameSparksRtUnity, sendAll, targetPeers);
        return packet;
    }

    public void SetAnyPacketHandler(Action<IIncomingPacket> handler)
    {
        anyPacketHandler = handler;
    }

    public void SetHandler(PacketKind kind, Action<IIncomingPacket> handler)
    {
        handlers[kind] = handler;
    }

    public void SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect)
    {
        connectHandler = onConnect;
        disconnectHandler = onDisconnect;
    }

    public void ClearHandlers()
    {
        anyPacketHandler = null;
        handlers.Clear();
        connectHandler = null;
        disconnectHandler = null;
    }

    #endregion
}
