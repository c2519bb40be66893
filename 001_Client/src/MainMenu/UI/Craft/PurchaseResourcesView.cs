/*
 * A popup that lists the resources a recipe still lacks, their total gold cost and the recipe
 * item. It sizes its background to fit the resource count. SetRecipe fills the view and stores the
 * missing resources and the cost in public properties, so whoever handles OnPurchaseClick can read
 * what to buy. The buy and close buttons only raise events, and Show brings the popup to the
 * front.
 */
using UnityEngine;
using Client.Lobby;
using Client.Lobby.CraftSystem;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Client.UI;

namespace Client.MainMenu.UI.Craft
{
    class PurchaseResourcesView : MenuViewMonoBehaviour
    {
        [SerializeField]
        private RecipeResourcesView resourcesToPurchase;
        [SerializeField]
        private GameObject costLabelObj;
        [SerializeField]
        private RecipeItemObj recipeItem;
        [SerializeField]
        private Button buyButton;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private float minBgWidth;
        [SerializeField]
        private float resourcesPadding;
        [SerializeField]
        private RectTransform resourceTransform;
        [SerializeField]
        private RectTransform bgTransform;
        [SerializeField]
        private GameObject levelLabelObj;
        [SerializeField]
        private GameObject levelLabelRoot;

        private ITextMeshProUGUIAdapter costLabel;
        private ITextMeshProUGUIAdapter levelLabel;

        public event Action OnPurchaseClick;
        public event Action OnCloseClick;
        /// <summary>
        /// Starts as an empty array, so readers get an empty list before SetRecipe has ever run.
        /// </summary>
        public KeyValuePair<string, int>[] ResourcesToPurchase { get; private set; } = new KeyValuePair<string, int>[0];
        public int CostResourcesToPurchase { get; private set; }


        public override void Show()
        {
            // Moving it to last sibling makes it draw above the other children of its parent,
            // using Unity's sibling order. This happens only when it was hidden, so an already
            // open popup keeps its place.
            if (!IsVisible)
                transform.SetAsLastSibling();
            base.Show();
        }

        public void SetRecipe(Recipe recipe, VirtualGoodsInfo vGoods, KeyValuePair<string, int>[] resourcesToPurchase, int goldCost, int skillLevel)
        {
            // Both label adapters are resolved once, on the first call, and cached.
            if (costLabel == null)
            {
                costLabel = costLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
                levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            }

            ResourcesToPurchase = resourcesToPurchase;
            CostResourcesToPurchase = goldCost;
            costLabel.Text = goldCost.ToString();
            levelLabel.Text = skillLevel.ToString();
            // The level label is shown only for Skill recipes.
            levelLabelRoot.SetActive(recipe.Category == RecipeCategory.Skill);
            this.resourcesToPurchase.SetResources(resourcesToPurchase, vGoods);

            // The item shows how many of the recipe's result the player already owns.
            var amount = vGoods.GetVirtualGoodInfo(recipe.Result).possessionAmount;
            recipeItem.SetRecipe(recipe, amount);

            // Width is one resource slot per missing resource plus padding on both sides, and
            // never less than minBgWidth. For example, with padding 20, 3 resources and a slot 100
            // wide, the width is 340.
            var bgWidth = resourcesPadding * 2 + resourcesToPurchase.Length * resourceTransform.rect.width;
            bgTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(bgWidth, minBgWidth));

            if (ResourcesToPurchase == null)
                ResourcesToPurchase = new KeyValuePair<string, int>[0];
        }

        private void Awake()
        {
            InitEvents();
        }

        private void InitEvents()
        {
            // The buttons hold no logic of their own and only forward clicks to subscribers.
            buyButton.onClick.AddListener(() =>
            {
                if (OnPurchaseClick != null)
                    OnPurchaseClick();
            });
            closeButton.onClick.AddListener(() =>
            {
                if (OnCloseClick != null)
                    OnCloseClick();
            });
        }
    }
}
