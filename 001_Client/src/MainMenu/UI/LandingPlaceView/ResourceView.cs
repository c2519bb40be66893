/*
 * Shows one regenerating resource. The amount is the last reported value plus whole elapsed hours
 * times the restoration speed, capped at the maximum. Set records these inputs and starts a Timer
 * advanced from Update; each tick recomputes CurrentAmount and the labels and stops the timer once
 * the maximum is reached. The button replays the popup animation from its start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.LandingPlaceView
{
    class ResourceView : MonoBehaviour
    {
        [SerializeField] Animation popupAnim;
        [SerializeField] Button button;
        [SerializeField] GameObject popupLabelObj;
        [SerializeField] GameObject iconLabelObj;

        Client.UI.ITextMeshProUGUIAdapter popupLabel;
        Client.UI.ITextMeshProUGUIAdapter iconLabel;
        /// <summary>
        /// Stays at 100 until Set provides a real maximum.
        /// </summary>
        int maxAmount = 100;
        Timer timer = new Timer();

        DateTime amountReceivedTime = default(DateTime);
        int startAmount;
        int restorationSpeed;

        public int CurrentAmount { get; private set; }

        public void Set(int curAmount, int maxAmount, int restorationSpeed, DateTime updateTime)
        {
            this.maxAmount = maxAmount;
            this.restorationSpeed = restorationSpeed;

            startAmount = curAmount;
            amountReceivedTime = updateTime;

            // The amount is computed on the next timer tick, not here.
            timer.Start();
        }

        void Awake()
        {
            timer.Init(DateTime.MaxValue);
            timer.Stop();
            timer.OnTick += UpdateCurrentAmount;

            button.onClick.AddListener(() =>
            {
                // The clip is rewound first, so a repeated click restarts the animation.
                popupAnim[popupAnim.clip.name].time = 0;
                popupAnim.Play();
            });
        }

        void Update()
        {
            timer.Update();
        }

        void UpdateCurrentAmount()
        {
            var t = DateTime.UtcNow - amountReceivedTime;
            // Whole hours only, because the cast applies to TotalHours. For example, 2.7 hours at
            // speed 5 from a start of 20 with a maximum of 50 gives min(2*5+20, 50) = 30.
            int current = Mathf.Min((int)t.TotalHours * restorationSpeed + startAmount, maxAmount);
            CurrentAmount = current;

            UpdateLabel();

            // Any start amount at or above the maximum is capped to the maximum here, so the timer
            // stops on the first tick.
            if (current == maxAmount)
                timer.Stop();
        }

        void UpdateLabel()
        {
            // Both label adapters are looked up on the first update and cached.
            if (popupLabel == null)
            {
                popupLabel = popupLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
                iconLabel = iconLabelObj.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            }

            var t = DateTime.UtcNow - amountReceivedTime;

            if (CurrentAmount != maxAmount)
            {
                // The format receives the current amount, the maximum, the speed, 60 minus the
                // minutes component of the elapsed time, and 60 minus its seconds component.
                popupLabel.Text = LocalizationManager.GetFormat("resourceRestorationPopupTimer",
                    CurrentAmount, maxAmount, restorationSpeed, 60 - t.Minutes, 60 - t.Seconds);
            }
            else
            {
                // At the maximum only "current/max" is shown, for example "50/50".
                popupLabel.Text = string.Format("{0}/{1}", CurrentAmount, maxAmount);
            }
            iconLabel.Text = CurrentAmount.ToString();
        }
    }
}
