using System;
using System.Collections.Generic;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// Shows quest and achievement progress one pop-up at a time. Events queue up and the next one
    /// is shown only after the current animation ends.
    /// </summary>
    internal class QuestsProgressView
    {
        private readonly HUDView hud;
        private readonly Message message;
        private readonly Queue<QuestsProgressManager.QuestProgressData> queueToShow;

        internal QuestsProgressView(HUDView hud)
        {
            queueToShow = new Queue<QuestsProgressManager.QuestProgressData>();
            
            // The check comes after the queue is built and before hud.canvas is touched.
            if (hud == null) { throw new ArgumentException("GameManager == null!"); }
            
            Transform goMessage = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/QuestProgressViewMessage"), hud.canvas.transform, false);
            
            this.message = new Message(goMessage);
            this.hud = hud;
            // The subscription is never removed, so the progress manager keeps this view alive for
            // as long as it lives.
            this.hud.gameManager.QuestProgressManager.OnQuestProgress += queueToShow.Enqueue;
        }

        public bool IsQueueEmpty { get { return queueToShow.Count == 0; } }
        
        internal void Update()
        {
            UpdateQueue();
            // In the editor the Q key replays the last pop-up without taking anything from the queue.
            if (Application.isEditor && Input.GetKeyDown(KeyCode.Q))
            {
                message.PlayShowAnim();
            }
        }

        private void UpdateQueue()
        {
            // The queue is polled every frame. A new item waits while the animation plays, so a
            // burst of events shows in order instead of overwriting one another.
            if (queueToShow.Count == 0 || message.IsPlaying) { return; }
            
            message.SetData(queueToShow.Dequeue());
            message.PlayShowAnim();
        }
        
        private class Message
        {
            Animation anim;
            GameObject completedObjsRoot;
            GameObject inProgressObjsRoot;

            ITextMeshProUGUIAdapter nameLabel;
            ITextMeshProUGUIAdapter progressLabel;
            ITextMeshProUGUIAdapter progressLabelCompleted;
            ITextMeshProUGUIAdapter descrLabel;
            Slider progressSlider;
            Image icon;
            Image achievementTierIcon;
            Image achievementGroupIcon;

            public bool IsPlaying { get { return anim.isPlaying; } }

            public Message(Transform root)
            {
                anim = root.GetComponent<Animation>();
                
                completedObjsRoot = root.Find("ContentRoot/CompletedObjsRoot").gameObject;
                inProgressObjsRoot = root.Find("ContentRoot/InProgressObjsRoot").gameObject;
                
                nameLabel = root.FindChildComponent<ITextMeshProUGUIAdapter>("ContentRoot/NameText");
                descrLabel = root.FindChildComponent<ITextMeshProUGUIAdapter>("ContentRoot/DescrText");
                
                progressSlider = inProgressObjsRoot.FindChildComponent<Slider>("ProgressSlider");
                progressLabel = progressSlider.transform.FindChildComponent<ITextMeshProUGUIAdapter>("ProgressText");
                
                progressLabelCompleted = completedObjsRoot.transform.FindChildComponent<ITextMeshProUGUIAdapter>("ProgressSlider/ProgressText");

                icon = root.FindChildComponent<Image>("ContentRoot/Icon");
                achievementTierIcon = root.FindChildComponent<Image>("ContentRoot/AchievementTierIcon");
                achievementGroupIcon = achievementTierIcon.transform.GetChild(0).GetComponent<Image>();
            }

            public void SetData(QuestsProgressManager.QuestProgressData data)
            {
                // This is an exact float comparison, so a progress value that only comes close to
                // 1 is treated as still in progress.
                var completed = data.Progress == 1f;
                var isAchievement = data.Type == QuestsProgressManager.DataType.Achievement;
                
                completedObjsRoot.SetActive(completed);
                inProgressObjsRoot.SetActive(!completed);
                
                icon.gameObject.SetActive(data.Type == QuestsProgressManager.DataType.QuestCampaign);
                achievementTierIcon.gameObject.SetActive(isAchievement);
                achievementGroupIcon.gameObject.SetActive(isAchievement);

                progressSlider.value = data.Progress;

                // Daily quests and single-event quests show raw counts such as "3/5". Multi-event
                // quests show a whole percentage, truncated, so 0.999 displays as "99%".
                if (data.EventsCount == 1 || data.Type == QuestsProgressManager.DataType.DailyQuest)
                {
                    progressLabel.Text = $"{data.FirstEventCount}/{data.FirstEventTargetAmount}";                
                }
                else
                {
                    progressLabel.Text = ((int)(data.Progress * 100)) + "%";
                }

                // The completed layout reuses the same text so both roots agree whichever one is
                // active.
                progressLabelCompleted.Text = progressLabel.Text;
                
                switch (data.Type)
                {
                    case QuestsProgressManager.DataType.QuestCampaign:
                        icon.sprite = Resources.Load<Sprite>("UI/QuestCampaign/" + data.QuestName);
                        nameLabel.Text = LocalizationManager.GetLocalizedValue(data.QuestName + "Name");
                        descrLabel.Text = LocalizationManager.GetFormat( data.FirstGameEventName + "_description", data.FirstEventTargetAmount);
                        break;
                    
                    case QuestsProgressManager.DataType.DailyQuest:
                        nameLabel.Text = LocalizationManager.GetLocalizedValue(data.QuestName);
                        descrLabel.Text = LocalizationManager.GetFormat(data.QuestName + "_description", data.FirstEventTargetAmount);
                        break;
                    
                    case QuestsProgressManager.DataType.Achievement:
                        achievementGroupIcon.sprite = Resources.Load<Sprite>("UI/MainMenu/Achievements/Content/" + data.QuestName);
                        achievementTierIcon.sprite = Resources.Load<Sprite>("UI/MainMenu/Achievements/Tiers/Tier" + data.AchievementTier);
                        
                        nameLabel.Text = $"{LocalizationManager.GetLocalizedValue("achievement_" + data.QuestName)} {data.AchievementTier.ToRomanString()}";

                        if (data.EventsCount > 1)
                        {
                            descrLabel.Text = LocalizationManager.GetLocalizedValue(data.QuestName + "_description");
                        }
                        else
                        {
                            // An empty string fills the format slot so a target number does not
                            // appear in the achievement description.
                            descrLabel.Text = LocalizationManager.GetFormat(data.FirstGameEventName + "_description", string.Empty);
                        }

                        break;
                }

            }

            public void PlayShowAnim()
            {
                // Rewinding to 0 before Play restarts the clip even if it is already running.
                anim[anim.clip.name].time = 0;
                anim.Play();
            }
        }
    }
}
