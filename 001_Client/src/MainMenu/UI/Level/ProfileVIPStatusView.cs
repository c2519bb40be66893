/*
 * Drives the VIP block of the head bar. Each frame, Update shows the active mark and the remaining
 * time from ProfileStatusInfo. TryShowVIPActivated plays the tooltip animation unless the lock
 * function says tooltips are held back; in that case it stores the time. A later call to
 * TryShowLastSkippedTooltip replays it. The button's click is forwarded as OnClick once Awake has
 * run.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// VIP block of the head bar: whether the VIP status is active and how long it lasts, and a
    /// tooltip when it is activated. A tooltip that may not show at the moment is kept and shown
    /// later.
    /// </summary>
    public class ProfileVIPStatusView : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject activeObj;

        [SerializeField]
        private GameObject timeLabelObj;

        [SerializeField]
        private Animation tooltipAnimation;

        [SerializeField]
        private GameObject tooltipLabelObj;

        private ITextMeshProUGUIAdapter timeLabel;
        private ITextMeshProUGUIAdapter tooltipLabel;
        /// <summary>
        /// When null, tooltips are never held back.
        /// </summary>
        private Func<bool> checkTooltipLock;
        /// <summary>
        /// Holds only the most recent skipped time and is cleared as soon as a tooltip shows.
        /// </summary>
        private TimeSpan? skippedTooltipTime;

        public ProfileVIPStatusInfo ProfileStatusInfo { get; set; }

        public event Action OnClick;

        public void SetCheckTooltipLockFunc(Func<bool> checkTooltipLock)
        {
            this.checkTooltipLock = checkTooltipLock;
        }

        public void TryShowVIPActivated(TimeSpan time)
        {
            if (checkTooltipLock != null && checkTooltipLock())
            {
                skippedTooltipTime = time;
                return;
            }

            skippedTooltipTime = null;
            // The label component is fetched on first use and then kept.
            if (tooltipLabel == null)
                tooltipLabel = tooltipLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            tooltipLabel.Text = LocalizationManager.GetFormat("vipActivatedTooltip", time.GetLocalizedString());
            tooltipAnimation.Play();
        }

        public void TryShowLastSkippedTooltip()
        {
            // If the lock still holds, TryShowVIPActivated stores the same time again, so the
            // tooltip waits for the next try.
            if (skippedTooltipTime.HasValue)
                TryShowVIPActivated(skippedTooltipTime.Value);
        }

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }

        private void Update()
        {
            // A missing status info counts as inactive, which hides the block.
            bool active = ProfileStatusInfo != null && ProfileStatusInfo.IsVIPStatusActive;
            activeObj.SetActive(active);
            if (!active)
                return;

            // Fetched once on the first active frame, then reused.
            if (timeLabel == null)
                timeLabel = timeLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            timeLabel.Text = ProfileStatusInfo.GetTimeLeft().GetLocalizedString();
        }
    }
}
