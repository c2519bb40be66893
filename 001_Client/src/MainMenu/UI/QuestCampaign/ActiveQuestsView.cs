/*
 * Shows the quest cards that are currently active, taking card objects from a storage that is
 * created on first use. ShowCard adds a card at a spawn point, makes it big and lays out all cards
 * again. HideCard removes a card from the active set, shrinks it toward a target place and turns
 * it off when the shrink ends. Layout goes through a places preparer, and one pending callback in
 * onPlacesUpdated runs once no active card reports an active joint. Card clicks are passed on
 * through OnGetRewardClick and OnAdditionalInfoClick.
 */
using Client.Collections;
using Client.Extensions.GeneralExtensions;
using Client.Lobby.QuestCampaign;
using Client.MainMenu.UI.ComponentLocker;
using Client.UI;
using System;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    class ActiveQuestsView : MonoBehaviour
    {
        /// <summary>
        /// Each read builds a new array of the active cards' entities in storage order, setting up
        /// the storage first so reading before any ShowCard is valid.
        /// </summary>
        public ConfigEntity[] ActiveEntities
        {
            get
            {
                InitStorage();

                var result = new ConfigEntity[questCards.Count];
                for (var i = 0; i < questCards.Count; i++)
                    result[i] = questCards[i].Entity;
                return result;
            }
        }

        public event Action<ConfigEntity> OnGetRewardClick;
        public event Action<ConfigEntity> OnAdditionalInfoClick;

        public void SetConditions(EntityCollection<ConditionEntity> conditions)
        {
            this.conditions = conditions;
        }

        /// <summary>
        /// When a card with the same entity Id is already active, only continueWith runs. Otherwise
        /// the new card gets the entity, the matching quest condition if one exists, and the
        /// chapter background. It then starts big at spawnPoint, and continueWith waits until every
        /// card's joint has finished moving.
        /// </summary>
        public void ShowCard(ConfigEntity entity, string campaignId, string chapterId, Vector3 spawnPoint, Action continueWith = null)
        {
            InitStorage();
            for (var i = 0; i < questCards.Count; i++)
            {
                if (questCards[i].Entity.Id == entity.Id)
                {
                    continueWith?.Invoke();
                    return;
                }
            }

            var card = questCards.AddActiveObject();
            var condition = ConditionEntity.GetCondition(EntityType.Quest, entity.Id, campaignId, chapterId, conditions);
            card.SetEntity(entity);
            if (condition != null)
                card.SetCondition(condition);
            card.SetBackground(chapterId);
            card.transform.position = spawnPoint;
            card.TurnIntoBig();
            UpdatePlaces(continueWith);
        }

        public void HideCard(ConfigEntity cardConfig, Transform targetPlace, Action continueWith = null)
        {
            InitStorage();

            // A result of -1 means no active card has this entity Id, so there is nothing to hide
            // and only continueWith runs.
            var index = GetCardIndex(cardConfig);

            if (index == -1)
            {
                continueWith?.Invoke();
                return;
            }

            // The Unity object bool check treats a missing or destroyed Transform as false, so the
            // card then shrinks toward defaultHidePlace.
            if (!targetPlace)
                targetPlace = defaultHidePlace;

            var card = questCards[index];
            // The card leaves the active set before UpdatePlaces so the remaining cards close the
            // gap; the local reference keeps it available for its shrink animation.
            questCards.MoveObjToPool(index);
            // With no callback passed, onPlacesUpdated is set to null, which replaces any callback
            // still waiting from an earlier ShowCard.
            UpdatePlaces();

            card.SetPlace(targetPlace);
            // The lock lasts only for the shrink; the completion callback unlocks the card,
            // deactivates it and then runs continueWith.
            card.Lock(LockCategory.QuestCampaignAnim);
            card.TurnIntoSmall(() =>
            {
                card.Unlock(LockCategory.QuestCampaignAnim);
                card.gameObject.SetActive(false);
                continueWith?.Invoke();
            });
        }

        /// <summary>
        /// Runs once: later calls return because questCards is set. It throws when no prefab is
        /// assigned. Parenting and activation are attached to the active-add event, while click
        /// forwarding is attached when a card object is instantiated.
        /// </summary>
        private void InitStorage()
        {
            if (questCards != null)
                return;

            if (!questCardPrefab)
                throw new NullReferenceException("questCardPrefab == null!");
            questCards = new UnityObjectsStorage<QuestCard>(questCardPrefab);
            questCards.OnActiveObjectAdded += obj =>
            {
                obj.transform.SetParent(transform, false);
                obj.gameObject.SetActive(true);
            };
            questCards.OnObjectInstantiated += obj =>
            {
                obj.OnClick += configEntity => { OnGetRewardClick(configEntity); };
                obj.OnAdditionalInfoClick += configEntity => { OnAdditionalInfoClick(configEntity); };
            };
        }

        /// <summary>
        /// Sizes the preparer to the active card count and gives card i slot i, with
        /// ProcessCardJointFinished as each card's completion. Calling ProcessCardJointFinished
        /// once directly lets continueWith run at once when no joint is active. For example, with
        /// three moving cards it runs after the last of the three finishes.
        /// </summary>
        private void UpdatePlaces(Action continueWith = null)
        {
            placesPreparer.PlacesCount = questCards.Count;
            for (var i = 0; i < questCards.Count; i++)
                questCards[i].SetPlace(placesPreparer.GetPlace(i), ProcessCardJointFinished);

            onPlacesUpdated = continueWith;
            ProcessCardJointFinished();
        }

        /// <summary>
        /// Returns while no callback is pending or any active card still has a joint running.
        /// Clearing the field after the call makes the callback run only once.
        /// </summary>
        private void ProcessCardJointFinished()
        {
            if (onPlacesUpdated == null)
                return;

            for (var i = 0; i < questCards.Count; i++)
            {
                if (questCards[i].IsJointActive)
                    return;
            }

            onPlacesUpdated();
            onPlacesUpdated = null;
        }

        /// <summary>
        /// Linear search by entity Id over active cards only; returns -1 when none match.
        /// </summary>
        private int GetCardIndex(ConfigEntity config)
        {
            for (var i = 0; i < questCards.Count; i++)
                if (questCards[i].Entity.Id == config.Id)
                    return i;
            return -1;
        }

        [SerializeField]
        LayoutPlacesPreparer placesPreparer;
        [SerializeField]
        QuestCard questCardPrefab;
        [SerializeField]
        Transform defaultHidePlace;

        UnityObjectsStorage<QuestCard> questCards;
        EntityCollection<ConditionEntity> conditions;
        Action onPlacesUpdated;
    }
}
