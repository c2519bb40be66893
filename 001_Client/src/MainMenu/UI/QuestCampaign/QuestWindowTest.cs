/*
 * Drives a QuestCampaignWindow with hand-built data and a timed, locally built response. Start
 * gives the window a fixed config of two campaigns, three chapters and ten quests plus an initial
 * set of conditions, then listens for the start-chapter click. The click locks the LobbyRequest
 * category and calls OpenChapterRequest. That method only stores the callback and a due time, and
 * Update fires the callback about three seconds later with a prepared response. On success the
 * window receives a second condition set in which chapter 2 is open and three of its quests are in
 * progress.
 */
using System;
using Client.Lobby.QuestCampaign;
using Client.MainMenu.UI.ComponentLocker;
using Client.Network.Responses.Lobby;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class QuestWindowTest : MonoBehaviour
    {
        /// <summary>
        /// As a public field it is serialized, and it must be assigned before Start runs.
        /// </summary>
        public QuestCampaignWindow window;


        /// <summary>
        /// Holds one pending callback; a new request overwrites any earlier one.
        /// </summary>
        private Action<QuestCampaignEntityResponse> openChapterRequestCallback;
        /// <summary>
        /// A value of -1 means no response is pending; any other value is the Time.time after which
        /// Update delivers the response.
        /// </summary>
        private float openChapterRespTime = -1;


        /// <summary>
        /// Localization is initialised before Start builds the window. The handler logs the locked
        /// categories whenever they change, for example when the chapter request locks and later
        /// unlocks LobbyRequest.
        /// </summary>
        void Awake()
        {
            LocalizationManager.Init();
            LockerObservable.OnCategoriesChanged += ()=>
            {
                Debug.Log("Categories changed: " + LockerObservable.GetLockedCategoryes());
            };
        }

        /// <summary>
        /// The config describes the campaign, chapter and quest structure, and the conditions give
        /// each entity's status; both come from the builders below.
        /// </summary>
        void Start()
        {
            var conditions = GetConditions();
            var cfg = GetConfig();

            window.SetConfig(cfg);
            window.SetConditions(conditions);
            window.Show();
            window.OnStartChapterClick += Window_OnStartChapterClick;
        }

        void Window_OnStartChapterClick()
        {
            // The selection is read at click time and captured by the lambda below, so the log
            // names the chapter that was requested even if the selection changes during the wait.
            var chapterName = window.SelectedChapter;
            var campaignName = window.SelectedCampaign;

            // A fresh object acts as the lock owner, so the matching Unlock in the callback
            // releases exactly this request's lock.
            var lockObj = new object();
            // LobbyRequest stays locked until the callback runs, which is about three seconds
            // given the delay set in OpenChapterRequest.
            LockerObservable.Lock(lockObj, LockCategory.LobbyRequest);
            OpenChapterRequest(chapterName, campaignName, (resp) =>
            {
                // Logged when the response arrives, before the unlock.
                Debug.Log("Open chapter request. Campaign: " + campaignName + ", chapter: " + chapterName);
                LockerObservable.Unlock(lockObj, LockCategory.LobbyRequest);
                // The condition set is rebuilt here rather than read from resp.questConditions,
                // though both come from the same builder.
                if (!resp.HasError) window.SetConditions(GetChapterOpenedResponseConditions());
            });
        }

        /// <summary>
        /// Builds the static tree. Each ConfigEntity lists its children's ids, going from campaign
        /// to chapters to quests, and quests have no children. All three chapters list the same ten
        /// quest ids, so each quest config is shared and is told apart by its parent ids in the
        /// conditions.
        /// </summary>
        EntityCollection<ConfigEntity> GetConfig()
        {
            var config = new EntityCollection<ConfigEntity>();

            // starterCampaign sets no UnlockConstraints, which leaves that property at its
            // default.
            config.AddEntity(new ConfigEntity()
            {
                Id = "starterCampaign",
                Type = EntityType.Campaign,
                ChildEntities = new string[] { "starterCampaignChapter1", "starterCampaignChapter2", "starterCampaignChapter3" }
            });
            // season2Campaign has no ChildEntities. Its ReachTime constraint is two minutes after
            // GetConfig runs, because DateTime.Now is read when the config is built.
            config.AddEntity(new ConfigEntity()
            {
                Id = "season2Campaign",
                Type = EntityType.Campaign,
                UnlockConstraints = new[] {new UnlockConstraint() {
                    constraintType = UnlockConstraintType.ReachTime,
                    constraintObj = new TimeConstraintObj(){ UnlockTime = DateTime.Now + TimeSpan.FromMinutes(2) }
                } }
            });

            // Chapters carry an empty constraint array, not null.
            config.AddEntity(new ConfigEntity()
            {
                Id = "starterCampaignChapter1",
                Type = EntityType.Chapter,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[] { "quest1", "quest2", "quest3", "quest4", "quest5", "quest6", "quest7", "quest8", "quest9", "quest10" }
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "starterCampaignChapter2",
                Type = EntityType.Chapter,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[] { "quest1", "quest2", "quest3", "quest4", "quest5", "quest6", "quest7", "quest8", "quest9", "quest10" }
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "starterCampaignChapter3",
                Type = EntityType.Chapter,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[] { "quest1", "quest2", "quest3", "quest4", "quest5", "quest6", "quest7", "quest8", "quest9", "quest10" }
            });

            // The quest entries are identical except for their Id.
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest1",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest2",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest3",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest4",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest5",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest6",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest7",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest8",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest9",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            config.AddEntity(new ConfigEntity()
            {
                Id = "quest10",
                Type = EntityType.Quest,
                UnlockConstraints = new UnlockConstraint[0],
                ChildEntities = new string[0]
            });
            return config;
        }

        /// <summary>
        /// Initial progress: the starter campaign and its chapter 1 are in progress, quests 1 to 3
        /// of chapter 1 are finished, and quests 4 and 5 are in progress. Chapters 2 and 3, quests
        /// 6 to 10 and season2Campaign get no condition entry.
        /// </summary>
        EntityCollection<ConditionEntity> GetConditions()
        {
            var c = new EntityCollection<ConditionEntity>();

            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "starterCampaign",
                Id = ConditionEntity.CreateId(EntityType.Quest, "starterCampaign", null, null),
                ParentCampaignId = null,
                ParentChapterId = null,
                Status = EntityStatus.InProgress,
                Type = EntityType.Campaign
            });

            // Chapter ids are built from the parent campaign with a null chapter; the quest ids
            // below pass both parents.
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "starterCampaignChapter1",
                Id = ConditionEntity.CreateId(EntityType.Chapter, "starterCampaignChapter1", "starterCampaign", null),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = null,
                Status = EntityStatus.InProgress,
                Type = EntityType.Chapter
            });

            // Quests of first chapter
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest1",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest1", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.Finished,
                Type = EntityType.Quest
            });
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest2",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest2", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.Finished,
                Type = EntityType.Quest
            });
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest3",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest3", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.Finished,
                Type = EntityType.Quest
            });
            // Quest 4 is the first quest in progress, following three finished ones.
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest4",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest4", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest5",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest5", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });

            return c;
        }


        /// <summary>
        /// Nothing is sent. The method logs, stores the callback and schedules the response three
        /// seconds of game time from now, and Update delivers it later.
        /// </summary>
        void OpenChapterRequest(string chapterName, string campaignName, Action<QuestCampaignEntityResponse> callback)
        {
            Debug.Log("Send open chapter request. Chapter: " + chapterName + ", campaign: " + campaignName);
            openChapterRequestCallback = callback;
            // Time.time is game time, so the wait scales with Time.timeScale. For example, a click
            // at Time.time 10 sets the due time to 13, and the first frame with Time.time above 13
            // delivers the response.
            openChapterRespTime = Time.time + 3;
        }

        /// <summary>
        /// Polls every frame. Once the due time passes, it invokes the callback once and resets the
        /// due time to -1. The callback reference is kept, but the -1 check stops it from firing
        /// again.
        /// </summary>
        void Update()
        {
            // The exact float comparison with -1 holds because -1 is only ever assigned, never
            // computed.
            if (openChapterRespTime != -1 && Time.time > openChapterRespTime && openChapterRequestCallback != null)
            {
                // Only questConditions is filled in on this response.
                var resp = new QuestCampaignEntityResponse();

                resp.questConditions = GetChapterOpenedResponseConditions();
                // The callback unlocks the category and may refresh the window, all within this
                // Update call.
                openChapterRequestCallback(resp);
                openChapterRespTime = -1;
            }
        }

        /// <summary>
        /// State after chapter 2 opens: the same as the initial set plus an in-progress chapter 2
        /// whose quests 1 to 3 are in progress. Quest entries share ConfigIds across chapters and
        /// differ only in their parent chapter, and therefore in their created Id.
        /// </summary>
        EntityCollection<ConditionEntity> GetChapterOpenedResponseConditions()
        {
            var c = new EntityCollection<ConditionEntity>();

            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "starterCampaign",
                Id = ConditionEntity.CreateId(EntityType.Quest, "starterCampaign", null, null),
                ParentCampaignId = null,
                ParentChapterId = null,
                Status = EntityStatus.InProgress,
                Type = EntityType.Campaign
            });

            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "starterCampaignChapter1",
                Id = ConditionEntity.CreateId(EntityType.Chapter, "starterCampaignChapter1", "starterCampaign", null),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = null,
                Status = EntityStatus.InProgress,
                Type = EntityType.Chapter
            });
            // This entry is new relative to the initial conditions: chapter 2 is now in progress.
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "starterCampaignChapter2",
                Id = ConditionEntity.CreateId(EntityType.Chapter, "starterCampaignChapter2", "starterCampaign", null),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = null,
                Status = EntityStatus.InProgress,
                Type = EntityType.Chapter
            });


            // Quests of first chapter
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest1",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest1", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.Finished,
                Type = EntityType.Quest
            });
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest2",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest2", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.Finished,
                Type = EntityType.Quest
            });
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest3",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest3", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.Finished,
                Type = EntityType.Quest
            });
            // The chapter 1 entries match the initial set, so the response leaves chapter 1's
            // progress unchanged.
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest4",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest4", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest5",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest5", "starterCampaign", "starterCampaignChapter1"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter1",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });

            // Quests of second chapter
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest1",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest1", "starterCampaign", "starterCampaignChapter2"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter2",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });
            // This entry has the same ConfigId as chapter 1's quest2, but its chapter-2 parent
            // makes its Id different.
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest2",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest2", "starterCampaign", "starterCampaignChapter2"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter2",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });
            // Chapter 2 gets entries for only three quests; quests 4 to 10 have no condition.
            c.AddEntity(new ConditionEntity()
            {
                ConfigId = "quest3",
                Id = ConditionEntity.CreateId(EntityType.Quest, "quest3", "starterCampaign", "starterCampaignChapter2"),
                ParentCampaignId = "starterCampaign",
                ParentChapterId = "starterCampaignChapter2",
                Status = EntityStatus.InProgress,
                Type = EntityType.Quest
            });

            // Chapter 3 still has no entry.
            return c;
        }

    }
}
