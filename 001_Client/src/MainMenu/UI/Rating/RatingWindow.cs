/*
 * Hosts the rating window with two tabs: the league map and the per-rank leaderboards. The
 * constructor loads the window from a prefab path through the base view, builds both screens, and
 * wires the tab, back and rank callbacks to the window's public events. Init passes the rating
 * data to both screens, with the leaderboards starting at the player's current rank. Show always
 * opens on the map tab, and Update forwards frame updates to the map only while the window is
 * visible.
 */
using Client.Lobby;
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    internal class RatingWindow : MenuView
    {
        private enum Screen
        {
            RatingMap,
            RatingTable
        }

        private RatingMap ratingMap;
        private RatingLeaderboards ratingLeaderboards;
        private GameObject notAnoughDataObj;
        private SelectionButton ratingMapButton;
        private SelectionButton ratingLeaderboardsButton;
        private RatingSystemInfo info;

        /// <summary>
        /// These are raised for the back button, for each switch to the map tab, and for each rank
        /// shown in the leaderboards.
        /// </summary>
        public event Action OnBackButton;
        public event Action OnRatingMapEnabled;
        public event Action<Rank> OnPositionsScreenEnabled;

        public RatingWindow(Transform parent)
            : base(parent, "Prefabs/UI/MainMenu/RatingWindow")
        {
            var ratingMapObj = Transform.Find("RatingMap");
            var ratingObj = Transform.Find("Rating");
            var ratingMapButtonObj = Transform.Find("Buttons/RatingMap");
            var ratingButtonObj = Transform.Find("Buttons/Rating");

            ratingMap = new RatingMap(ratingMapObj);
            ratingLeaderboards = new RatingLeaderboards(ratingObj);
            ratingMapButton = new SelectionButton(ratingMapButtonObj);
            ratingLeaderboardsButton = new SelectionButton(ratingButtonObj);

            ratingMapButton.button.onClick.AddListener(() => { SetScreen(Screen.RatingMap); });
            ratingLeaderboardsButton.button.onClick.AddListener(() => { SetScreen(Screen.RatingTable); });
            var backButton = Transform.FindChildComponent<Button>("BackButton");
            backButton.onClick.AddListener(() => OnBackButton?.Invoke());

            notAnoughDataObj = Transform.Find("NotEnoughData").gameObject;

            // The leaderboards raise their callback on every rank change, including the one made
            // when the tab is enabled.
            ratingLeaderboards.onRankLeaderboardEnabled = (rank) => OnPositionsScreenEnabled?.Invoke(rank);
        }

        public void Init(RatingSystemInfo info)
        {
            // A null info logs an error and returns, so both screens keep whatever data they had
            // before.
            if (info == null)
            {
                Debug.LogError("Rating system info isn't received");
                return;
            }

            ratingMap.Init(info);
            RatingSystemInfo.UserRatingDetails details = info.GetUserRatingDetails();
            // The current rank number is cast straight to the enum; a negative value is turned
            // into Bronze later by SetRank.
            ratingLeaderboards.Init(info, (Rank)details.currentRankNum);
            this.info = info;
        }

        public override void Show()
        {
            // The tab is chosen before the base Show, so the map is active when the window becomes
            // visible.
            SetScreen(Screen.RatingMap);
            base.Show();
        }

        public void Update()
        {
            if (!IsVisible) return;
            // Only the map has per-frame work, its tooltip fade.
            ratingMap.Update();
        }

        private void SetScreen(Screen screen)
        {
            bool notEnoughData = false;
            notAnoughDataObj.SetActive(notEnoughData);

            // The button for the chosen tab is marked enabled and the other is cleared, so exactly
            // one tab looks selected.
            ratingMapButton.Enabled = screen == Screen.RatingMap;
            ratingLeaderboardsButton.Enabled = screen == Screen.RatingTable;

            ratingMap.Enabled = !notAnoughDataObj.activeSelf && screen == Screen.RatingMap;
            // Enabling the leaderboards runs SetRank for the stored player rank, which also raises
            // OnPositionsScreenEnabled.
            ratingLeaderboards.Enabled = !notAnoughDataObj.activeSelf && screen == Screen.RatingTable;

            if (screen == Screen.RatingMap)
            {
                OnRatingMapEnabled?.Invoke();
            }
        }
    }
}
