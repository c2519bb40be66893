/*
 * Tournament screen combining info, standings and rewards panels with a countdown and the local
 * player's place and score. Init feeds each panel from one WeeklyEventInfo and starts the
 * countdown. The owner must call Update regularly so the timer ticks, and each tick rewrites the
 * countdown label while the view is active.
 */
using Client.Lobby;
using Client.Network.Lobby;
using Client.UI;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.WeeklyEvent
{
    class TournamentsView : MenuView
    {
        private InfoScreen infoScreen;
        private Standing standingScreen;
        private Rewards rewardsScreen;
        private ITextMeshProUGUIAdapter timerLabel;
        private Timer timer = new Timer();
        private ITextMeshProUGUIAdapter scoreLabel;
        private ITextMeshProUGUIAdapter placeLabel;

        public event Action OnBackButtonClick;

        public TournamentsView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/Tournaments")
        {
            infoScreen = new InfoScreen(Transform.Find("Info"));
            standingScreen = new Standing(Transform.Find("Standing"));
            rewardsScreen = new Rewards(Transform.Find("Rewards"));
            Transform.FindChildComponent<Button>("BackButton").onClick.AddListener(()=> OnBackButtonClick?.Invoke() );
            
            placeLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("PlaceText");
            scoreLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("ScoreText");
            timerLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Timer");

            timer.OnTick += () => { UpdateTimer(); };

            Transform.FindChildComponent<Button>("RewardsButton").onClick.AddListener(rewardsScreen.Show);
        }

        public void Init(WeeklyEventInfo tournamentInfo, RatingSystemInfo ratingSystemInfo)
        {
            // endTime is read as milliseconds since the Unix epoch.
            DateTime endTime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(tournamentInfo.endTime);
            // First throws if no participant is marked as the local player, so the list must
            // contain one.
            LeaderboardParticipant localPlayer = tournamentInfo.participants.First(participant => participant.isLocalPlayer);
            int place = localPlayer.rank;
            int score = localPlayer.score;

            infoScreen.Init(tournamentInfo.leaderboardNames, tournamentInfo.leaderboardWeights);
            standingScreen.Init(tournamentInfo.participants, tournamentInfo.participantsGlobalScore, ratingSystemInfo);
            // The rewards panel uses the player's rank to pick the highlighted tier.
            rewardsScreen.Init(tournamentInfo.rewardsInfo, place);

            timer.Init(endTime);
            // Forced so the label is correct even when Init runs while the view is hidden;
            // ordinary ticks skip hidden views.
            UpdateTimer(true);
            scoreLabel.Text = score.ToString();
            placeLabel.Text = place.ToString();
        }

        public override void Show()
        {
            base.Show();
        }

        public void Update()
        {
            timer.Update();
        }

        private void UpdateTimer(bool forcibly = false)
        {
            if (!forcibly && !Transform.gameObject.activeSelf)
                return;

            TimeSpan leftTime = timer.GetTimeLeft();
            // The largest nonzero unit picks the format. Two days and five hours shows days and
            // hours, three hours and twenty minutes shows hours and minutes, and anything under an
            // hour shows minutes and seconds.
            if (leftTime.Days > 0)
                timerLabel.Text = LocalizationManager.GetFormat("tournamentRewardsTimerD", leftTime.Days.ToString(), leftTime.Hours);
            else if (leftTime.Hours > 0)
                timerLabel.Text = LocalizationManager.GetFormat("tournamentRewardsTimerH", leftTime.Hours.ToString(), leftTime.Minutes);
            else
                timerLabel.Text = LocalizationManager.GetFormat("tournamentRewardsTimerM", leftTime.Minutes.ToString(), leftTime.Seconds);
        }
    }
}
