/*
 * Shows why a chapter is locked: a countdown to its unlock time, refreshed once a minute from
 * Update, or a prompt to complete a numbered chapter. SetConstraint fills the label and starts the
 * countdown when one applies.
 */
using System;
using Client.Lobby.QuestCampaign;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Карточка состояния блокировки главы.
    /// </summary>
    public class LockedChapterScreen : MenuViewMonoBehaviour
    {
        [SerializeField] private GameObject constraintNameLabelObj;

        private ITextMeshProUGUIAdapter constraintNameLabel;
        
        /// <summary>
        /// float.MaxValue keeps Update from rewriting the label until a forced update sets the next
        /// refresh time.
        /// </summary>
        private float timerUpdateTime = float.MaxValue;
        private DateTime unlockTime;

        /// <summary>
        /// Задает номер главы и условие для блокировки.
        /// </summary>
        public void SetConstraint(int index, ConfigEntity constraintEntity, DateTime unlockTime)
        {
            this.unlockTime = unlockTime;
            timerUpdateTime = float.MaxValue;
            
            InitLabel();
            
            // A future unlock time takes precedence: the countdown is written at once and the
            // constraint is not shown.
            if (DateTime.Now < unlockTime)
            {
                UpdateUnlockTime(true);
                
                return;
            }

            if (constraintEntity.Type == EntityType.Chapter)
            {
                // The index is shown one-based, so index 2 reads as chapter 3.
                constraintNameLabel.Text = LocalizationManager.GetFormat("completeChapterToUnlock",
                                                                        (index + 1).ToString());
            }
            else
            {
                // Other constraint types show no text.
                constraintNameLabel.Text = string.Empty;
            }
        }

        private void UpdateUnlockTime(bool force)
        {
            if (!force && Time.time < timerUpdateTime)
            {
                return;
            }

            var diff = unlockTime - DateTime.Now;
            
            constraintNameLabel.Text = LocalizationManager.GetFormat("campaignUnlockTime",
                diff.GetLocalizedString());

            // Next refresh is due one minute of game time later.
            timerUpdateTime = Time.time + 60f;
        }

        private void Update()
        {
            UpdateUnlockTime(false);
        }

        private void InitLabel()
        {
            if (constraintNameLabel != null)
            {
                return;
            }
            
            constraintNameLabel = constraintNameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
