/*
 * Campaign card that adds a selection highlight, a marker and a countdown to its entity's unlock
 * time. While that time lies ahead, the card shows its coming-soon objects, is locked and has a
 * grayscale icon. From Update the label is refreshed at most once every 60 seconds. Once the time
 * has passed, these are switched off and refreshing stops.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.Lobby.QuestCampaign;
using System;
using Client.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class CampaignCard : Card
    {
        [SerializeField]
        GameObject unlockTimeLabelObj;
        [SerializeField]
        GameObject[] comingSoonObjects;
        [SerializeField]
        GameObject selectObj;
        [SerializeField]
        GameObject markerObj;

        float timerUpdateTime;
        ITextMeshProUGUIAdapter willBeAvailableLabel;

        public override void SetEntity(Client.Lobby.QuestCampaign.ConfigEntity entity)
        {
            base.SetEntity(entity);
            UpdateUnlockTime(true);
            // The forced refresh has just filled or cleared the label, so a non-empty label means
            // the unlock time is still ahead and the coming-soon state follows it.
            SetComingSoonObjects(!string.IsNullOrEmpty(willBeAvailableLabel.Text));
        }

        public override void SetSelected(bool selected)
        {
            selectObj.gameObject.SetActive(selected);
        }

        public void SetMarker(bool enabled)
        {
            markerObj.SetActive(enabled);
        }

        void InitLabels()
        {
            willBeAvailableLabel = unlockTimeLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        void Update()
        {
            UpdateUnlockTime(false);
        }

        protected override void Awake()
        {
            base.Awake();
            InitLabels();
        }

        /// <summary>
        /// force skips the 60-second throttle; for example, a refresh at Time.time 100 sets the
        /// next one for 160. Setting float.MaxValue stops refreshes until SetEntity forces one
        /// again. The label text is the localized remaining time, compared against the local clock.
        /// </summary>
        void UpdateUnlockTime(bool force)
        {
            if (!force && Time.time < timerUpdateTime)
                return;
            if (unlockTime < DateTime.Now)
            {
                timerUpdateTime = float.MaxValue;
                SetComingSoonObjects(false);
                willBeAvailableLabel.Text = null;
                return;
            }
            willBeAvailableLabel.Text = GetUnlockTimeString();
            timerUpdateTime = Time.time + 60f;
        }

        void SetComingSoonObjects(bool enabled)
        {
            SetActiveGroup(comingSoonObjects, enabled);
            SetLocked(enabled);
            icon.SetGrayscale(enabled);
        }
    }
}
