using System.Collections.Generic;
using Client.Lobby;
using Client.MainMenu.UI;
using Client.UI;
using UnityEngine;

namespace Client.Game.HUD.MatchFinished
{
    /// <summary>
    /// The rating part of the match result: the player's score counts up (or down) by the rating
    /// of the match along the league bar. On reaching a new league it stops and waits, with the
    /// league queued for the new-league window, until told to continue.
    /// </summary>
    public class RatingObjects : MonoBehaviour
    {
        [SerializeField] private float pointsPerSecond = 50f;
        [SerializeField] private RectTransform labelsBackground;
        [SerializeField] private Vector2 labelsPadding = new Vector2(20f, 10f);

        private readonly Queue<ReceivedLeagueInfo> receivedLeagues = new Queue<ReceivedLeagueInfo>();
        private LeaguesBar leaguesBar;
        private ITextMeshProUGUIAdapter scoreLabel;
        private ITextMeshProUGUIAdapter receivedLabel;
        private RatingSystemInfo ratingInfo;
        private RatingSystemInfo.UserRatingDetails shownDetails;
        private float shownScore;
        private int targetScore;
        private bool applyStarted;

        internal bool IsPlaying { get; private set; }

        /// <summary>
        /// The rating is waiting to be applied, or stopped at a new league.
        /// </summary>
        internal bool WaitingForContinue { get; private set; }

        internal int ReceivedLeaguesCount => receivedLeagues.Count;

        /// <summary>
        /// The profile's score already holds the rating of the match, so the count runs from the
        /// score before it.
        /// </summary>
        internal void Set(RatingSystemInfo info, int receivedRating)
        {
            Init();
            ratingInfo = info;
            targetScore = (int)info.score;
            shownScore = targetScore - receivedRating;
            shownDetails = info.GetUserRatingDetails((int)shownScore);
            receivedLeagues.Clear();
            applyStarted = false;
            IsPlaying = false;
            WaitingForContinue = receivedRating != 0;
            leaguesBar.Init(info);
            receivedLabel.Text = (receivedRating >= 0 ? "+" : string.Empty) + receivedRating;
            Refresh();
        }

        internal void Show()
        {
            gameObject.SetActive(true);
        }

        internal void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts the count; later calls leave it as it is.
        /// </summary>
        internal void ApplyRating()
        {
            if (applyStarted)
            {
                return;
            }
            applyStarted = true;
            ContinueApplying();
        }

        internal void ContinueApplying()
        {
            WaitingForContinue = false;
            IsPlaying = shownScore != targetScore;
        }

        /// <summary>
        /// Ends the count at once; the leagues passed on the way are queued.
        /// </summary>
        internal void Skip()
        {
            applyStarted = true;
            int step = targetScore > shownScore ? 1 : -1;
            while ((int)shownScore != targetScore)
            {
                shownScore = (int)shownScore + step;
                CheckNewLeague();
            }
            IsPlaying = false;
            WaitingForContinue = false;
            Refresh();
        }

        internal ReceivedLeagueInfo DequeueReceivedLeague()
        {
            return receivedLeagues.Dequeue();
        }

        internal void UpdateLabelsSize()
        {
            labelsBackground.sizeDelta = scoreLabel.GetSize() + labelsPadding;
        }

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (leaguesBar != null)
            {
                return;
            }
            leaguesBar = new LeaguesBar(transform.Find("LeaguesBar"));
            scoreLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Labels/Score");
            receivedLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Labels/Received");
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }
            shownScore = Mathf.MoveTowards(shownScore, targetScore, pointsPerSecond * Time.deltaTime);
            if (CheckNewLeague())
            {
                IsPlaying = false;
                WaitingForContinue = true;
            }
            else if (shownScore == targetScore)
            {
                IsPlaying = false;
            }
            Refresh();
        }

        /// <summary>
        /// Follows the league of the shown score; a higher one is queued and reported.
        /// </summary>
        private bool CheckNewLeague()
        {
            RatingSystemInfo.UserRatingDetails details = ratingInfo.GetUserRatingDetails((int)shownScore);
            if (details.currentRankNum == shownDetails.currentRankNum && details.currentLeagueNum == shownDetails.currentLeagueNum)
            {
                return false;
            }
            bool higher = details.currentRankNum > shownDetails.currentRankNum ||
                details.currentRankNum == shownDetails.currentRankNum && details.currentLeagueNum > shownDetails.currentLeagueNum;
            shownDetails = details;
            if (higher)
            {
                receivedLeagues.Enqueue(new ReceivedLeagueInfo { rankNum = details.currentRankNum, leagueNum = details.currentLeagueNum });
            }
            return higher;
        }

        private void Refresh()
        {
            scoreLabel.Text = ((int)shownScore).ToString();
            leaguesBar.SetValue(shownScore, ratingInfo.GetCurrentLeagueInfo(shownDetails));
        }
    }
}
