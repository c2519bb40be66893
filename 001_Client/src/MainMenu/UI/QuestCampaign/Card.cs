/*
 * Base card that joins to a layout position and switches between a big and a small shape by
 * playing an animation clip on a resumable operation. It shows a localized name and an icon for
 * its entity, toggles object groups for the locked state and raises OnClick with its current
 * entity. isBig starts from the value set in the inspector.
 */
using System;
using Client.Extensions.GeneralExtensions;
using Client.Lobby.QuestCampaign;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class Card : PositionJoinable
    {
        [HeaderAttribute("Default state"), SerializeField]
        protected bool isBig = true;

        [SerializeField]
        protected ContinuableAnimOperation turnOperation;
        [SerializeField]
        protected AnimationClip turnIntoBigClip;
        [SerializeField]
        protected AnimationClip turnIntoSmallClip;
        [SerializeField]
        protected GameObject nameLabelObj;
        [SerializeField]
        protected Button button;
        [SerializeField]
        protected QuestCampaignIcon icon;

        [SerializeField]
        protected GameObject[] enableIfLocked = new GameObject[0];
        [SerializeField]
        protected GameObject[] enableIfUnlocked = new GameObject[0];

        ITextMeshProUGUIAdapter nameLabel;
        protected DateTime unlockTime;

        public event Action<ConfigEntity> OnClick;

        public ConfigEntity Entity { get; private set; }

        /// <summary>
        /// Returns at once when the card is already big, without starting the clip or running
        /// continueWith; TurnIntoSmall does the same when already small.
        /// </summary>
        public void TurnIntoBig(Action continueWith = null)
        {
            if (isBig)
                return;
            // Starting at the mirrored point lets a turn that interrupts the opposite one carry on
            // from the current pose instead of jumping.
            turnOperation.StartTime = GetTurnStartTime();
            turnOperation.SetClip(turnIntoBigClip);
            turnOperation.Play(continueWith);
            isBig = true;
        }

        public void TurnIntoSmall(Action continueWith = null)
        {
            if (!isBig)
                return;
            turnOperation.StartTime = GetTurnStartTime();
            turnOperation.SetClip(turnIntoSmallClip);
            turnOperation.Play(continueWith);
            isBig = false;
        }

        public virtual void SetSelected(bool selected) { }

        /// <summary>
        /// The same Id returns early, keeping the cached unlock time and labels. A new entity loads
        /// its unlock time, the localized name under its Id plus "Name", and its icon.
        /// </summary>
        public virtual void SetEntity(ConfigEntity entity)
        {
            if (Entity != null && Entity.Id == entity.Id)
                return;
            unlockTime = entity.GetUnlockTime(out var _);
            Entity = entity;
            nameLabel.Text = LocalizationManager.GetLocalizedValue(entity.Id + "Name");
            icon.SetIcon(entity.Id);
        }

        public virtual void SetLocked(bool locked)
        {
            SetActiveGroup(enableIfLocked, locked);
            SetActiveGroup(enableIfUnlocked, !locked);
        }

        protected string GetUnlockTimeString()
        {
            var timeLeft = unlockTime - DateTime.Now;
            return LocalizationManager.GetFormat("campaignUnlockTime", timeLeft.GetLocalizedString());
        }

        /// <summary>
        /// Progress 0 starts the clip from the beginning; otherwise it starts at (1 - progress) ×
        /// clip length. For example, progress 0.25 with a 0.8-second clip starts at 0.6 seconds.
        /// The length always comes from turnIntoBigClip, whichever clip plays.
        /// </summary>
        float GetTurnStartTime()
        {
            var progress = turnOperation.Progress;
            if (progress == 0)
                return 0;
            return (1 - progress) * turnIntoBigClip.length;
        }

        protected virtual void Awake()
        {
            Init();
        }

        /// <summary>
        /// The click listener reads Entity at click time, so it passes the current entity, or null
        /// before SetEntity is first called.
        /// </summary>
        void Init()
        {
            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();

            button.onClick.AddListener(() =>
            {
                OnClick?.Invoke(Entity);
            });
        }

        protected void SetActiveGroup(GameObject[] group, bool active)
        {
            for (var i = 0; i < group.Length; i++)
                group[i].SetActive(active);
        }
    }
}
