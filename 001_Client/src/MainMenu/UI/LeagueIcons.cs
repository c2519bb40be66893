/*
 * Fills a row of league badges from a list of scores. Each child of the given transform becomes
 * one badge slot, and the slots are built once in the constructor. Init maps the i-th score, or
 * the i-th participant's score, to the i-th slot through the rating system, then hides any slots
 * left over, so it can be called again with a new list.
 */
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;

namespace Client.MainMenu.UI
{
    public class LeagueIcons
    {
        LeagueIcon[] leagueIcons;

        public LeagueIcons(Transform transform)
        {
            leagueIcons = new LeagueIcon[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                // Each child needs two branches, each with a first child that holds a
                // DownloadableIcon: the first branch is the background and the second is the icon
                // itself.
                var bg = transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<DownloadableIcon>();
                var icon = transform.GetChild(i).GetChild(1).GetChild(0).GetComponent<DownloadableIcon>();
                leagueIcons[i] = new LeagueIcon(icon, bg); 
            }
        }

        public void Init(int[] scores, RatingSystemInfo systemInfo)
        {
            int index = 0;
            for (; index < scores.Length && index < leagueIcons.Length; index++)
                LoadIcon(scores[index], leagueIcons[index], systemInfo);
            // Index stops at the shorter length. With 3 scores and 5 slots, slots 3 and 4 are
            // hidden; with more scores than slots, the extra scores are ignored.
            HideIcons(index);
        }

        public void Init(LeaderboardParticipant[] participants, RatingSystemInfo info)
        {
            int index = 0;
            for (; index < participants.Length && index < leagueIcons.Length; index++)
                LoadIcon(participants[index].score, leagueIcons[index], info);
            HideIcons(index);
        }

        private void LoadIcon(int score, LeagueIcon icon, RatingSystemInfo systemInfo)
        {
            var ratingDetails = systemInfo.GetUserRatingDetails(score);
            icon.Show();
            icon.LoadIcon(ratingDetails.currentRankNum, ratingDetails.currentLeagueNum, true);
        }

        private void HideIcons(int startIndex)
        {
            for (int i = startIndex; i < leagueIcons.Length; i++)
                leagueIcons[i].Hide();
        }
    }
}
