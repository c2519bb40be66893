/*
 * Builds the resource paths for a league icon and its optional rank background, downloads them
 * through the two DownloadableIcon parts, and shows or hides both together. The background is
 * skipped everywhere when it is absent.
 */
namespace GameClient.UI.MainMenu
{
    /// <summary>
    /// League icon over its rank background, loaded by rank and league number.
    /// </summary>
    public class LeagueIcon
    {
        private const string iconsPath = "UI/Leagues/";

        private readonly DownloadableIcon icon;
        private readonly DownloadableIcon background;

        public LeagueIcon(DownloadableIcon icon, DownloadableIcon background)
        {
            this.icon = icon;
            this.background = background;
        }

        public void LoadIcon(int rankNum, int leagueNum, bool loadBackground)
        {
            // For rank 2 and league 3 the path is "UI/Leagues/Rank2League3"; the background uses
            // only the rank, as in "UI/Leagues/Rank2Background".
            icon.DownloadIcon(iconsPath + "Rank" + rankNum + "League" + leagueNum);
            if (loadBackground && background)
                background.DownloadIcon(iconsPath + "Rank" + rankNum + "Background");
        }

        public void Show()
        {
            SetActive(true);
        }

        public void Hide()
        {
            SetActive(false);
        }

        private void SetActive(bool value)
        {
            icon.gameObject.SetActive(value);
            if (background)
                background.gameObject.SetActive(value);
        }
    }
}
