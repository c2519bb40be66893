/*
 * Counts down to a craft's finish time, driving a slider from zero to the full craft duration and
 * a localized time label. Set initialises the Timer and starts it, Update advances the timer each
 * frame, and each timer tick runs UpdateObjects. UpdateObjects refreshes both the slider and the
 * label, and stops the timer once no time is left. The shortTime flag picks a two-unit label
 * instead of three.
 */
using System;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Craft
{
    class CraftProgressSlider : MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private Slider slider;

        [SerializeField]
        private GameObject timerLabelObj;

        /// <summary>
        /// When true, the label shows two units (days and hours, hours and minutes, or minutes and
        /// seconds); when false, it shows three.
        /// </summary>
        [SerializeField]
        private bool shortTime;
        #pragma warning restore 0649
        
        private ITextMeshProUGUIAdapter timerLabel;

        private Timer timer = new Timer();

        /// <summary>
        /// Full craft length in seconds; the slider value is the elapsed part of it.
        /// </summary>
        private float duration;
        private DateTime finishTime;

        public void Set(TimeSpan duration, DateTime finishTime)
        {
            this.duration = (float)duration.TotalSeconds;
            this.finishTime = finishTime;
            timer.Init(finishTime);
            // Refreshes once right away so the slider and label are correct before the first tick.
            UpdateObjects();
            timer.Start();

            slider.maxValue = (float)duration.TotalSeconds;
        }

        private void Awake()
        {
            timer.OnTick += UpdateObjects;
        }
        
        private void Update()
        {
            timer.Update();
        }
        
        private void UpdateObjects()
        {
            var timeLeft = timer.GetTimeLeft();
            // Elapsed seconds: with a 600-second duration and 150 seconds left, the slider sits at
            // 450.
            slider.value = duration - (float)timeLeft.TotalSeconds;

            SetTimerText(timeLeft);
            
            if (timeLeft == TimeSpan.Zero)
            {
                timer.Stop();
            }
        }

        private void InitLabels()
        {
            if (timerLabel != null)
            {
                return;
            }

            timerLabel = timerLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void SetTimerText(TimeSpan timeLeft)
        {
            InitLabels();
            
            var hoursShort = LocalizationManager.GetLocalizedValue("hoursShort");
            var minutesShort = LocalizationManager.GetLocalizedValue("minutesShort");
            // Example with 1 day, 2 hours and 5 minutes left: the long form gives 01, 02 and 05
            // with the days, hours and minutes suffixes, and the short form drops the minutes.
            // Under a day, the long form switches to hours, minutes and seconds.
            if (!shortTime)
            {
                if (timeLeft.Days > 0)
                {
                    var daysShort = LocalizationManager.GetLocalizedValue("daysShort");
                
                    timerLabel.Text = $"{timeLeft.Days:00}{daysShort}:{timeLeft.Hours:00}{hoursShort}:{timeLeft.Minutes:00}{minutesShort}";
                }
                else
                {
                    var secondsShort = LocalizationManager.GetLocalizedValue("secondsShort");
                
                    timerLabel.Text = $"{timeLeft.Hours:00}{hoursShort}:{timeLeft.Minutes:00}{minutesShort}:{timeLeft.Seconds:00}{secondsShort}";
                }
            }
            else
            {
                if (timeLeft.Days > 0)
                {
                    var daysShort = LocalizationManager.GetLocalizedValue("daysShort");
                
                    timerLabel.Text = $"{timeLeft.Days:00}{daysShort}:{timeLeft.Hours:00}{hoursShort}";
                }
                else if (timeLeft.Hours > 0)
                {
                    timerLabel.Text = $"{timeLeft.Hours:00}{hoursShort}:{timeLeft.Minutes:00}{minutesShort}";
                }
                else
                {
                    var secondsShort = LocalizationManager.GetLocalizedValue("secondsShort");
                
                    timerLabel.Text = $"{timeLeft.Minutes:00}{minutesShort}:{timeLeft.Seconds:00}{secondsShort}";
                }
            }
            
            
        }
    }
}
