/*
 * Fills an extra info panel for a quest: a localized name and description keyed by the quest id,
 * plus one icon for each sprite found in a Resources folder named after the quest. Icons are
 * pooled by UnityObjectsStorage, which parents active ones under the horizontal layout and moves
 * pooled ones back under this screen, hidden. GetHasAdditionalInfo lets callers check that such
 * sprites exist before opening the screen.
 */
using Client.Collections;
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class QuestAdditionalIcon : MonoBehaviour
    {
        [SerializeField] private GameClient.UI.MainMenu.DownloadableIcon icon = null;

        public void SetSprite(Sprite sprite)
        {
            this.icon.SetSprite(sprite);
        }
    }

    public class QuestAdditionalScreen : MenuViewMonoBehaviour
    {
        [SerializeField] private GameObject questNameLabelObj;
        [SerializeField] private GameObject questDescrLabelObj;
        [SerializeField] private HorizontalLayout additionalIconsLayout;
        [SerializeField] private QuestAdditionalIcon additionalIconPrefab;
        [SerializeField] private Button closeButton;

        private ITextMeshProUGUIAdapter questNameLabel;
        private ITextMeshProUGUIAdapter questDescrLabel;

        UnityObjectsStorage<QuestAdditionalIcon> icons;

        private const string additionalIconsPath = "UI/QuestCampaign/AdditionalQuestIcons/";
        /// <summary>
        /// Loads every sprite under the quest's folder only to test that at least one exists.
        /// </summary>
        public static bool GetHasAdditionalInfo(string questId)
        {
            var sprites = Resources.LoadAll<Sprite>(additionalIconsPath + questId);

            if(sprites == null || sprites.Length == 0)
            {
                return false;
            }

            return true;
        }

        public void SetQuest(string questId)
        {
            InitLabels();
            // Localization keys are the quest id with "Name" or "AdditionalDescr" appended.
            questNameLabel.Text = LocalizationManager.GetLocalizedValue(questId + "Name");
            questDescrLabel.Text = LocalizationManager.GetLocalizedValue(questId + "AdditionalDescr");

            var sprites = Resources.LoadAll<Sprite>(additionalIconsPath + questId);

            // Only a null result returns early; an empty array sets zero active icons.
            if (sprites == null)
            {
                return;
            }

            InitStorage();
            // After the icon count changes, the layout is rebuilt and moved back to its start
            // position before the sprites are assigned.
            icons.SetActiveObjectsCount(sprites.Length);
            additionalIconsLayout.Rebuild();
            additionalIconsLayout.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            for (int i = 0; i < sprites.Length; i++)
            {
                icons[i].SetSprite(sprites[i]);
            }
        }

        private void InitLabels()
        {
            if (this.questNameLabel != null) return;

            questNameLabel = questNameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            questDescrLabel = questDescrLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        void InitStorage()
        {
            // The pool is created once, on first use.
            if (icons != null) return;

            if (additionalIconPrefab == null)
            {
                // A missing prefab fails here, before a pool is built around it.
                throw new NullReferenceException("Additional icon prefab == null!");
            }

            icons = new UnityObjectsStorage<QuestAdditionalIcon>(additionalIconPrefab);
            icons.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(additionalIconsLayout.transform, false);
                obj.gameObject.SetActive(true);
            };
            icons.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
        }

        private void Start()
        {
            // The close button hides the screen.
            closeButton.onClick.AddListener(Hide);
        }
    }
}
