/*
 * Fills a character's energy bar from the energy given at the last Set up to the maximum, which it
 * reaches at the charge time. Set stores the start value and the whole charge span and restarts a
 * one-second timer. On each tick UpdateCharge moves the slider by the share of the span that has
 * passed and shows the time left. When the whole-number energy changes, it also updates
 * CurrentEnergy, the labels and OnEnergyChanged.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class EnergySlider : MonoBehaviour
    {
        [SerializeField] private Slider energySlider;
        [SerializeField] private GameObject energyLabelObj;
        [SerializeField] private GameObject energyTimerLabelObj;
        [SerializeField] private GameObject energyPercentLabelObj;
        [SerializeField] private Color canTravelLabelColor = Color.black;
        [SerializeField] private Color canNotTravelLabelColor = Color.red;
        [SerializeField] private bool changeEnergyLabelColor;

        private ITextMeshProUGUIAdapter energyTimerLabel;
        private ITextMeshProUGUIAdapter energyLabel;
        private ITextMeshProUGUIAdapter energyPercentLabel;

        private Timer energyTimer = new Timer();

        private TimeSpan fullChargeTime;
        private int startEnergy;

        public event Action OnEnergyChanged;

        public int CurrentEnergy { get; private set; }

        public void Set(int energy, DateTime chargedTime)
        {
            startEnergy = energy;
            // The span from now until full charge, measured once here and used as the divisor of
            // the progress fraction.
            fullChargeTime = (chargedTime - DateTime.UtcNow);
            energySlider.maxValue = CharacterDataDescription.maxEnergy;
            energyTimer.Init(chargedTime);
            energyTimer.Start();
        }

        private void InitLabels()
        {
            if (energyLabel != null)
                return;

            energyLabel = energyLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            energyPercentLabel = energyPercentLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            energyTimerLabel = energyTimerLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void Update()
        {
            energyTimer.Update();
        }

        private void UpdateCharge()
        {
            InitLabels();
            var restoreTime = energyTimer.GetTimeLeft();
            SetTimerLabel(energyTimerLabel, restoreTime);
            // The share of the span already passed. Example: a 10-minute span with 4 minutes left
            // gives 0.6, so a start of 40 and a maximum of 100 give 76. A zero span counts as
            // fully charged.
            var part = fullChargeTime.TotalSeconds == 0
                ? 1f
                : (float)((fullChargeTime - restoreTime).TotalSeconds / fullChargeTime.TotalSeconds);
            energySlider.value =
                Mathf.Lerp(startEnergy, energySlider.maxValue, part);
            if (restoreTime == TimeSpan.Zero)
            {
                if (energyTimerLabel != null && energyTimerLabel.GameObject.activeSelf)
                    energyTimerLabel.GameObject.SetActive(false);
                energyTimer.Stop();
            }

            energyTimerLabelObj.SetActive(restoreTime != TimeSpan.Zero);

            // Labels and the event change only when the whole-number energy moves, so ticks within
            // the same value skip them.
            if ((int)energySlider.value == CurrentEnergy)
                return;

            CurrentEnergy = (int)energySlider.value;
            OnEnergyChanged?.Invoke();

            if (energyLabel != null)
            {
                energyLabel.Text = $"{(int)energySlider.value}/{(int)energySlider.maxValue}";
                
                if (changeEnergyLabelColor)
                    energyLabel.Color = energySlider.value < CharacterDataDescription.fastTravelCost
                        ? canNotTravelLabelColor
                        : canTravelLabelColor;
            }
            if (energyPercentLabel != null)
                energyPercentLabel.Text = ((int)(energySlider.value / energySlider.maxValue * 100f)).ToString() + "%";
        }

        private void Awake()
        {
            InitTimer();
        }

        private void InitTimer()
        {
            energyTimer.TickInterval = 1.0f;
            energyTimer.OnTick += UpdateCharge;
            energySlider.maxValue = CharacterDataDescription.maxEnergy;
        }

        protected virtual void SetTimerLabel(ITextMeshProUGUIAdapter label, TimeSpan timeSpan)
        {
            InitLabels();
            if (label == null)
                return;

            // Spans of an hour or more show hours and minutes, shorter ones minutes and seconds;
            // 1h05m shows "01:05".
            if (timeSpan.Hours > 0)
                label.Text = $"{timeSpan.Hours:00}:{timeSpan.Minutes:00}";
            else
                label.Text = $"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }
    }
}
