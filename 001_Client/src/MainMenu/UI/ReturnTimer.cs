/*
 * Counts down to a character's return time and raises OnTimeElapsed once it reaches zero. Set
 * restarts the timer, and each one-second tick, hooked up in Awake, writes the remaining time to
 * the label.
 */
using System;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI
{
    public class ReturnTimer : MonoBehaviour
    {
        [SerializeField] private GameObject returnTimerLabelObj;

        private ITextMeshProUGUIAdapter returnTimerLabel;

        private Timer returnTimer = new Timer();

        public event Action OnTimeElapsed;

        public void Set(DateTime returnTime)
        {
            returnTimer.Init(returnTime);
            returnTimer.Start();
        }

        public TimeSpan GetTimeLeft()
        {
            return returnTimer.GetTimeLeft();
        }

        private void Update()
        {
            returnTimer.Update();
        }

        private void UpdateReturn()
        {
            var restoreTime = returnTimer.GetTimeLeft();
            InitLabels();
            SetTimerLabel(returnTimerLabel, restoreTime);
            // Stopping before the event is raised keeps later ticks from raising it again for the
            // same return.
            if (restoreTime == TimeSpan.Zero && returnTimer.IsEnabled)
            {
                returnTimer.Stop();
                OnTimeElapsed?.Invoke();
            }
        }

        private void SetTimerLabel(ITextMeshProUGUIAdapter label, TimeSpan timeSpan)
        {
            // Only the minutes and seconds components are shown, so 1h02m05s shows "02:05".
            label.Text = $"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }

        private void InitTimers()
        {
            returnTimer.TickInterval = 1.0f;
            returnTimer.OnTick += UpdateReturn;
        }

        private void Awake()
        {
            InitTimers();
        }

        private void InitLabels()
        {
            if (returnTimerLabel != null)
                return;

            returnTimerLabel = returnTimerLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
