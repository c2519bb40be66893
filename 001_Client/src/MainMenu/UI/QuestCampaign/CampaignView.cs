/*
 * Shows one card per campaign whose condition is missing or NotStarted, in a big layout while
 * nothing is selected and a small layout once a campaign is selected. The selected Id is static,
 * so it is shared by all instances, and Awake switches to the small layout when one is already
 * set. SetConfig rebuilds the cards and their markers, where a marker flags a campaign with work
 * that can be finished or a chapter that can be started. A card click only raises
 * OnCampaignSelected; the selection itself is applied by SetSelectedCampaign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Collections;
using Client.Extensions.GeneralExtensions;
using Client.Lobby.QuestCampaign;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class CampaignView : MonoBehaviour
    {
        [SerializeField]
        LayoutPlacesPreparer bigPlacesPreparer;
        [SerializeField]
        LayoutPlacesPreparer smallPlacesPreparer;
        [SerializeField]
        CampaignCard campaignCardPrefab;
        [SerializeField]
        Graphic selectStoryGraphic;

        UnityObjectsStorage<CampaignCard> cards;
        LayoutPlacesPreparer activePlaces;

        static string selectedCampaignId;

        public event Action<string> OnCampaignSelected;

        /// <summary>
        /// The layout mode is stored only as which preparer activePlaces points to, compared by
        /// reference.
        /// </summary>
        bool IsBig => ReferenceEquals(activePlaces, bigPlacesPreparer);
        public string SelectedCampaignId => selectedCampaignId;
        public bool IsAnyMarkerEnabled { get; private set; }

        /// <summary>
        /// Both preparers are sized to the same count, so switching between big and small layouts
        /// later finds a slot for every card. Each card is set to the shape of the current layout
        /// and shows its selection state before the cards move to their places.
        /// </summary>
        public void SetConfig(EntityCollection<ConfigEntity> config, EntityCollection<ConditionEntity> conditions)
        {
            if (cards == null)
                Init();

            var availableCampaigns = config.GetEntities(EntityType.Campaign);
            var campaignsToShow = new List<ConfigEntity>();
            foreach (var campaign in availableCampaigns)
            {
                var campaignCondition = ConditionEntity.GetCondition(EntityType.Campaign, campaign.Id, null, null, conditions);
                // A campaign with no condition yet is shown like a NotStarted one.
                if (campaignCondition == null || campaignCondition.Status == EntityStatus.NotStarted)
                    campaignsToShow.Add(campaign);
            }

            var markedCampaignIds = GetMarkedCampaignNames(config, conditions);
            // Callers can read this flag to learn whether any shown or unshown NotStarted campaign
            // earned a marker.
            IsAnyMarkerEnabled = markedCampaignIds.Length != 0;

            bigPlacesPreparer.PlacesCount = campaignsToShow.Count;
            smallPlacesPreparer.PlacesCount = campaignsToShow.Count;
            cards.SetActiveObjectsCount(campaignsToShow.Count);
            for (var i = 0; i < campaignsToShow.Count; i++)
            {
                cards[i].SetEntity(campaignsToShow[i]);
                cards[i].SetMarker(markedCampaignIds.Contains(campaignsToShow[i].Id));
                if (IsBig)
                    cards[i].TurnIntoBig();
                else
                    cards[i].TurnIntoSmall();
                cards[i].SetSelected(string.Equals(selectedCampaignId, campaignsToShow[i].Id));
            }
            ApplyPlaces();
        }

        public void UnselectCampaign()
        {
            selectedCampaignId = null;
            TurnIntoBig();
        }

        /// <summary>
        /// Cards whose Entity is null are left unselected instead of being compared, and setting a
        /// selection always switches to the small layout.
        /// </summary>
        public void SetSelectedCampaign(string campaignId)
        {
            selectedCampaignId = campaignId;

            for (var i = 0; i < cards.Count; i++)
                cards[i].SetSelected(cards[i].Entity != null && cards[i].Entity.Id.Equals(campaignId));

            TurnIntoSmall();
        }

        void TurnIntoBig()
        {
            if (cards == null)
                Init();

            for (var i = 0; i < cards.Count; i++)
                cards[i].TurnIntoBig();

            // The select-story graphic fades in over 0.25 seconds for the big layout and fades out
            // the same way in TurnIntoSmall.
            selectStoryGraphic.CrossFadeAlpha(1, 0.25f, false);
            activePlaces = bigPlacesPreparer;
            ApplyPlaces();
        }

        void TurnIntoSmall()
        {
            if (cards == null)
                Init();

            for (var i = 0; i < cards.Count; i++)
                cards[i].TurnIntoSmall();

            selectStoryGraphic.CrossFadeAlpha(0, 0.25f, false);
            activePlaces = smallPlacesPreparer;
            ApplyPlaces();
        }

        /// <summary>
        /// Pooled cards are turned off but stay parented under this view. The click handler ignores
        /// cards with no entity and clicks on the campaign that is already selected.
        /// </summary>
        void InitStorage()
        {
            cards = new UnityObjectsStorage<CampaignCard>(campaignCardPrefab);

            cards.OnActiveObjectAdded += obj =>
            {
                obj.transform.SetParent(transform, false);
                obj.gameObject.SetActive(true);
            };

            cards.OnObjectInstantiated += obj =>
            {
                obj.OnClick += config =>
                {
                    if (config == null)
                        return;
                    if (selectedCampaignId == config.Id)
                        return;
                    OnCampaignSelected?.Invoke(config.Id);
                };
            };
            
            cards.OnPlacedIntoPool += obj =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
        }

        /// <summary>
        /// Card i takes slot i of the current preparer, which relies on the preparer counts set in
        /// SetConfig matching the card count.
        /// </summary>
        void ApplyPlaces()
        {
            for (var i = 0; i < cards.Count; i++)
                cards[i].SetPlace(activePlaces[i]);
        }

        /// <summary>
        /// activePlaces serves as the set-up flag: the first call picks the big layout and creates
        /// the storage.
        /// </summary>
        void Init()
        {
            if (activePlaces != null)
                return;
            activePlaces = bigPlacesPreparer;
            InitStorage();
        }

        void Awake()
        {
            Init();
            if (!string.IsNullOrEmpty(SelectedCampaignId))
                TurnIntoSmall();
        }

        /// <summary>
        /// Returns config Ids, not names. The first pass marks NotStarted campaigns that own a
        /// finishable chapter or quest, as reported by CanFinishEntitiesDefiner and matched by
        /// ParentCampaignId. The second pass marks other NotStarted campaigns that have an unlocked
        /// chapter with no condition or a NotStarted one. The break keeps each Id to one entry.
        /// </summary>
        string[] GetMarkedCampaignNames(EntityCollection<ConfigEntity> config, EntityCollection<ConditionEntity> conditions)
        {
            var markedCampaignIds = new List<string>();

            var definer = new CanFinishEntitiesDefiner();
            var finishableEntities = definer.GetCanFinishEntities(config, conditions);

            var availableCampaignConditions = conditions.GetEntities(EntityType.Campaign);
            var finishableChapters = finishableEntities.GetEntities(EntityType.Chapter);
            var finishableTasks = finishableEntities.GetEntities(EntityType.Quest);

            foreach (var campaignCond in availableCampaignConditions)
            {
                if (campaignCond.Status != EntityStatus.NotStarted)
                    continue;

                var campaignHasFinishableChapters = finishableChapters.Any(cond => cond.ParentCampaignId == campaignCond.ConfigId);
                var campaignHasFinishableTasks = finishableTasks.Any(cond => cond.ParentCampaignId == campaignCond.ConfigId);

                if (campaignHasFinishableChapters || campaignHasFinishableTasks)
                    markedCampaignIds.Add(campaignCond.ConfigId);
            }

            foreach (var campaignCond in availableCampaignConditions)
            {
                if (campaignCond.Status != EntityStatus.NotStarted || markedCampaignIds.Contains(campaignCond.ConfigId))
                    continue;

                var campaignConfig = config.GetEntity(campaignCond.ConfigId);
                if (campaignConfig?.ChildEntities == null)
                    continue;
                foreach (var childId in campaignConfig.ChildEntities)
                {
                    var child = config.GetEntity(childId);
                    if (child == null || child.Type != EntityType.Chapter)
                        continue;
                    if (child.GetIsLocked(campaignCond.Id, null, conditions, config, out var _, out var _, out var _))
                        continue;

                    var condition = ConditionEntity.GetCondition(child.Type, child.Id, campaignCond.ConfigId, null, conditions);
                    if (condition != null && condition.Status != EntityStatus.NotStarted)
                        continue;
                    markedCampaignIds.Add(campaignConfig.Id);
                    break;
                }
            }

            return markedCampaignIds.ToArray();
        }
    }
}
