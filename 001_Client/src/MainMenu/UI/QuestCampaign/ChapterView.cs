/*
 * Shows one chapter of the selected quest campaign: a row of quest icons, cards for the quests in
 * progress, one of a start, finish or locked screen, and arrows to move between chapters. The
 * owner must call SetConfig and SetConditions before SetCampaign, and SetCampaign before
 * ApplyConditions, or these throw. FillEntities sorts the current chapter's quests into
 * not-started, in-progress and finished lists from the shared conditions, and the other methods
 * read those lists to rebuild icons, show or hide cards and pick the screen. ApplyConditions
 * compares the old lists with fresh conditions so it can animate quests whose status changed, then
 * refills the lists. Clicks on the child screens and cards are re-raised as this view's own
 * events.
 */
using System;
using System.Collections.Generic;
using Client.Lobby.QuestCampaign;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Задает поведение карточки текущей главы квеста (контейнера для квестов).
    /// </summary>
    public class ChapterView : MenuViewMonoBehaviour
    {
        /// <summary>
        /// Icon row holding every quest of the chapter; it also supplies each quest's place, the
        /// point cards are shown from and sent back to.
        /// </summary>
        [SerializeField] private QuestIconsView smallQuestsView;
        [SerializeField] private GameObject chapterNameLabelObj;
        [SerializeField] private StartChapterScreen startChapterScreen;
        [SerializeField] private ActiveQuestsView activeQuestsView;
        [SerializeField] private FinishChapterScreen finishChapterScreen;
        [SerializeField] private LockedChapterScreen lockedChapterScreen;
        [SerializeField] private SwitchChapterButton prevButton;
        [SerializeField] private SwitchChapterButton nextButton;
        [SerializeField] private QuestAdditionalScreen questAdditionalScreen;
        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// Filled only by FillEntities for the current chapter. ApplyConditions reads the previous
        /// contents before refilling them, to find which quests changed status.
        /// </summary>
        private List<ConfigEntity> notStarted = new List<ConfigEntity>();
        private List<ConfigEntity> inProgress = new List<ConfigEntity>();
        private List<ConfigEntity> finished = new List<ConfigEntity>();
        /// <summary>
        /// Kept at the same index as the matching quest in inProgress.
        /// </summary>
        private List<ConditionEntity> inProgressConditions = new List<ConditionEntity>(); 
        
        private ITextMeshProUGUIAdapter chapterNameLabel;

        /// <summary>
        /// Set only by SetCampaign; chapterIndex indexes its ChildEntities.
        /// </summary>
        private ConfigEntity campaignConfig;
        private int chapterIndex;
        private EntityCollection<ConfigEntity> config;
        private EntityCollection<ConditionEntity> conditions;

        /// <summary>
        /// Id текущей главы для отображения.
        /// </summary>
        public string CurrentChapterId => campaignConfig == null || chapterIndex >= campaignConfig.ChildEntities.Length ? 
            null : campaignConfig.ChildEntities[chapterIndex];

        /// <summary>
        /// Read by the window, which waits for this view's fade to end before applying deferred
        /// conditions.
        /// </summary>
        public float Alpha => canvasGroup.alpha;

        /// <summary>
        /// Конфигурация текущей главы.
        /// </summary>
        private ConfigEntity ChapterConfig
        {
            // Looks up the chapter id at chapterIndex in the config collection; unlike
            // CurrentChapterId it has no null or range check, so a campaign must be set.
            get
            {
                string chapter = campaignConfig.ChildEntities[chapterIndex];
                return config.GetEntity(chapter);
            }
        }
        
        /// <summary>
        /// Задает конфигурации для квестов глав и глав.
        /// </summary>
        public void SetConfig(EntityCollection<ConfigEntity> config)
        {
            this.config = config;
        }
        
        /// <summary>
        /// Задает условия квестов глав и глав.
        /// </summary>
        public void SetConditions(EntityCollection<ConditionEntity> conditions)
        {
            this.conditions = conditions;

            activeQuestsView.SetConditions(conditions);
        }

        /// <summary>
        /// Применяет сформированные ранее условия.
        /// </summary>
        public void ApplyConditions(Action onRegrouped = null)
        {
            if (conditions == null)
            {
                throw new NullReferenceException("Conditions doesn't set");
            }
            
            if (config == null)
            {
                throw new NullReferenceException("Config doesn't set");
            }
            
            if(campaignConfig == null)
            {
                throw new NullReferenceException("Campaign doesn't set");
            }

            // Return altered lists
            Func<List<ConfigEntity>, EntityStatus, List<ConfigEntity>> getQuests = 
                (oldList, requiredStatus) =>
            {
                var ret = new List<ConfigEntity>();

                for (var i = 0; i < oldList.Count; i++)
                {
                    // Quests without a condition, or whose condition has any other status, are
                    // left out, so the result holds only the quests that reached requiredStatus.
                    var condition = ConditionEntity.GetCondition(EntityType.Quest, oldList[i].Id,
                                                                    campaignConfig.Id, CurrentChapterId, conditions);

                    if(condition == null || condition.Status != requiredStatus)
                    {
                        continue;
                    }
                        
                    ret.Add(config.GetEntity(condition.ConfigId));
                }

                return ret;
            };
            
            // Example: with notStarted holding Q1 and Q2 and Q2 now InProgress, newInProgress is
            // just Q2; newFinished likewise holds the in-progress quests that are now Finished.
            var newInProgress = getQuests(notStarted, EntityStatus.InProgress);
            var newFinished = getQuests(inProgress, EntityStatus.Finished);
            
            for (var i = 0; i < newInProgress.Count; i++)
            {
                var config = newInProgress[i];
                // Marks the icon as in progress, then shows the quest's card starting from its
                // icon's position.
                smallQuestsView.SetEntityInProgress(config);
                var place = smallQuestsView.GetEntityPlace(config);
                activeQuestsView.ShowCard(config, campaignConfig.Id, campaignConfig.ChildEntities[chapterIndex], 
                    place.position, null);
            }

            for (int i = 0; i < newFinished.Count; i++)
            {
                var config = newFinished[i];
                var place = smallQuestsView.GetEntityPlace(config);
                // A newly finished quest sends its card back to its icon's place.
                activeQuestsView.HideCard(config, place, null);
            }
            
            // The lists are refilled only after the transitions above, because those were computed
            // from the old contents.
            FillEntities();

            if (inProgress.Count == 0)
            {
                // With nothing left in progress, SetCampaign re-picks the first unfinished
                // chapter; if that is the chapter already shown, SetCampaign returns early and
                // nothing is rebuilt here.
                SetCampaign(campaignConfig);
                
                return;
            }
            
            // onRegrouped is handed to the icon row's Build, then the screen is chosen from the
            // new lists.
            RebuildSmallQuests(onRegrouped);

            SetScreen();
        }

        /// <summary>
        /// Выбирает текущую главу отображения.
        /// </summary>
        public void SetCampaign(ConfigEntity campaignConfig)
        {
            if (config == null)
            {
                throw new NullReferenceException("Set config first!");
            }
            
            if (conditions == null)
            {
                throw new NullReferenceException("Set conditions first!");
            }

            if (campaignConfig == null)
            {
                throw new NullReferenceException("Campaign config == null");
            }

            // A campaign without chapters leaves campaignConfig and the current view unchanged.
            if (campaignConfig.ChildEntities.Length == 0)
            {
                return;
            }

            // Defaults to the first chapter; if every chapter is finished, the first is still shown.
            var chapterIndex = 0;
            var chapters = campaignConfig.ChildEntities;

            // Picks the first chapter not finished: in progress, NotStarted or with no condition.
            for (int i = 0; i < chapters.Length; i++)
            {
                var id = ConditionEntity.CreateId(EntityType.Chapter, chapters[i],
                                                                      campaignConfig.Id, null);
                
                var condition = conditions.GetEntity(id);

                if(condition == null || condition.Status == EntityStatus.NotStarted || condition.Status == EntityStatus.InProgress)
                {
                    chapterIndex = i;
                    
                    break;
                }
            }

            // The same campaign at the same chapter keeps the current view, with nothing refilled
            // or rebuilt. Example: chapters A, B and C, with A finished and B without a condition,
            // give index 1; if index 1 of this campaign is already shown, the call stops here.
            if (this.campaignConfig != null && 
                this.campaignConfig.Id.Equals(campaignConfig.Id) &&
                this.chapterIndex == chapterIndex)
            {
                return;
            }

            // Stored before SetChapterIndex, which reads it.
            this.campaignConfig = campaignConfig;

            SetChapterIndex(chapterIndex);
        }

        /// <summary>
        /// Also sends active quest cards back to their icons and closes the extra quest info
        /// screen.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            HideActiveQuests();
            questAdditionalScreen.Hide();
        }

        private void SetChapterIndex(int index)
        {
            // Fetched here as well, so the label exists even when this runs before Awake.
            InitLabels();
            
            // Clamped so the arrows cannot move past either end: with three chapters, index 3
            // becomes 2 and -1 becomes 0.
            chapterIndex = Mathf.Clamp(index, 0, campaignConfig.ChildEntities.Length - 1);
            
            var chapter = campaignConfig.ChildEntities[chapterIndex];
            // The localization key is the chapter id followed by Name.
            chapterNameLabel.Text = LocalizationManager.GetLocalizedValue($"{chapter}Name");
            
            var chapterConfig = config.GetEntity(chapter);

            // Without a chapter config only the name label and the arrows change; the lists, cards
            // and screens keep their previous state.
            if (chapterConfig == null)
            {
                SetSwitchButtons();
                
                Debug.Log($"Set locked view");
                
                return;
            }
            
            FillEntities();

            // Cards of the previous chapter are hidden first; icons, new cards and the screen are
            // set once the last hide finishes, or at once if no card was shown.
            HideActiveQuests(() =>
            {
                RebuildSmallQuests();
                ShowActiveQuests();
                SetScreen();
            });
            
            // The start screen is hidden when some quest is in progress and not every quest of the
            // chapter is finished.
            if (inProgress.Count != 0 && finished.Count != chapterConfig.ChildEntities.Length) 
            {
                startChapterScreen.Hide();
            }

            if (notStarted.Count == campaignConfig.ChildEntities.Length)
            {
                ShowStartScreen();
            }

            // Run last, since the arrows depend on whether the start or finish screen is visible.
            SetSwitchButtons();
        }

        /// <summary>
        /// Rebuilds the three lists for CurrentChapterId. If the chapter has no condition of its
        /// own, every quest with a config counts as not started. Otherwise each quest is sorted by
        /// its own condition: none means not started, InProgress and Finished go to their lists,
        /// and any other status puts the quest in no list. Quest ids without a config are skipped
        /// in both cases.
        /// </summary>
        private void FillEntities()
        {
            notStarted.Clear();
            finished.Clear();
            inProgress.Clear();
            inProgressConditions.Clear();
            
            var chapterConfig = config.GetEntity(CurrentChapterId);
            var campaignId = campaignConfig.Id;
            // The chapter condition id uses the campaign id and a null parent, the same form
            // SetCampaign uses.
            var chapterId = ConditionEntity.CreateId(EntityType.Chapter, chapterConfig.Id, campaignId, null);

            var campaignCondition = conditions.GetEntity(chapterId);

            var quests = chapterConfig.ChildEntities;

            if (campaignCondition == null)
            {
                for (var i = 0; i < quests.Length; i++)
                {
                    var conf = config.GetEntity(quests[i]);
                    
                    if(conf == null) continue;

                    notStarted.Add(conf);
                }

                return;
            }

            for (var i = 0; i < quests.Length; i++)
            {
                var conf = config.GetEntity(quests[i]);
                
                if(conf == null) continue;
                
                // Quest condition ids combine the quest's type and id with both the campaign and
                // the chapter.
                var questId = ConditionEntity.CreateId(conf.Type, quests[i], campaignId, chapterConfig.Id);
            
                var condition = conditions.GetEntity(questId);

                if (condition == null)
                {
                    notStarted.Add(conf);
                    
                    continue;
                }
                
                switch (condition.Status)
                {
                    case EntityStatus.InProgress: 
                        inProgress.Add(conf);
                        inProgressConditions.Add(condition);
                        break;
                    case EntityStatus.Finished: 
                        finished.Add(conf);
                        break;
                    default :
                        continue;
                }
            }
        }

        private void Awake()
        {
            InitLabels();
            InitEvents();
        }

        private void InitLabels()
        {
            if (chapterNameLabel != null)
            {
                return;
            }

            chapterNameLabel = chapterNameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        /// <summary>
        /// Start, finish and reward clicks are forwarded upward; an info click opens the extra
        /// screen only for an entity with an id; the arrows move by one chapter through
        /// SetChapterIndex, which clamps the index.
        /// </summary>
        private void InitEvents()
        {
            startChapterScreen.OnStartClicked += () =>
            {
                OnStartChapterClick?.Invoke();
            };

            finishChapterScreen.OnFinishClick += () =>
            {
                OnFinishChapterClick?.Invoke();
            };

            activeQuestsView.OnGetRewardClick += (entity) =>
            {
                OnFinishQuestClick?.Invoke(entity);
            };

            activeQuestsView.OnAdditionalInfoClick += (entity) =>
            {
                if (entity == null || entity.Id == null)
                {
                    return;
                }
                
                questAdditionalScreen.SetQuest(entity.Id);
                
                questAdditionalScreen.Show();
            };
            
            nextButton.OnClick += () =>
            {
                SetChapterIndex(chapterIndex + 1);
            };

            prevButton.OnClick += () =>
            {
                SetChapterIndex(chapterIndex - 1);
            };
        }

        /// <summary>
        /// Sends every active card back to its icon; continueWith goes only to the last card's
        /// HideCard, so it is passed once. Example: with three cards, the first two hide without a
        /// callback and the third carries it. With no cards it runs at once.
        /// </summary>
        private void HideActiveQuests(Action continueWith = null)
        {
            var entities = activeQuestsView.ActiveEntities;

            if (entities.Length == 0)
            {
                continueWith?.Invoke();
                
                return;
            }

            for (var i = 0; i < entities.Length; i++)
            {
                var card = entities[i];
                var place = smallQuestsView.GetEntityPlace(card);

                if (i != entities.Length - 1)
                {
                    activeQuestsView.HideCard(card, place);
                    continue;
                }
                
                activeQuestsView.HideCard(card, place, continueWith);
            }
        }

        /// <summary>
        /// Shows a card for each in-progress quest, starting at its icon's position.
        /// </summary>
        private void ShowActiveQuests()
        {
            for (var i = 0; i < inProgress.Count; i++)
            {
                var place = smallQuestsView.GetEntityPlace(inProgress[i]);
                
                activeQuestsView.ShowCard(inProgress[i], campaignConfig.Id, campaignConfig.ChildEntities[chapterIndex], 
                                          place.transform.position);
            }
        }

        private void RebuildSmallQuests(Action continueWith = null)
        {
            // Passes array copies of the lists to the icon row; Build receives continueWith.
            smallQuestsView.SetFinished(finished.ToArray())
                           .SetInProgress(inProgress.ToArray())
                           .SetNotStarted(notStarted.ToArray())
                           .Build(continueWith);
        }

        /// <summary>
        /// Both arrows hide while the start or finish screen is visible. Otherwise next shows if
        /// any later chapter has no condition or is NotStarted, and previous shows if any earlier
        /// chapter has no condition or is NotStarted; chapters that are InProgress or Finished are
        /// passed over in both scans.
        /// </summary>
        private void SetSwitchButtons()
        {
            var hasVisibleCards = startChapterScreen.IsVisible || finishChapterScreen.IsVisible;
            
            if (hasVisibleCards)
            {
                prevButton.SetActive(false);
                nextButton.SetActive(false);

                return;
            }
            
            var hasNext = false;
            
            for (var i = chapterIndex + 1; i < campaignConfig.ChildEntities.Length; i++)
            {
                var condition = ConditionEntity.GetCondition(EntityType.Chapter,
                                                             campaignConfig.ChildEntities[i],
                                                             campaignConfig.Id, null, conditions);
                
                if (condition == null || condition.Status == EntityStatus.NotStarted)
                {
                    hasNext = true;
                    
                    break;
                }
            }
            
            nextButton.SetActive(hasNext);

            var hasPrev = false;
            
            for (var i = chapterIndex - 1; i > -1; i--)
            {
                var condition = ConditionEntity.GetCondition(EntityType.Chapter,
                                                             campaignConfig.ChildEntities[i],
                                                             campaignConfig.Id, null, conditions);

                if (condition != null && condition.Status != EntityStatus.NotStarted)
                {
                    continue;
                }
                
                hasPrev = true;
                    
                break;
            }

            prevButton.SetActive(hasPrev);
        }

        private void ShowStartScreen()
        {
            finishChapterScreen.Hide();
            lockedChapterScreen.Hide();
            startChapterScreen.Show();

            // Called here so the arrows hide as soon as the start screen is shown.
            SetSwitchButtons();
        }

        private void ShowFinishScreen()
        {
            // Uses the current chapter's reward info.
            finishChapterScreen.SetRewardInfo(ChapterConfig.RewardInfo);
            finishChapterScreen.Show();
            startChapterScreen.Hide();
            lockedChapterScreen.Hide();
        }

        /// <summary>
        /// Picks one screen in order: locked if GetIsLocked reports so, start if no quest is in
        /// progress or finished, finish if some quest is finished and none are in progress or not
        /// started, otherwise none. Example: two finished quests and one not started hide all three
        /// screens.
        /// </summary>
        private void SetScreen()
        {
            // The lock check also yields the constraint index, entity and unlock time that the
            // locked screen displays.
            if (ChapterConfig.GetIsLocked(campaignConfig.Id, ChapterConfig.Id, conditions, config, 
                                          out var index, out var constraintEntity, out var unlockTime))
            {
                finishChapterScreen.Hide();
                startChapterScreen.Hide();
                lockedChapterScreen.SetConstraint(index, constraintEntity, unlockTime);
                lockedChapterScreen.Show();
            }
            else if (inProgress.Count == 0 && finished.Count == 0)
            {
                ShowStartScreen();
            }
            else if (finished.Count != 0 && inProgress.Count == 0 && notStarted.Count == 0)
            {
                ShowFinishScreen();
            }
            else
            {
                lockedChapterScreen.Hide();
                startChapterScreen.Hide();
                finishChapterScreen.Hide();
            }
            
            SetSwitchButtons();
        }

        /// <summary>
        /// Raised from the start screen, the finish screen and the quest cards' reward button.
        /// </summary>
        public event Action OnStartChapterClick;
        public event Action OnFinishChapterClick;
        public event Action<ConfigEntity> OnFinishQuestClick;
    }
}
