/*
 * Tracks in-match progress of the player's campaign quests, daily quests and unfinished
 * achievements, raising OnQuestProgress as events change it. FillObservableEvents builds a
 * QuestProgressData per quest, seeds each event with a current count and indexes it by event name
 * in observableEvents; the daily and achievement parts fill in later, from request callbacks.
 * ProcessGameEvent adds a count to every entry for a name and fires the event when progress
 * crosses a 20-percent step. Update turns horizontal distance walked, game time and drops in the
 * alive-player count into events, and the match result is fed through ProcessMatchFinishedFake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Lobby;
using Client.Lobby.QuestCampaign;
using Client.MonoBehaviours;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using UnityEngine;

namespace Client.Game
{
    internal sealed class QuestsProgressManager
    {
        /// <summary>
        /// Progress of one quest: a target and a current count per event name, with the averaged
        /// completion cached until a change marks it dirty.
        /// </summary>
        internal sealed class QuestProgressData
        {
            private float progress = 0f;
            private bool progressDirty = false;

            internal DataType Type { get; }
            internal string QuestName { get; }
            internal int AchievementTier { get; set; }

            private Dictionary<string, int> gameEvents = new Dictionary<string, int>();

            //название ивента, кол-во необходимое для его выполнения
            private Dictionary<string, int> gameEventsTarget = new Dictionary<string, int>();

            internal QuestProgressData(string questName, DataType dataType)
            {
                QuestName = questName;
                Type = dataType;
            }

            /// <summary>
            /// Adding a known name again replaces its target and resets its count to zero, so
            /// seeding with IncGameEventCount must come after this call.
            /// </summary>
            internal void AddGameEvent(string name, int targetCount)
            {
                progressDirty = true;

                if (gameEventsTarget.ContainsKey(name))
                {
                    gameEventsTarget[name] = targetCount;
                    gameEvents[name] = 0;
                    return;
                }

                gameEventsTarget.Add(name, targetCount);
                gameEvents.Add(name, 0);
            }

            internal void IncGameEventCount(string name, int count)
            {
                //если какого-то события не было при старте квеста,
                //то оно добавлено не будет, поэтому нет смысла увеличивать это сообщение
                if (!gameEvents.ContainsKey(name))
                    return;

                // The count may be negative, which lowers progress; Progress clamps each event
                // ratio to 0..1.
                progressDirty = true;

                gameEvents[name] += count;
            }

            internal int EventsCount { get { return gameEventsTarget.Count; } }

            /// <summary>
            /// Empty if gameEventsTarget.Count == 0
            /// </summary>
            internal string FirstGameEventName
            {
                get
                {
                    if (gameEventsTarget.Count == 0)
                        return string.Empty;

                    // Each of the three first-entry properties takes the first entry of its own
                    // dictionary and returns empty or 0 when there are no events.
                    return gameEventsTarget.First().Key;
                }
            }

            internal int FirstEventCount { get { return GetFirstEventCount(gameEvents); } }

            internal int FirstEventTargetAmount { get { return GetFirstEventCount(gameEventsTarget); } }

            private int GetFirstEventCount(Dictionary<string, int> collection)
            {
                if (collection.Count == 0)
                    return 0;

                return collection.First().Value;
            }

            /// <summary>
            /// Average over events of current/target clamped to 0..1, an event with target 0
            /// counting as done and no events giving 1. Example: targets {a:10, b:4} with counts
            /// {a:5, b:8} give (0.5 + 1) / 2 = 0.75.
            /// </summary>
            internal float Progress
            {
                get
                {
                    if (!progressDirty)
                        return progress;

                    progressDirty = false;

                    if (gameEventsTarget.Count == 0)
                    {
                        progress = 1f;
                        return progress;
                    }

                    float calcProgress = 0f;
                    foreach (var currentEvent in gameEventsTarget)
                    {
                        int target = currentEvent.Value;
                        int current = gameEvents[currentEvent.Key];

                        calcProgress += target == 0 ? 1f : Mathf.Clamp01((float)current / target);
                    }

                    progress = calcProgress / gameEventsTarget.Count;
                    return progress;
                }
            }
        }

        internal enum DataType
        {
            QuestCampaign,
            DailyQuest,
            Achievement
        }

        internal event Action<QuestProgressData> OnQuestProgress;

        private readonly GameManager gameManager;
        /// <summary>
        /// Event name to every quest data watching it; one QuestProgressData may be listed under
        /// several names and one name may feed several quests.
        /// </summary>
        private readonly Dictionary<string, List<QuestProgressData>> observableEvents = new Dictionary<string, List<QuestProgressData>>();

        /// <summary>
        /// Percent step for OnQuestProgress: it fires when the integer percent moves into another
        /// band of 20.
        /// </summary>
        private const int progressStep = 20;

        /// <summary>
        /// Walked distance is pooled and reported once it exceeds this many units.
        /// </summary>
        private const int distanceTraveledPoolStep = 10;
        private bool posInited = false;
        private Vector3 lastPos;
        private float distanceTraveledPool;

        /// <summary>
        /// Game time is pooled and reported in whole multiples of this value as
        /// played_match_minutes. lastAlivePlayers below starts at 0.
        /// </summary>
        private const float lifeTimePoolStep = 60f;
        private float lastLifeTime;
        private float lifeTimePool;

        //место игрока
        private int lastAlivePlayers;

        internal QuestsProgressManager(GameManager gameManager)
        {
            // A null gameManager is rejected at once, since every update path reads it.
            if (gameManager == null)
                throw new ArgumentException("gameManager == null!");

            this.gameManager = gameManager;
        }

        internal void FillObservableEvents(ILobbyNetwork lobbyNetwork)
        {
            // The campaign part fills synchronously; the daily and achievement parts add their
            // entries whenever their lobby responses arrive.
            observableEvents.Clear();
            FillQuestCampaignQuests(lobbyNetwork);
            FillDaylyQuests(lobbyNetwork);
            FillAchievents(lobbyNetwork);
        }

        private void FillQuestCampaignQuests(ILobbyNetwork lobbyNetwork)
        {
            var campaignQuests = lobbyNetwork.LocalProfile.QuestCampaignConditions.GetEntities(EntityType.Quest, EntityStatus.InProgress);
            foreach (var quest in campaignQuests)
            {
                ConfigEntity config = lobbyNetwork.QuestCampaignConfig.GetEntity(quest.ConfigId);
                // Quests with no config entry are skipped.
                if (config == null || quest == null)
                    continue;

                var questProgressData = new QuestProgressData(quest.ConfigId, DataType.QuestCampaign);

                for (int i = 0; i < config.EventConditions.Length; i++)
                {
                    EventCondition targetEventCond = config.EventConditions[i];

                    EventCondition startCond = quest.StartEventConditions.
                        FirstOrDefault(e => e.eventName.Equals(targetEventCond.eventName));

                    // Events whose start condition has an empty eventName are not tracked for this
                    // quest.
                    if (string.IsNullOrEmpty(startCond.eventName))
                        continue;

                    int currentCount = 0;
                    GameEventManager.GameEvent current;
                    if (Main.GameEventManager.TryGetDataByName(targetEventCond.eventName, out current))
                        currentCount = (int)current.count;

                    // Seeded count is the current total minus the total when the quest started.
                    // Example: start 12, now 15, target 10 gives 3 of 10.
                    questProgressData.AddGameEvent(targetEventCond.eventName, targetEventCond.amount);
                    questProgressData.IncGameEventCount(targetEventCond.eventName, currentCount - startCond.amount);

                    AddObservableEvent(targetEventCond.eventName, questProgressData);
                }
            }
        }

        private void FillDaylyQuests(ILobbyNetwork lobbyNetwork)
        {
            // Runs when the daily quest response arrives; an error response adds nothing.
            lobbyNetwork.QuestDataRequest(false, false, (resp) =>
            {
                if (resp.HasError)
                    return;

                for (int i = 0; i < resp.playerQuestData.runningQuests.Length; i++)
                {
                    var runningQuest = resp.playerQuestData.runningQuests[i];

                    Client.Network.Responses.Lobby.QuestDataResponse.Quest quest;
                    if (!resp.quests.TryGetValue(runningQuest.name, out quest))
                        continue;
                    var questProgressData = new QuestProgressData(runningQuest.name, DataType.DailyQuest);
                    // Targets come from the difficulty entry the quest is running at.
                    for (int j = 0; j < quest.difficulties[runningQuest.difficulty].gameEvents.Length; j++)
                    {
                        var eventReq = quest.difficulties[runningQuest.difficulty].gameEvents[j];

                        var startEvent = runningQuest.
                            gameEventsOnStart.
                            FirstOrDefault(e => e.name.Equals(eventReq.name));

                        int eventCount =0;
                        // Events with no recorded start count are skipped, neither added nor
                        // observed.
                        if (startEvent != null)
                        {
                            GameEventManager.GameEvent eventReplica;
                            if (Main.GameEventManager.TryGetDataByName(startEvent.name, out eventReplica))
                                eventCount = (int)eventReplica.count;

                            questProgressData.AddGameEvent(eventReq.name, eventReq.amount);
                            questProgressData.IncGameEventCount(eventReq.name, eventCount-startEvent.startCount);

                            AddObservableEvent(eventReq.name, questProgressData);
                        }
                    }
                }
            });
        }

        private void FillAchievents(ILobbyNetwork lobbyNetwork)
        {
            lobbyNetwork.AchievementDataRequest(false, null, 0, (resp) =>
            {
                if (resp.HasError)
                    return;

                for (int i = 0; i < resp.achievements.Length; i++)
                {
                    var achievement = resp.achievements[i];

                    // An achievement whose group and tier joined by an underscore is already a key
                    // in playerAchievements is treated as earned and skipped.
                    if (resp.playerAchievements.ContainsKey(achievement.group + "_" + achievement.tier))
                        continue;

                    // Named by group, with the tier kept in AchievementTier.
                    var questProgressData = new QuestProgressData(achievement.group, DataType.Achievement);
                    questProgressData.AchievementTier = achievement.tier;

                    for (int j = 0; j < achievement.gameEvents.Length; j++)
                    {
                        var eventReq = achievement.gameEvents[j];

                        questProgressData.AddGameEvent(eventReq.name, eventReq.amount);

                        
                        GameEventManager.GameEvent eventReplica;
                        // Unlike quests, achievements are seeded with the full current total
                        // rather than a difference from a start value; the lookup's result is not
                        // checked.
                        Main.GameEventManager.TryGetDataByName(eventReq.name, out eventReplica);
                        questProgressData.IncGameEventCount(eventReq.name, (int)eventReplica.count);

                        AddObservableEvent(eventReq.name, questProgressData);                        
                    }
                }
            });
        }

        /// <summary>
        /// Reads Progress before and after the increment so the cached value is fresh on both
        /// sides. Example: at 19 of 50 (38%) adding 2 gives 42%; 38/20 is 1 and 42/20 is 2, so the
        /// event fires.
        /// </summary>
        internal void ProcessGameEvent(string name, int count)
        {
            List<QuestProgressData> matchEvents;
            if (!observableEvents.TryGetValue(name, out matchEvents))
                return;

            for (int i = 0; i < matchEvents.Count; i++)
            {
                int progress0 = (int)(matchEvents[i].Progress * 100);
                matchEvents[i].IncGameEventCount(name, count);
                int progress1 = (int)(matchEvents[i].Progress * 100);

                if (progress0 / progressStep != progress1 / progressStep)
                    OnQuestProgress?.Invoke(matchEvents[i]);
            }

            // Three running totals are mirrored into per-match events by a recursive call; those
            // names do not recurse further.
            switch (name)
            {
                case "kill_enemies_amount":
                    {
                        ProcessGameEvent("max_kill_enemies_in_match", count);
                        break;
                    }
                case "pickup_items_amount":
                    {
                        ProcessGameEvent("max_pickup_items_in_match", count);
                        break;
                    }
                case "open_chests_amount":
                    {
                        ProcessGameEvent("max_open_chests_in_match", count);
                        break;
                    }
            }
        }

        /// <summary>
        /// Entries are appended without a check for duplicates.
        /// </summary>
        private void AddObservableEvent(string name, QuestProgressData data)
        {
            if (!observableEvents.ContainsKey(name))
                observableEvents.Add(name, new List<QuestProgressData>());

            observableEvents[name].Add(data);            
        }

        /// <summary>
        /// Damage is counted only for weapon ids found in settings; the amount is truncated to an
        /// int.
        /// </summary>
        internal void ProcessDamageCausedFake(int weaponId, float amount)
        {
            var weaponItem = Settings.Instance.itemSettings.GetItem(weaponId);
            if (weaponItem == null)
                return;

            ProcessGameEvent("damage_caused_to_enemies", (int)(amount));
        }

        /// <summary>
        /// Reports match-end events: the place itself as the count of max_match_place, a win and a
        /// win without kills, the character played, joining, and joining a night match.
        /// </summary>
        internal void ProcessMatchFinishedFake(MatchResultInfo matchResult)
        {
            if (matchResult == null)
                return;

            ProcessGameEvent("max_match_place", matchResult.place);

            if (matchResult.place == 1)
            {
                ProcessGameEvent("match_place_1", 1);

                if (matchResult.killsCount == 0)
                    ProcessGameEvent("win_without_kills_amount", 1);
            }

            switch (matchResult.charType)
            {
                case CharacterType.BigGuy:
                    {
                        ProcessGameEvent("match_big_guy_amount", 1);
                        break;
                    }
                case CharacterType.SpecialForce:
                    {
                        ProcessGameEvent("match_special_force_amount", 1);
                        break;
                    }
                case CharacterType.Scout:
                    {
                        ProcessGameEvent("match_scout_amount", 1);
                        break;
                    }
            }

            ProcessGameEvent("join_to_match_amount", 1);

            if (gameManager.IsNight)
                ProcessGameEvent("join_to_night_match_amount", 1);
        }

        /// <summary>
        /// Skipped with no local avatar or a dead one. lastLifeTime is only updated inside this
        /// path, so time spent while skipped is added on the next call that gets through.
        /// </summary>
        internal void Update()
        {
            var avatar = gameManager.AvatarManager.LocalAvatar;
            if (avatar == null || avatar.CurrentState == AvatarController.State.Dead)
                return;

            UpdateTraveledDistanceFake(avatar);
            UpdateMatchTimeFake();
            UpdatePlaceFake();
        }

        /// <summary>
        /// The first call only records the start position. Only horizontal movement in the Foot or
        /// Knee state adds to the pool.
        /// </summary>
        private void UpdateTraveledDistanceFake(AvatarController avatar)
        {
            if (!posInited)
            {
                lastPos = avatar.character.transform.position;
                lastPos.y = 0;
                posInited = true;
                return;
            }

            if (avatar.CurrentState != AvatarController.State.Foot &&
                avatar.CurrentState != AvatarController.State.Knee)
                return;

            var pos = avatar.character.transform.position;
            pos.y = 0;
            var dist = Vector3.Distance(pos, lastPos);
            distanceTraveledPool += dist;

            // Once the pool passes 10 units, the truncated total is reported and the pool is set
            // to zero. Example: 10.7 reports 10 and the 0.7 remainder is not carried over.
            if (distanceTraveledPool > distanceTraveledPoolStep)
            {
                ProcessGameEvent("distance_traveled", (int)(distanceTraveledPool));
                distanceTraveledPool -= distanceTraveledPool;
            }

            lastPos = pos;
        }

        /// <summary>
        /// lastLifeTime starts at 0, so the first call adds all game time so far. Example: a pool
        /// of 130 reports 2 and keeps 10.
        /// </summary>
        private void UpdateMatchTimeFake()
        {
            lifeTimePool += gameManager.GameTime - lastLifeTime;
            lastLifeTime = gameManager.GameTime;

            if (lifeTimePool > lifeTimePoolStep)
            {
                var targetVal = (int)(lifeTimePool / lifeTimePoolStep);
                ProcessGameEvent("played_match_minutes", targetVal);
                lifeTimePool -= targetVal * 60;
            }
        }

        /// <summary>
        /// Reacts only when the alive count changes, and at most one threshold fires per change,
        /// checked from 5 upward. Example: 30 to 8 fires match_place_10 only, and 12 to 4 fires
        /// match_place_5 only. Starting from 0, the first change fires nothing.
        /// </summary>
        private void UpdatePlaceFake()
        {
            if (lastAlivePlayers == gameManager.alivePlayersCount)
                return;

            if (lastAlivePlayers > 5 &&
                gameManager.alivePlayersCount <= 5)
                ProcessGameEvent("match_place_5", 1);
            else if (lastAlivePlayers > 10 &&
                gameManager.alivePlayersCount <= 10)
                ProcessGameEvent("match_place_10", 1);
            else if (lastAlivePlayers > 25 &&
                gameManager.alivePlayersCount <= 25)
                ProcessGameEvent("match_place_25", 1);

            lastAlivePlayers = gameManager.alivePlayersCount;

        }
    }
}
