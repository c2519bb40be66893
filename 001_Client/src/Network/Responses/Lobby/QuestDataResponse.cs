/*
 * Describes the shape of the quest data reply as plain public fields and nested classes, with no
 * logic. The player's own progress sits in playerQuestData, the quest list in quests and the
 * rewards in questRewards, both keyed by string. Any of these may be left unset when the reply
 * leaves it out.
 */
using System;
using System.Collections.Generic;

namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// Reply to get_quest_data: the player's quest progress, and the quest list and rewards when
    /// the server sends them.
    /// </summary>
    public class QuestDataResponse : Response
    {
        /// <summary>
        /// The player's state: running quests, activity point totals, quest counts and reward
        /// chests.
        /// </summary>
        public PlayerQuestData playerQuestData;
        public Dictionary<string, Quest> quests;
        public Dictionary<string, QuestReward> questRewards;

        public class PlayerQuestData
        {
            /// <summary>
            /// Each running quest carries its name, its chosen difficulty, whether it has been
            /// received, and game event counts recorded at its start.
            /// </summary>
            public PlayerQuest[] runningQuests;
            public int dailyActivityPoints;
            public int weeklyActivityPoints;
            public int allTimeActivityPoints;
            public DateTime lastReceiveWeeklyChestsLocalDateTime;
            public int totalDailyQuestCount;
            /// <summary>
            /// A count split into parts, held as an array of ints.
            /// </summary>
            public int[] totalQuestCountParts;
            /// <summary>
            /// Daily and weekly chests, each with a name and a received flag.
            /// </summary>
            public Chest[] dailyRewardChests;
            public Chest[] weeklyRewardChests;

            public class PlayerQuest
            {
                public string name;
                public int difficulty;
                public GameEvent[] gameEventsOnStart;
                public bool received;

                public class GameEvent
                {
                    public string name;
                    /// <summary>
                    /// The event's count taken when the quest started.
                    /// </summary>
                    public int startCount;
                }
            }

            public class Chest
            {
                public string name;
                public bool received;
            }
        }

        public class Quest
        {
            public int minDifficulty;
            /// <summary>
            /// Each difficulty sets its reward, battle tokens, the game events with their amounts,
            /// and whether a battle pass is required.
            /// </summary>
            public Difficulty[] difficulties;

            public class Difficulty
            {
                public int reward;
                public int battleTokens;
                public GameEvent[] gameEvents;
                public bool isBattlePassRequired;

                public class GameEvent
                {
                    public string name;
                    public int amount;
                }
            }
        }

        public class QuestReward
        {
            /// <summary>
            /// The points needed before this reward can be received.
            /// </summary>
            public int needPointsToReceive;
            public CurrencyReward[] currencyRewards;
            public ItemReward[] itemRewards;
            /// <summary>
            /// Experience is given as a minimum and a maximum, as are the currency and item rewards
            /// below.
            /// </summary>
            public int experienceRewardMin;
            public int experienceRewardMax;
            public int battleTokenReward;

            public class CurrencyReward
            {
                public string name;
                public int min;
                public int max;
            }

            public class ItemReward
            {
                public string name;
                public int min;
                public int max;
            }
        }
    }
}
