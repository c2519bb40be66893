/*
 * Builds the standings page from a leaderboard table, rows of rating and league icons, and a name
 * highlight marker. Init fills the table first because the table records the local player's index.
 * That index then goes to all three selectors, which highlight that row's rating icon, league icon
 * and name background.
 */
using UnityEngine;
using Client.MainMenu.UI.Leaderboard;
using Client.Lobby;

namespace Client.MainMenu.UI.WeeklyEvent
{
    class Standing
    {
        private LeaderboardTable table;
        private ILeaderboardSelectView[] leaderboardSelectors;
        private LeagueIcons leagueIcons;
        private GameObject[] ratingIcons;

        public Standing(Transform transform)
        {
            table = new LeaderboardTable(transform);
            Transform ratingParent = transform.Find("RatingIcons");
            Transform leagueParent = transform.Find("LeagueIcons");
            leagueIcons = new LeagueIcons(leagueParent);
            ratingIcons = new GameObject[ratingParent.childCount];
            for(int i = 0; i < ratingIcons.Length; ++i)
            {
                ratingIcons[i] = ratingParent.GetChild(i).gameObject;
            }
            leaderboardSelectors = new ILeaderboardSelectView[3];
            leaderboardSelectors[0] = new LeaderboardCanvasGroupSelect(ratingParent);
            leaderboardSelectors[1] = new LeaderboardCanvasGroupSelect(leagueParent);
            leaderboardSelectors[2] = new LeaderboardNameBgSelect(transform.Find("SelectMarkup"));
        }

        public void Init(LeaderboardParticipant[] participants, int[] globalRatingScore, RatingSystemInfo ratingSystemInfo)
        {
            table.Init(participants);
            // set rating icon;
            for (int i = 0; i < ratingIcons.Length; ++i)
            {
                // One rating icon is shown per listed participant, e.g. three participants show
                // the first three icons.
                ratingIcons[i].gameObject.SetActive(i < participants.Length);
            }

            leagueIcons.Init(globalRatingScore, ratingSystemInfo);
            int selectIdx = table.GetLocalPlayerIndex();
            // With no local player the index is -1, so both icon rows are dimmed and the name
            // marker is hidden.
            foreach (ILeaderboardSelectView view in leaderboardSelectors)
                view.Select(selectIdx);
        }
    }
}
