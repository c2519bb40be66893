/*
 * Shows the leaderboard for one rank at a time, chosen with bronze, silver and gold buttons. Init
 * stores the rating data and the local player's rank, and it must run before the view is enabled
 * or a rank is chosen, since SetRank reads that data. Each selection highlights one button, fills
 * the table and league icons, and raises onRankLeaderboardEnabled. It then marks the local
 * player's row through every selector.
 */
using Client.Lobby;
using Client.MainMenu.UI.Leaderboard;
using Client.UI;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Client.MainMenu.UI.Rating
{
    internal class RatingLeaderboards
    {
        private Transform transform;
        private LeaderboardTable table;
        private ILeaderboardSelectView[] leaderboardSelectors;
        private SelectionButton goldButton;
        private SelectionButton silverButton;
        private SelectionButton bronzeButton;
        private LeagueIcons leagueIcons;
        private GameObject tableBgObj;
        private GameObject tableEmptyLabelObj;

        private RatingSystemInfo info;
        private Rank playersRank;

        /// <summary>
        /// Raised after the table for the chosen rank has been filled, so listeners see the new
        /// contents.
        /// </summary>
        public Action<Rank> onRankLeaderboardEnabled;

        public RatingLeaderboards(Transform transform)
        {
            this.transform = transform;

            var goldButtonObj = transform.Find("ButtonGold");
            var silverButtonObj = transform.Find("ButtonSilver");
            var bronzeButtonObj = transform.Find("ButtonBronze");

            var tableObj = transform.Find("Standing");
            tableBgObj = tableObj.Find("Bg").gameObject;
            tableEmptyLabelObj = tableObj.Find("LeaderboardEmptyText").gameObject;
            table = new LeaderboardTable(tableObj);

            goldButton = new SelectionButton(goldButtonObj);
            silverButton = new SelectionButton(silverButtonObj);
            bronzeButton = new SelectionButton(bronzeButtonObj);

            // Each button passes a fixed rank, so a click runs the same path as a programmatic
            // SetRank.
            bronzeButton.button.onClick.AddListener(() => SetRank(Rank.Bronze));
            silverButton.button.onClick.AddListener(() => SetRank(Rank.Silver));
            goldButton.button.onClick.AddListener(() => SetRank(Rank.Gold));

            var leagueIconsObj = transform.Find("Standing/LeagueIcons");
            leagueIcons = new LeagueIcons(leagueIconsObj);

            leaderboardSelectors = new ILeaderboardSelectView[] {
                new LeaderboardNameBgSelect(tableObj.Find("SelectMarkup"))
            };
        }

        public void Init(RatingSystemInfo ratingSystemInfo, Rank localPlayersRank)
        {
            info = ratingSystemInfo;
            playersRank = localPlayersRank;
        }

        public void SetRank(Rank rank)
        {
            // A negative rank, such as an unset player rank, falls back to Bronze rather than
            // indexing below zero.
            if (rank < 0)
            {
                rank = Rank.Bronze;
            }

            var ranks = info.rankParticipants;
            // With only two rank entries, asking for index 2 logs an error and returns early, so
            // buttons and table keep the previous rank's state.
            if (ranks.Length <= (int)rank)
            {
                Debug.LogError($"Rank info does not found, rank: {rank}");
                return;
            }
            
            bronzeButton.Enabled = rank == Rank.Bronze;
            silverButton.Enabled = rank == Rank.Silver;
            goldButton.Enabled = rank == Rank.Gold;

            var participants = ranks[(int)rank].participants;
            // A null or empty participant list hides the table background and shows the
            // empty-table label instead.
            bool isEmpty = participants == null || participants.Length == 0;
            tableBgObj.SetActive(!isEmpty);
            tableEmptyLabelObj.SetActive(isEmpty);
            table.Init(participants);
            leagueIcons.Init(participants, info);

            onRankLeaderboardEnabled?.Invoke(rank);

            // The index comes from the table just filled, so this step has to follow table.Init.
            int selectorIdx = table.GetLocalPlayerIndex();
            foreach (var selector in leaderboardSelectors)
            {
                selector.Select(selectorIdx);
            }
        }

        public bool Enabled
        {
            get
            {
                return transform.gameObject.activeSelf;
            }
            // Showing the view always reselects the local player's own rank, so any rank picked
            // before it was hidden is not kept.
            set
            {
                transform.gameObject.SetActive(value);
                if (value)
                {
                    SetRank(playersRank);
                }
            }
        }
    }
}
