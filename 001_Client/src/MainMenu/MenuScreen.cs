/*
 * Identifies menu screens and popups, from the main screen and world map to shop, match result,
 * reward and craft windows. Values follow declaration order from Main at 0, so inserting a member
 * renumbers every later one.
 */
namespace Client.MainMenu
{
    public enum MenuScreen
    {
        Main,
        WorldMap,
        Rating,
        WeeklyTournament,
        CharCustomization,
        MatchStartPreview,
        MatchSearching,
        Settings,
        LevelsMap,
        SpecialOffer,
        Shop,
        SkillsShop,
        MatchResult,
        LevelUp,
        Reward,
        WeeklyTournamentReward,
        ActivateVIPItemOffer,
        ActivityWindow,
        AchievementsWindow,
        QuestCampaignWindow,
        CharacterUpgradeScreen,
        SkillUpgradePopup,
        EnergyDrinkPopup,
        LandingPlacePopup,
        MatchResourcesResultPopup,
        CraftWindow,
        PurchaseResourcesPopup,
        ResourceDetailsPopup,
        CharCardsPopup
    }
}
