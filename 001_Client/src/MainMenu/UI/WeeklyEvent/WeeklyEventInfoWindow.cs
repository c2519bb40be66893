/*
 * Builds the weekly event tile from its prefab, finds its children by path and wires their buttons
 * to events. UpdateInfo reads the profile's current and last event, fills in place and score, and
 * starts the countdown to the event's end. Update must be called each frame to drive the timer.
 * Each timer tick refreshes the time label and can raise the elapsed event.
 */
using System;
using System.Linq;
using Client.Network;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.WeeklyEvent
{
    /// <summary>
    /// Weekly event tile of the main screen: the player's place and score in the current event
    /// and the time left, a button to the event's info and one to take the last event's reward.
    /// It tells once when the event's time has run out.
    /// </summary>
    class WeeklyEventInfoWindow : MenuView
    {
        private readonly GameObject lockObject;
        private readonly GameObject getRewardButtonObj;
        private readonly ITextMeshProUGUIAdapter placeLabel;
        private readonly ITextMeshProUGUIAdapter scoreLabel;
        private readonly ITextMeshProUGUIAdapter timerLabel;
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Set by UpdateInfo and cleared when the time left reaches zero, so OnEventTimerElapsed
        /// fires once per running event until UpdateInfo starts another.
        /// </summary>
        private bool eventRunning;

        public event Action OnGetRewardButton;
        public event Action OnInfoButton;
        public event Action OnEventTimerElapsed;

        public bool TournamentAccessed
        {
            set { lockObject.SetActive(!value); }
        }

        public WeeklyEventInfoWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/WeeklyEventInfo")
        {
            lockObject = Transform.Find("Lock").gameObject;
            getRewardButtonObj = Transform.Find("GetRewardButton").gameObject;
            getRewardButtonObj.GetComponent<Button>().onClick.AddListener(() => OnGetRewardButton?.Invoke());
            Transform.FindChildComponent<Button>("InfoButton").onClick.AddListener(() => OnInfoButton?.Invoke());
            placeLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("PlaceText");
            scoreLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("ScoreText");
            timerLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Timer");
            getRewardButtonObj.SetActive(false);

            timer.OnTick += UpdateTimer;
        }

        /// <summary>
        /// An event id of 0 means there is no such event.
        /// </summary>
        public void UpdateInfo(Profile profile)
        {
            getRewardButtonObj.SetActive(profile.lastWeeklyEventInfo.id != 0);

            var info = profile.curWeeklyEventInfo;
            eventRunning = info.id != 0;
            if (!eventRunning)
            {
                timer.Stop();
                placeLabel.Text = scoreLabel.Text = timerLabel.Text = string.Empty;
                return;
            }

            // The cast to a nullable lets FirstOrDefault return null rather than a default
            // participant when the local player is not listed. A missing participants list also
            // gives null, and both labels are then left blank.
            var localPlayer = info.participants?.Cast<LeaderboardParticipant?>().FirstOrDefault(participant => participant.Value.isLocalPlayer);
            placeLabel.Text = localPlayer.HasValue ? localPlayer.Value.rank.ToString() : string.Empty;
            scoreLabel.Text = localPlayer.HasValue ? localPlayer.Value.score.ToString() : string.Empty;

            // endTime is taken as milliseconds after 1 January 1970; 86,400,000, for example, ends
            // the event at midnight on 2 January 1970.
            timer.Init(new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(info.endTime));
        }

        public void Update()
        {
            timer.Update();
        }

        private void UpdateTimer()
        {
            TimeSpan leftTime = timer.GetTimeLeft();
            timerLabel.Text = leftTime.GetLocalizedString();
            if (eventRunning && leftTime == TimeSpan.Zero)
            {
                eventRunning = false;
                timer.Stop();
                OnEventTimerElapsed?.Invoke();
            }
        }
    }
}
