/*
 * Defines the in-match session: connect with a MatchInfo, register handlers for incoming packets
 * by PacketKind, for any packet, or for player join and leave, then build outgoing packets with
 * CreatePacket. Ping, players, the match result and rating data are read as properties.
 */
#region

using System;
using System.Collections.Generic;
using Client.Analytics;
using Client.Lobby;
using UnityEngine;

#endregion

namespace Client.Network.Game {
    public interface IGameNetwork {
        event Action OnMatchResultReceived;   
        GameNetworkStatus GameNetworkStatus { get; }
        int Ping { get; }
        float LastReceivePongTime { get; }
        MatchInfo MatchInfo { get; }
        PlayerInfo[] MatchPlayers { get; }
        bool IsRatingAccessed { get; }
        MatchResultInfo MatchResultInfo { get; }
        RatingSystemInfo PlayerRatingInfo { get; }
        int LocalPlayer { get; }

        void Connect(MatchInfo data);
        void Disconnect();
        /// <summary>
        /// Recipients are chosen either by the sendAll flag, which is false by default, or by an
        /// explicit array of peer ids in the overload below.
        /// </summary>
        IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false);
        IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers);
        void SetAnyPacketHandler(Action<IIncomingPacket> handler);
        void SetHandler(PacketKind kind, Action<IIncomingPacket> handler);
        void SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect);
        void ClearHandlers();

        void SendAnalyticsEvent(AnalyticsData gameEvent);
        void SetAnalyticsUserData(Dictionary<string, object> data);
        void IncAnalyticsUserData(Dictionary<string, object> data);
    }
}
