/*
 * Gathers the local player's match statistics and reports them as analytics events through the
 * game network. Counters and totals grow through the Add and Set calls while the match runs, and
 * Update must be called every frame so the match clock advances. Kill, chest, buff, consumable,
 * map, bot knee and disconnect window events go out as soon as they are reported. SetMatchFinished
 * sends the three summary events once and stops the clock. Every event is built by NewEvent, which
 * stamps it with the current match id, and all of them leave through Send.
 */
using System.Collections.Generic;
using Client.Game;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.Network.Game;
using Client.Network.Lobby;
using UnityEngine;

namespace Client.Analytics
{
    /// <summary>
    /// Collects the local player's statistics during a multiplayer match and sends them as
    /// analytics events: single events as they happen, and the MatchFinished events once, when the
    /// match ends for the player.
    /// </summary>
    internal class AnalyticsSender
    {
        /// <summary>
        /// Sent as its name string in the Reason param of MatchFinished, so renaming a member
        /// changes the reported value.
        /// </summary>
        internal enum MatchFinishReason
        {
            Top1,
            DeathByPlayer,
            DeathByBot,
            DeathByAirdrop,
            DeathByVehicle,
            DeathByZone,
            DeathBySuicide,
            FellFromHeight,
            ExitMenu
        }

        private readonly MultiplayerGameManager gameManager;
        private readonly ILobbyNetwork lobbyNetwork;
        private readonly IGameNetwork gameNetwork;

        /// <summary>
        /// Keyed by victim id and never cleared. Each hit overwrites the entry, so only the latest
        /// weapon used on a victim is reported with the kill.
        /// </summary>
        private readonly Dictionary<int, int> lastHitWeaponIds = new Dictionary<int, int>();

        /// <summary>
        /// No method in this class changes it; it is only read when MatchFinished is sent.
        /// </summary>
        internal float distanceTraveled;

        private bool matchFinished;
        private float matchTime;
        /// <summary>
        /// Stays -1 unless SetKillerWeaponId is called before the match finishes.
        /// </summary>
        private int killerWeaponId = -1;
        private int kills;
        private int botKills;
        private int inflictedDamage;
        private int takenDamage;
        private int restoredDamage;
        private int pickedUpLoot;
        private int pickedUpConsumables;
        private int pickedUpWeapons;
        private int usedConsumables;
        private int localPlayerKnees;
        private int localPlayerStandups;
        private int botKneesByLocalPlayer;
        private int knifeButtonPresses;
        /// <summary>
        /// Total of every AddDisconnectTime call, sent as DisconnectTime.
        /// </summary>
        private float disconnectTime;

        internal AnalyticsSender(MultiplayerGameManager gameManager, ILobbyNetwork lobbyNetwork, IGameNetwork gameNetwork)
        {
            this.gameManager = gameManager;
            this.lobbyNetwork = lobbyNetwork;
            this.gameNetwork = gameNetwork;
        }

        /// <summary>
        /// Unscaled time keeps the clock independent of Time.timeScale. Once matchFinished is set,
        /// MatchTime no longer grows.
        /// </summary>
        internal void Update()
        {
            if (!matchFinished)
            {
                matchTime += Time.unscaledDeltaTime;
            }
        }

        internal void SendMapOpened()
        {
            Send(NewEvent("MapOpened"));
        }

        internal void SendChestOpened(Rarity rarity, bool isBad)
        {
            Send(NewEvent("ChestOpened")
                .AddParam("Rarity", rarity.ToString())
                .AddParam("IsBad", isBad));
        }

        internal void SendBuffReceived(BuffType buffType)
        {
            Send(NewEvent("BuffReceived").AddParam("Buff", buffType.ToString()));
        }

        internal void SendUseConsumable(ConsumableItemData consumable)
        {
            // The counter goes up even though an event is also sent, because the total is reported
            // again in MatchFinishedLoot.
            usedConsumables++;
            Send(NewEvent("UseConsumable").AddParam("Consumable", consumable.name));
        }

        internal void SetKillerWeaponId(int weaponId)
        {
            killerWeaponId = weaponId;
        }

        /// <summary>
        /// The weapon the local player last hit a victim with, reported with the kill.
        /// </summary>
        internal void SetLastHitWeaponId(int victimId, int weaponId)
        {
            lastHitWeaponIds[victimId] = weaponId;
        }

