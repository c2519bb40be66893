/*
 * Quest card showing a quest's description, reward and progress toward its event goals, with a
 * claim button once the goals are met. SetEntity fills text and reward from the quest config, and
 * SetCondition supplies the event counts recorded when the quest started; progress is measured
 * from those counts using GameEventManager data. For a single-event quest, Update recomputes
 * progress whenever the manager's version changes. The card also raises OnAdditionalInfoClick and
 * can lock and unlock categories through ComponentLocker.
 */
using System;
using Client.Lobby;
using Client.Lobby.QuestCampaign;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Карточка квеста отображает информацию о задании, награде и состоянии квеста.
    /// </summary>
    public class QuestCard : Card
    {
        [SerializeField] private GameObject descriptionTextObj;
        [SerializeField] private RewardView rewardView;
        [SerializeField] private Transform doneRewardParent;
        [SerializeField] private Transform inProgressRewardParent;
        
        [SerializeField] private Slider progressSlider;
        [SerializeField] private GameObject progressLabelObj;
        [SerializeField] private GameObject descrLabelObj;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Button additionalInfoButton;
        [SerializeField] private bool dontDisableButton;
        [SerializeField] private GameObject readyMarker;

        private ITextMeshProUGUIAdapter progressLabel;
        private ITextMeshProUGUIAdapter descrLabel;

        /// <summary>
        /// Event counts captured when the quest started, taken from the condition; null until
        /// SetCondition runs.
        /// </summary>
        private EventCondition[] eventConditions;
        /// <summary>
        /// Manager version last used for progress; -1 stops Update from recomputing.
        /// </summary>
        private int gameEventDataVersion = -1;

        /// <summary>
        /// Set when progress cannot be computed; it hides the slider, the claim button and the
        /// reward.
        /// </summary>
        private bool progressSliderError;
        
        const string backgroundPath = "UI/QuestCampaign/QuestBackgrounds/";

        public ConditionEntity Condition { get; private set; }

        public override void SetEntity(ConfigEntity entity)
        {
            base.SetEntity(entity);
            
            SetReward(entity.RewardInfo);
            
            InitLabels(); 
            
            // Only the first event condition is described: key eventName_description formatted
            // with its amount.
            if(entity.EventConditions != null && entity.EventConditions.Length != 0)
            {
                descrLabel.Text = LocalizationManager.GetFormat($"{entity.EventConditions[0].eventName}_description",
                                                                entity.EventConditions[0].amount);
            }
            else
            {
                descrLabel.Text = string.Empty;
            }

            // Cleared so start counts from a previous condition are not used until SetCondition
            // runs again.
            eventConditions = null;

            additionalInfoButton.gameObject.SetActive(QuestAdditionalScreen.GetHasAdditionalInfo(entity.Id));
        }

        public void SetCondition(ConditionEntity condition)
        {
            Condition = condition;

            eventConditions = condition.StartEventConditions;
            
            // The start counts are stored even without an entity, but progress needs the entity's
            // goals.
            if(Entity == null)
            {
                return;
            }
            
            SetProgressSlider(eventConditions);

            SetReadinessStatus();
        }

        public void SetBackground(string chapterId)
        {
            backgroundImage.sprite = Resources.Load<Sprite>(backgroundPath + chapterId);
        }

        private void SetReward(RewardInfo reward)
        {
            rewardView.SetRewardInfo(reward);
            rewardView.Rebuild();
        }

        private void SetProgressSlider(EventCondition[] conditions)
        {
            // Reset first; only the single-event branch sets a version for Update to poll.
            gameEventDataVersion = -1;
            
            InitLabels();
            
            // Missing start counts or goals, or a different number of each, give a full 0..1
            // slider and leave the label unchanged.
            if (conditions == null || Entity.EventConditions == null || Entity.EventConditions.Length == 0 ||
                conditions.Length != Entity.EventConditions.Length)
            {
                progressSliderError = true;
                progressSlider.minValue = 0;
                progressSlider.maxValue = 1;
                progressSlider.value = 1;
                
                return;
            }

            progressSliderError = false;

            // One event: the slider runs from the start count to start plus goal and shows the
            // current count. Example: start 5 and goal 3 give 5..8; a current count of 7 reads
            // 2/3, while 10 is clamped by the slider to 8 and reads 3/3.
            if (Entity.EventConditions.Length == 1)
            {
                var name = Entity.EventConditions[0].eventName;

                for (var i = 0; i < conditions.Length; i++)
                {
                    if (conditions[i].eventName != name) continue;
                    
                    progressSlider.minValue = conditions[i].amount;

                    break;
                }
                
                progressSlider.maxValue = progressSlider.minValue + Entity.EventConditions[0].amount;
                progressSlider.value = progressSlider.minValue;
                
                if (Main.GameEventManager.TryGetDataByName(name, out var gameEvent))
                {
                    progressSlider.value = gameEvent.count;
                }
                
                gameEventDataVersion = Main.GameEventManager.Version;
            }
            else if(Entity.EventConditions.Length > 1)
            {
                // Several events: the slider counts goals met, each met when its current count
                // minus its start count reaches its amount. Example: goals 3 and 2 with gains of 4
                // and 1 read 1/2. This branch leaves the version at -1, so Update does not
                // recompute it.
                progressSlider.maxValue = Entity.EventConditions.Length;
                progressSlider.minValue = 0;
                progressSlider.value = 0;

                for (var i = 0; i < Entity.EventConditions.Length; i++)
                {
                    var condition = Entity.EventConditions[i];
                    
                    for (var j = 0; j < conditions.Length; j++)
                    {
                        var condition2 = conditions[j];
                        
                        if(condition.eventName != condition2.eventName) continue;

                        // A missing manager or missing event data counts that goal as not met.
                        if (Main.GameEventManager == null ||
                            !Main.GameEventManager.TryGetDataByName(condition.eventName, out var gameEvent) ||
                            gameEvent.count - condition2.amount < condition.amount)
                        {
                            break;
                        }

                        progressSlider.value++;
                        
                        break;
                    }
                }
            }
            
            // Progress is shown relative to the start: value minus min over max minus min.
            progressLabel.Text = $"{progressSlider.value - progressSlider.minValue}/" +
                                 $"{progressSlider.maxValue - progressSlider.minValue}";
        }

        private void SetReadinessStatus()
        {
            // The error case also counts as ready, since its slider is set full; the error flag
            // then keeps the button, slider and reward hidden.
            var isReady = progressSlider.value == progressSlider.maxValue;

            var place = isReady ? doneRewardParent : inProgressRewardParent;
            
            // Reparented without keeping its world position, then moved onto the new parent's
            // position.
            rewardView.transform.SetParent(place, false);
            rewardView.transform.position = place.transform.position;

            // With dontDisableButton set, the claim button's state is left as it is.
            if (!dontDisableButton)
            {
                button.gameObject.SetActive(isReady && !progressSliderError);
            }
            
            progressSlider.gameObject.SetActive(!isReady && !progressSliderError);
            rewardView.gameObject.SetActive(rewardView.ItemsCount != 0 && !progressSliderError);

            // The ready marker is optional.
            if (readyMarker)
            {
                readyMarker.SetActive(isReady);
            }
        }

        private void InitLabels()
        {
            // Both labels are fetched together, keyed on progressLabel, so whichever of SetEntity
            // or SetProgressSlider runs first gets them.
            if (progressLabel != null)
            {
                return;
            }
            
            progressLabel = progressLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            descrLabel = descrLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        protected override void Awake()
        {
            base.Awake();

            additionalInfoButton.onClick.AddListener(() =>
            {
                OnAdditionalInfoClick?.Invoke(Entity);
            });
        }

        private void Update()
        {
            UpdateGameEventsVer();
        }
        
        private void UpdateGameEventsVer()
        {
            // Recomputes only while a version is tracked and the manager reports a different one.
            if (gameEventDataVersion == -1 || Main.GameEventManager.Version == gameEventDataVersion)
            {
                return;
            }
            
            SetProgressSlider(eventConditions);

            SetReadinessStatus();
        }
        
        public event Action<ConfigEntity> OnAdditionalInfoClick;

        /// <summary>
        /// Locks the components observing the category for as long as this card holds it.
        /// </summary>
        public void Lock(ComponentLocker.LockCategory category)
        {
            ComponentLocker.LockerObservable.Lock(this, category);
        }

        /// <summary>
        /// Releases the lock this card took on the category.
        /// </summary>
        public void Unlock(ComponentLocker.LockCategory category)
        {
            ComponentLocker.LockerObservable.Unlock(this, category);
        }
    }
}
