using System;
using System.Collections.Generic;
using Client.Lobby;

namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// Reply to get_achievements: the achievement list (unless skipped), when the player claimed
    /// each tier, and the reward of a claim made with the request.
    /// </summary>
    public class AchievementDataResponse : Response
    {
        public Achievement[] achievements;
        public Dictionary<string, PlayerAchievement> playerAchievements;
        public RewardInfo achievementRewardInfo;

        public class Achievement
        {
            /// <summary>
            /// The window indexes its category tabs by this value.
            /// </summary>
            public enum Category
            {
                General,
                Match,
                Weapon,
                CompleteMoney
            }

            public Category category;
            public string group;
            public int tier;
            public GameEvent[] gameEvents;
            public CurrencyReward[] currencyRewards;

            public class GameEvent
            {
                public string name;
                public int amount;
            }

            public class CurrencyReward
            {
                public string name;
                public int quantity;
            }
        }

        public class PlayerAchievement
        {
            public DateTime receiveDate;
        }
    }
}
