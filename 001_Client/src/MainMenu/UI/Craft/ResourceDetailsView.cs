/*
 * A popup with details for one resource. It shows the resource icon and amounts, localized name,
 * category, description and need-for texts, and a list of places the resource can be obtained.
 * SetResource fills everything: it resolves label adapters once and rebuilds a pooled list of
 * source entries from the settings. A click on a source entry is passed on through
 * OnToSourceClick, and the close button raises OnCloseClick.
 */
using Client.Lobby.CraftSystem;
using static Client.MonoBehaviours.Settings;
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Craft
{
    class ResourceDetailsView : MenuViewMonoBehaviour
    {
        [SerializeField]
        private CharacterCustomization.ResourceElement resourceItem;
        [SerializeField]
        private GameObject nameLabelObj;
        [SerializeField]
        private GameObject descrShortLabelObj;
        [SerializeField]
        private GameObject descrFullLabelObj;
        [SerializeField]
        private GameObject needForLabelObj;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Layout layoutResSources;
        [SerializeField]
        private ResourceSourceObj prefabResSource;
        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter categoryLabel;
        private ITextMeshProUGUIAdapter descrFullLabel;
        private ITextMeshProUGUIAdapter needForLabel;
        private Client.Collections.UnityObjectsStorage<ResourceSourceObj> sources;

        public event Action<ResourceSourceSettings.Source> OnToSourceClick;
        public event Action OnCloseClick;
        public string ResourceCurrent { get; private set; }


        public override void Show()
        {
            // Coming to the front only when the popup was hidden keeps an open popup's sibling
            // position.
            if (!IsVisible)
                transform.SetAsLastSibling();
            base.Show();
        }

        public void SetResource(string resource, RecipeCategory category, int amount, int req)
        {
            // Stored so callers can tell which resource the open popup shows.
            ResourceCurrent = resource;
            resourceItem.SetResource(resource, amount, req);
            InitLabels();
            // The localization keys are built by prefixing the resource id. For a resource R they
            // are vGoodNameR, vGoodDescrR and vGoodNeedFor-R; only the need-for key has a hyphen.
            // The category key is recipeCategory followed by the enum name.
            nameLabel.Text = LocalizationManager.GetLocalizedValue("vGoodName" + resource);
            categoryLabel.Text = LocalizationManager.GetLocalizedValue("recipeCategory" + category.ToString());
            descrFullLabel.Text = LocalizationManager.GetLocalizedValue("vGoodDescr" + resource);
            needForLabel.Text = LocalizationManager.GetLocalizedValue("vGoodNeedFor-" + resource);

            InitStorage();
            // Each source configured for this resource in the global settings gets one entry.
            var resSources = Client.MonoBehaviours.Settings.Instance.resourcesSourceSettings.GetResourceSources(resource);
            // Extra entries from an earlier resource go back to the pool. Missing entries are
            // taken from the pool or instantiated.
            sources.SetActiveObjectsCount(resSources.Length);
            for (int i = 0; i < resSources.Length; i++)
            {
                sources[i].SetSource(resSources[i]);
            }
            // The layout is rebuilt after filling, so the entries are positioned for the new
            // count.
            layoutResSources.Rebuild();
        }


        private void Awake()
        {
            closeButton.onClick.AddListener(() =>
            {
                if (OnCloseClick != null)
                    OnCloseClick();
            });
        }

        private void InitLabels()
        {
            if (nameLabel != null)
                return;

            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            // The category text goes into the short description label.
            categoryLabel = descrShortLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            descrFullLabel = descrFullLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            needForLabel = needForLabelObj.GetComponent<ITextMeshProUGUIAdapter>();

            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void InitStorage()
        {
            if (sources != null)
                return;
            sources = new Client.Collections.UnityObjectsStorage<ResourceSourceObj>(prefabResSource);
            // Active entries are parented to the layout. Pooled entries move back under this
            // object and are hidden.
            sources.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(layoutResSources.transform, false);
                obj.gameObject.SetActive(true);
            };
            sources.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
            sources.OnObjectInstantiated += (obj) =>
            {
                // The click handler is attached once when an entry is created, not every time the
                // entry is reused from the pool.
                obj.OnClick += (source) =>
                {
                    if (OnToSourceClick != null)
                        OnToSourceClick(source);
                };
            };
        }
    }
}