        internal void AddKill(int victimId, bool victimIsBot)
        {
            kills++;
            if (victimIsBot)
            {
                botKills++;
            }
            int weaponId;
            // A victim with no recorded hit is reported with WeaponId -1.
            if (!lastHitWeaponIds.TryGetValue(victimId, out weaponId))
            {
                weaponId = -1;
            }
            Send(NewEvent("Kill")
                .AddParam("VictimIsBot", victimIsBot)
                .AddParam("WeaponId", weaponId));
        }

        internal void AddInflictedDamage(int damage)
        {
            inflictedDamage += damage;
        }

        internal void AddTakenDamage(int damage)
        {
            takenDamage += damage;
        }

        internal void AddRestoredDamage(int damage)
        {
            restoredDamage += damage;
        }

        internal void AddPickedUpLoot(int itemId)
        {
            pickedUpLoot++;
        }

        internal void AddPickedUpConsumable()
        {
            pickedUpConsumables++;
        }

        internal void AddPickedUpWeapon()
        {
            pickedUpWeapons++;
        }

        internal void AddLocalPlayerKnee()
        {
            localPlayerKnees++;
        }

        internal void LocalPlayerStandup()
        {
            localPlayerStandups++;
        }

        internal void AddBotKneeByLocalPlayer(int weaponId)
        {
            // Counted for the summary and also sent at once with the weapon used.
            botKneesByLocalPlayer++;
            Send(NewEvent("BotKneeByLocalPlayer").AddParam("WeaponId", weaponId));
        }

        internal void AddDisconnectTime(float time)
        {
            disconnectTime += time;
        }

        internal void DisconnectWindowStateChange(bool isOpen, int windowIndex, float totalTime)
        {
            // Sends only; nothing is stored for the summary.
            Send(NewEvent("DisconnectWindow")
                .AddParam("IsOpen", isOpen)
                .AddParam("WindowIndex", windowIndex)
                .AddParam("TotalTime", totalTime));
        }

        internal void KnifeButtonPressed()
        {
            knifeButtonPresses++;
        }

        /// <summary>
        /// Only the first call of a match sends MatchFinished; later ones are ignored.
        /// </summary>
        internal void SetMatchFinished(int place, MatchFinishReason reason)
        {
            if (matchFinished)
            {
                return;
            }
            // Set before sending, so a repeated call returns early and Update stops adding to
            // matchTime.
            matchFinished = true;

            // An event carries at most ten params, the lobby's session params included, so the
            // match statistics go out as three events of eight.
            Send(NewEvent("MatchFinished")
                .AddParam("Place", place)
                .AddParam("Reason", reason.ToString())
                .AddParam("Character", lobbyNetwork.LocalProfile.curCharacterType.ToString())
                .AddParam("MatchTime", matchTime)
                .AddParam("DistanceTraveled", distanceTraveled)
                .AddParam("DisconnectTime", disconnectTime)
                .AddParam("Latency", gameManager.Latency));
            // The MatchId param added by NewEvent makes up the eighth param of each of these
            // events.
            Send(NewEvent("MatchFinishedCombat")
                .AddParam("Kills", kills)
                .AddParam("BotKills", botKills)
                .AddParam("KillerWeaponId", killerWeaponId)
                .AddParam("InflictedDamage", inflictedDamage)
                .AddParam("TakenDamage", takenDamage)
                .AddParam("RestoredDamage", restoredDamage)
                .AddParam("KnifeButtonPresses", knifeButtonPresses));
            Send(NewEvent("MatchFinishedLoot")
                .AddParam("PickedUpLoot", pickedUpLoot)
                .AddParam("PickedUpConsumables", pickedUpConsumables)
                .AddParam("PickedUpWeapons", pickedUpWeapons)
                .AddParam("UsedConsumables", usedConsumables)
                .AddParam("LocalPlayerKnees", localPlayerKnees)
                .AddParam("LocalPlayerStandups", localPlayerStandups)
                .AddParam("BotKneesByLocalPlayer", botKneesByLocalPlayer));
        }

        private AnalyticsData NewEvent(string name)
        {
            // Reads MatchInfo each time, so every event carries the match id current at the moment
            // it is built.
            return new AnalyticsData(name).AddParam("MatchId", gameNetwork.MatchInfo.matchId);
        }

        /// <summary>
        /// Every event leaves through this single call to the game network.
        /// </summary>
        private void Send(AnalyticsData gameEvent)
        {
            gameNetwork.SendAnalyticsEvent(gameEvent);
        }
    }
}
