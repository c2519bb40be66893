/*
 * Main-menu quest window that links the campaign list with the chapter view. It receives config
 * and conditions, passes them to both views and re-raises the chapter view's click events.
 * Selecting a campaign, from code or from the campaign view's event, looks up its config and shows
 * its chapter. Applying new conditions to the chapter view can be deferred until the window has
 * fully faded in or out, which Update polls for.
 */
using System;
using Client.Lobby.QuestCampaign;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Окно квестов для главного меню. Объединяет все области квестов в один контейнер.
    /// </summary>
    public class QuestCampaignWindow : MenuViewMonoBehaviour
    {
        [SerializeField] private CampaignView campaignView;
        [SerializeField] private ChapterView chapterView;
        [SerializeField] private CanvasGroup canvasGroup;

        private EntityCollection<ConfigEntity> config;
        /// <summary>
        /// At most one of the two deferral flags is set; SetConditions sets them and the Update
        /// checks clear them.
        /// </summary>
        private bool applyOnBecameVisible;
        private bool applyOnBecameInvisible;
        
        public string SelectedCampaign => campaignView.SelectedCampaignId;
        public string SelectedChapter => chapterView.CurrentChapterId;
        public EntityCollection<ConditionEntity> Conditions { get; private set; }

        public bool IsAnyMarkerEnabled => campaignView.IsAnyMarkerEnabled;

        /// <summary>
        /// The first call only records the number, since the field starts at -1; a later different
        /// number hides the chapter view and clears the campaign selection, and the same number
        /// again does nothing.
        /// </summary>
        public void SetSessionNum(int sessionNum)
        {
            if (this.sessionNum == sessionNum)
            {
                return;
            }
            
            if (this.sessionNum == -1)
            {
                this.sessionNum = sessionNum;
                
                return;
            }
            
            this.sessionNum = sessionNum;

            chapterView.Hide();
            campaignView.UnselectCampaign();
        }

        /// <summary>
        /// Конфигурации для квестов глав и глав. 
        /// </summary>
        public void SetConfig(EntityCollection<ConfigEntity> config)
        {
            // Compared by reference; a null argument throws only when a config is already set,
            // because null against null returns here first.
            if (this.config == config)
            {
                return;
            }

            this.config = config ?? throw new NullReferenceException("Config == null!");

            chapterView.SetConfig(config);

            // Conditions received earlier are reapplied with the new config.
            if (Conditions != null)
            {
                ApplyConditions();
            }
        }

        /// <summary>
        /// -1 means no session number has been recorded yet.
        /// </summary>
        private int sessionNum = -1;

        /// <summary>
        /// Условия квестов глав и глав.
        /// </summary>
        public void SetConditions(EntityCollection<ConditionEntity> conditions,
                                     bool applyOnBecameVisible = false, bool applyOnBecameInvisible = false)
        {
            // Compared by reference, so passing the same collection again is ignored, as is null.
            if (conditions == Conditions || conditions == null)
            {
                return;
            }

            Conditions = conditions;

            // Visible wins if both flags are passed; passing neither keeps any deferral already
            // pending.
            if (applyOnBecameVisible)
            {
                this.applyOnBecameVisible = true;
                this.applyOnBecameInvisible = false;
            }
            else if (applyOnBecameInvisible)
            {
                this.applyOnBecameInvisible = true;
                this.applyOnBecameVisible = false;
            }
            
            // Runs even when deferred; the deferral holds back only chapterView.ApplyConditions.
            ApplyConditions();
        }

        public override void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Выбор кампании для отображения.
        /// </summary>
        public void SetSelectedCampaign(string campaignId)
        {
            // Also the handler for the campaign view's selection event.
            var config = this.config.GetEntity(campaignId);

            // An unknown id hides the chapter view and clears the selection instead of showing a
            // chapter.
            if (config == null)
            {
                chapterView.Hide();
                campaignView.UnselectCampaign();

                Debug.LogWarning("Invalid campaign config selected!");

                return;
            }
            
            campaignView.SetSelectedCampaign(campaignId);
            chapterView.SetCampaign(config);
            chapterView.Show();
        }

        private void Awake()
        {
            InitDependencies();
        }

        private void InitDependencies()
        {
            campaignView.OnCampaignSelected += SetSelectedCampaign;
            
            chapterView.OnStartChapterClick += () =>
            {
                OnStartChapterClick?.Invoke();
            };

            chapterView.OnFinishChapterClick += () =>
            {
                OnFinishChapterClick?.Invoke();
            };

            chapterView.OnFinishQuestClick += (questConfig) =>
            {
                OnFinishQuestClick?.Invoke(questConfig);
            };
        }

        private void ApplyConditions()
        {
            // The chapter view gets conditions first, since its SetCampaign and ApplyConditions
            // throw without them.
            chapterView.SetConditions(Conditions);
            
            if (config != null)
            {
                campaignView.SetConfig(config, Conditions);
                
                var campaignCondition = ConditionEntity.GetCondition(EntityType.Campaign, 
                                                                     campaignView.SelectedCampaignId,
                                                                     null, null, Conditions);
                
                // A finished campaign is closed: the chapter view hides and the selection is
                // cleared.
                if(campaignCondition != null && campaignCondition.Status == EntityStatus.Finished)
                {
                    chapterView.Hide();
                    campaignView.UnselectCampaign();

                    return;
                }

                // A campaign selected while no chapter is shown is now opened through
                // SetSelectedCampaign.
                if (string.IsNullOrEmpty(chapterView.CurrentChapterId) &&
                    !string.IsNullOrEmpty(campaignView.SelectedCampaignId))
                {
                    SetSelectedCampaign(campaignView.SelectedCampaignId);
                }

                // Without a pending deferral the chapter view applies status changes at once.
                if (!applyOnBecameVisible && !applyOnBecameInvisible &&
                    !string.IsNullOrEmpty(campaignView.SelectedCampaignId))
                {
                    chapterView.ApplyConditions();
                }
            }
        }
        
        private void Update()
        {
            UpdateApplyOnVisible();

            UpdateApplyOnInvisible();
        }

        private void UpdateApplyOnVisible()
        {
            // Waits until the window is visible and both its own and the chapter view's canvas
            // groups are exactly opaque, then applies once and clears the flag.
            if (!applyOnBecameVisible || !IsVisible || canvasGroup.alpha != 1f || chapterView.Alpha != 1f)
            {
                return;
            }
            
            chapterView.ApplyConditions();
            
            applyOnBecameVisible = false;
        }

        private void UpdateApplyOnInvisible()
        {
            // Proceeds once the flag is set, the window is not visible and either canvas group's
            // alpha is 0, since && binds before ||.
            if (!applyOnBecameInvisible || IsVisible || canvasGroup.alpha != 0f && chapterView.Alpha != 0f)
            {
                return;
            }
            
            chapterView.ApplyConditions();

            applyOnBecameInvisible = false;
        }

        public event Action OnStartChapterClick;

        public event Action OnFinishChapterClick;

        public event Action<ConfigEntity> OnFinishQuestClick;
    }
}
