/*
 * Holds the profile data the lobby sent, as plain public fields with no logic. Several nested
 * infos and the linked-account array start as new, empty instances, so they are not null before
 * the data is filled in. The other reference fields stay null until assigned.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Lobby.CraftSystem;
using Client.Lobby.QuestCampaign;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;

namespace Client.Network {
    /// <summary>
    /// The signed-in player's profile as the lobby last sent it.
    /// </summary>
    public class Profile {
        public string id;
        public string displayName;
        public uint gold;
        public uint silver;
        public CharacterType curCharacterType;
        public CharacterData[] characterData;
        /// <summary>
        /// No initializer, so this is null until assigned, unlike the upgrade, craft and chest
        /// infos below.
        /// </summary>
        public ProfileLevelInfo LevelInfo;
        public CharactersUpgradeData CharactersUpgradeData = new CharactersUpgradeData();
        public PlayerCraftData PlayerCraftData = new PlayerCraftData();
        public RatingSystemInfo ratingSystemInfo;
        /// <summary>
        /// Built with the argument true at construction.
        /// </summary>
        public ProfileVIPStatusInfo vipStatusInfo = new ProfileVIPStatusInfo(true);
        public SkillSet activeSkillSet = new SkillSet();
        public SkillSet passiveSkillSet = new SkillSet();
        public CharactersCustomizationInfo customizationInfo = new CharactersCustomizationInfo();
        public ConditionEntityCollection QuestCampaignConditions;
        public ChestSlotsInfo ChestSlotsInfo = new ChestSlotsInfo();
        public LocationResourcesInfo LocationResourcesInfo;
        public WeeklyEventInfo curWeeklyEventInfo;
        public WeeklyEventInfo lastWeeklyEventInfo;
        public int advertisementRewardReceiveCount;
        public DateTime advertisementRewardReceiveDatetime;
        public DateTime EnergyDrinkAdsAvailableTime;
        public int countOfChangedNames;
        /// <summary>
        /// An empty array, not null, so it can be enumerated before any accounts are filled in.
        /// </summary>
        public LinkedAccount[] linkedAccounts = new LinkedAccount[0];

        /// <summary>
        /// One external account linked to the profile: its type and its id on that side.
        /// </summary>
        public class LinkedAccount {
            public enum LinkedAccountType {
                VK,
                OKAccount
            }

            public LinkedAccountType linkedAccountType;
            public string id;
        }
    }
}
