/*
 * View that selects a leaderboard entry by its index.
 */
namespace Client.MainMenu.UI
{
    internal interface ILeaderboardSelectView
    {
        void Select(int index);
    }
}
