/*
 * Lays out a campaign's quest icons. Callers hand in the not-started, in-progress and finished
 * quest lists through chained setters, then Build places one pooled QuestSmall per quest onto
 * layout places. With nothing in progress, the larger of the finished and not-started lists fills
 * the center places; otherwise the three groups go to their own places. Each icon moves to its
 * place through a joint, and Build's optional callback runs once no joint is still active.
 * Clicking a locked icon shows an unlock tooltip above it.
 */
using System;
using Client.Collections;
using Client.Lobby.QuestCampaign;
using Client.MainMenu.UI.VIPItems;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class QuestIconsView : MonoBehaviour
    {
        #pragma warning disable 0649

        [SerializeField]
        private LayoutPlacesPreparer placesFinished;

        [SerializeField]
        private LayoutPlacesPreparer placesInProgress;

        [SerializeField]
        private LayoutPlacesPreparer placesNotStarted;

        [SerializeField]
        private LayoutPlacesPreparer placesCenter;

        [SerializeField]
        private QuestSmall smallQuestPrefab;

        [SerializeField]
        private Tooltip tooltip;

        #pragma warning restore 0649
        
        private Action onJointFinished;
        
        private UnityObjectsStorage<QuestSmall> quests;

        private ConfigEntity[] notStarted;
        private ConfigEntity[] finished;
        private ConfigEntity[] inProgress;
        
        public QuestIconsView SetNotStarted(ConfigEntity[] entityes)
        {
            notStarted = entityes;

            return this;
        }

        public QuestIconsView SetInProgress(ConfigEntity[] entities)
        {
            inProgress = entities;

            return this;
        }

        public QuestIconsView SetFinished(ConfigEntity[] entities)
        {
            finished = entities;

            return this;
        }

        /// <summary>
        /// Matches by Id among all icons in the storage; returns null before the first Build or
        /// when no icon has that Id.
        /// </summary>
        public Transform GetEntityPlace(ConfigEntity entity)
        {
            if (quests == null)
            {
                return null;
            }
            
            for (var i = 0; i < quests.Count; i++)
            {
                if (quests[i].Entity.Id == entity.Id)
                {
                    return quests[i].transform;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Only the first icon with the matching Id is switched to in-progress; nothing happens
        /// before the first Build.
        /// </summary>
        public void SetEntityInProgress(ConfigEntity entity)
        {
            if (quests == null)
            {
                return;
            }
            
            for (var i = 0; i < quests.Count; i++)
            {
                if (quests[i].Entity.Id == entity.Id)
                {
                    quests[i].SetEntity(entity, isInProgress: true);
                    return;
                }
            }
        }

        /// <summary>
        /// All three lists must be set first, or a NullReferenceException is thrown; empty arrays
        /// are allowed.
        /// </summary>
        public void Build(Action continueWith = null)
        {
            InitStorage();

            if (notStarted == null)
            {
                throw new NullReferenceException("Not started quests doesn't set!");
            }
            if (finished == null)
            {
                throw new NullReferenceException("finished quests doesn't set!");
            }
            if (inProgress == null)
            {
                throw new NullReferenceException("InProgress quests doesn't set!");
            }

            if (inProgress.Length == 0)
            {
                BuildAllCenter();
            }
            else
            {
                BuildInProgress();
            }

            // The callback is stored only after every SetPlace call, so joint callbacks raised
            // during placement find it null and return. The direct call right after this catches
            // the case where all joints have already finished.
            onJointFinished = continueWith;
            OnJointFinished();
        }

        private void BuildAllCenter()
        {
            // Ties go to the finished list. Example: 3 not-started and 5 finished quests show the
            // 5 finished quests, all marked finished; 4 and 4 also show the finished list.
            var entities = notStarted.Length > finished.Length ? notStarted : finished;

            placesCenter.PlacesCount = entities.Length;
            quests.SetActiveObjectsCount(entities.Length);

            var areFinished = entities == finished;

            for (var i = 0; i < entities.Length; i++)
            {
                SetPlace(quests[i], placesCenter.GetPlace(i));
                quests[i].SetEntity(entities[i], isFinished: areFinished, isNotStarted: !areFinished);
            }
        }

        private void BuildInProgress()
        {
            placesNotStarted.PlacesCount = notStarted.Length;
            placesInProgress.PlacesCount = inProgress.Length;
            placesFinished.PlacesCount = finished.Length;

            // Icons are filled in one index run: finished first, then in progress, then not
            // started. With 2, 1 and 3 quests, they take indices 0-1, 2 and 3-5.
            quests.SetActiveObjectsCount(notStarted.Length + inProgress.Length + finished.Length);

            var offset = 0;
            
            // finished
            for (var i = 0; i < finished.Length; i++)
            {
                SetPlace(quests[offset], placesFinished.GetPlace(i));
                quests[offset].SetEntity(finished[i], isFinished: true);
                offset++;
            }

            //inProgress
            for (var i = 0; i < inProgress.Length; i++)
            {
                SetPlace(quests[offset], placesInProgress.GetPlace(i));
                quests[offset].SetEntity(inProgress[i], isInProgress: true);
                offset++;
            }
            
            //not started
            for (var i = 0; i < notStarted.Length; i++)
            {
                SetPlace(quests[offset], placesNotStarted.GetPlace(i));
                quests[offset].SetEntity(notStarted[i], isNotStarted: true);
                offset++;
            }
        }

        private void InitStorage()
        {
            if (quests != null)
            {
                return;
            }

            // Unity's overloaded bool check also catches a destroyed prefab reference, not only
            // null.
            if (!smallQuestPrefab)
            {
                throw new NullReferenceException("SmallQuestPrefab is missing!");
            }
            
            quests = new UnityObjectsStorage<QuestSmall>(smallQuestPrefab);
            
            // Icons taken from the pool are parented under this view and shown; icons returned to
            // the pool are hidden and kept under this view.
            quests.OnActiveObjectAdded += obj =>
            {
                obj.transform.SetParent(transform, false);
                obj.gameObject.SetActive(true);
            };

            quests.OnPlacedIntoPool += obj =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };

            quests.OnObjectInstantiated += obj =>
            {
                // Unlocked icons ignore clicks. For a locked one, only the tooltip's x is moved to
                // the icon, keeping its height.
                obj.OnClick += () =>
                {
                    if (!obj.IsLocked)
                    {
                        return;
                    }

                    var pos = tooltip.transform.position;
                    pos.x = obj.transform.position.x;
                    tooltip.transform.position = pos;
                    var desc = LocalizationManager.GetLocalizedValue("QuestUnlockTooltip");
                    tooltip.Show(desc);
                };
            };
            
        }

        private void SetPlace(PositionJoinable card, Transform place)
        {
            card.SetPlace(place, OnJointFinished);
        }

        private void OnJointFinished()
        {
            // Returns at once when no callback is waiting, so joint callbacks arriving after the
            // callback ran do nothing.
            if (onJointFinished == null)
            {
                return;
            }

            for (var i = 0; i < quests.Count; i++)
            {
                if (quests[i].IsJointActive)
                {
                    return;
                }
            }
            
            onJointFinished?.Invoke();
            // Cleared after invoking so the callback runs only once per Build.
            onJointFinished = null;
        }

        private void OnDisable()
        {
            // Hides any open tooltip when the view is disabled.
            tooltip.Hide();
        }
    }
}
