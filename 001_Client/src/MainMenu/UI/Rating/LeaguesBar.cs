/*
 * Wraps a league progress bar with the current-league icon and score label found under the bar's
 * scroll handle. The constructor looks up the child objects once. Init must run after that to load
 * the icon for the player's current rank and league and show the raw score.
 */
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;

namespace Client.MainMenu.UI.Rating
{
    internal class LeaguesBar
    {
        private UI.LeaguesBar bar;
        private ITextMeshProUGUIAdapter curPointsLabel;
        private LeagueIcon curLeagueIcon;

        public LeaguesBar(UnityEngine.Transform transform)
        {
            bar = new UI.LeaguesBar(transform);
            // Both images sit under the scroll handle, so the icon and score label move with the
            // handle's position on the bar.
            var iconImg = transform.FindChildComponent<DownloadableIcon>("Scrollbar/Handle/CurLeagueImgFill/Image");
            var bgImg = transform.FindChildComponent<DownloadableIcon>("Scrollbar/Handle/CurLeagueBgImgFill/Image");
            curLeagueIcon = new LeagueIcon(iconImg, bgImg);
            curPointsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Scrollbar/Handle/CurScoreLabel");
        }
        

        public void Init(RatingSystemInfo info)
        {
            bar.Init(info);
            RatingSystemInfo.UserRatingDetails details = info.GetUserRatingDetails();

            LeagueInfo curLeagueInfo = info.GetCurrentLeagueInfo(details);
            // Only the rank and league numbers from the details pick the icon to load.
            curLeagueIcon.LoadIcon(details.currentRankNum, details.currentLeagueNum, true);

            bar.Init(info);
            curPointsLabel.Text = info.score.ToString();
        }
    }
}
