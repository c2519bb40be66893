/*
 * Lists the local profile's in-progress quests as cards in a scroll layout, rebuilding while
 * visible only when the condition collection's version or instance changes. Each card gets its
 * config entity, looked up by ConfigId, and its condition; clicking a card opens the campaign
 * window for the condition's parent campaign. The layout's first child serves both as the pool's
 * template and as its first pooled card.
 */
using GameClient.UI.MainMenu;
using Client.Collections;
using Client.Lobby.QuestCampaign;
using Client.MainMenu.UI.QuestCampaign;
using Client.UI;
using System.Linq;
using UnityEngine;
using Client;


namespace Client.MainMenu.UI.QuestCampaign
{
    class QuestsPreviewView : MenuView
    {
        private Layout layout;

        private UnityObjectsStorage<QuestCard> objects;

        private MainMenuManager manager;

        /// <summary>
        /// The cached version and collection reference let UpdateConditions skip frames with no
        /// changes.
        /// </summary>
        private int versionQuestConditions = 0;
        private EntityCollection<ConditionEntity> conditions = null;

        public QuestsPreviewView(MainMenuManager manager) : base(manager.canvasTransform, "Prefabs/UI/MainMenu/QuestsPreviewView")
        {
            this.manager = manager;

            var root = Transform;

            this.layout = root.FindChildComponent<Layout>("ScrollView/Layout");

            InitStorage();
        }

        public void Update()
        {
            UpdateConditions();
        }

        private void UpdateConditions()
        {
            // Comparing the reference as well as the version catches a replaced collection that
            // happens to share the old version number.
            if (this.IsVisible == false || (this.manager.lobbyNetwork.LocalProfile.QuestCampaignConditions.Version == this.versionQuestConditions && this.conditions == this.manager.lobbyNetwork.LocalProfile.QuestCampaignConditions))
            {
                return;
            }

            this.conditions = this.manager.lobbyNetwork.LocalProfile.QuestCampaignConditions;
            this.versionQuestConditions = this.conditions.Version;

            // Only quest entities with InProgress status become cards.
            var entities = this.conditions.GetEntities(EntityType.Quest).Where(e => e.Status == EntityStatus.InProgress).ToArray();
            this.objects.SetActiveObjectsCount(entities.Length);
            for (int i = 0; i < entities.Length; i++)
            {
                var e = entities[i];
                var configEntity = this.manager.lobbyNetwork.QuestCampaignConfig.GetEntity(e.ConfigId);
                this.objects[i].SetEntity(configEntity);
                this.objects[i].SetCondition(e);
                // Each card's GameObject is renamed to its config id.
                this.objects[i].name = configEntity.Id;
            }
            this.layout.Rebuild();
        }

        private void InitStorage()
        {
            if (this.objects != null) return;

            // The template is the layout's first child, hidden before the pool is built around it.
            var prefab = this.layout.transform.GetChild(0).GetComponent<QuestCard>();
            prefab.gameObject.SetActive(false);

            this.objects = new UnityObjectsStorage<QuestCard>(prefab);
            this.objects.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(this.layout.transform, false);
                obj.gameObject.SetActive(true);
            };
            this.objects.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(this.Transform, false);
            };

            void onClick(QuestCard obj)
            {
                // Cards without a condition ignore clicks.
                if (obj.Condition == null) return;

                this.manager.ShowQuestCampaignWindow(obj.Condition.ParentCampaignId);
            }

            // The click handler is attached to each new instance as the pool creates it.
            this.objects.OnObjectInstantiated += (obj) =>
            {
                obj.OnClick += (configEntity) =>
                {
                    onClick(obj);
                };
            };

            // The template was not created by the pool, so its click handler is attached here.
            prefab.OnClick += (configEntity) =>
            {
                onClick(prefab);
            };

            // The template goes into the pool so it is reused as a card.
            this.objects.AddObjToPool(prefab);
        }
    }
}
