/*
 * Shows the special offer packs by pairing each product in the purchase manager's "SpecialOffer"
 * category, by index, with prefab objects Offer1 to OfferN. The first Update while visible,
 * connected and authorized asks the lobby once for that category's virtual goods. SetOffers stores
 * the reward of each good and writes its content text. Each Update refreshes the prices and
 * enables a buy button only when its reward is known and the purchase manager is initialized. A
 * click raises OnClickOffer with the product name, 0 and the reward.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Special offer window: the store's special offer packs, each with its price and what it
    /// gives, as the lobby lists them. A click on a pack asks to buy it with what it gives.
    /// </summary>
    class SpecialOfferWindow : MenuView
    {
        /// <summary>
        /// The same key is used for the purchase manager's category and for the lobby request.
        /// </summary>
        private const string category = "SpecialOffer";

        private readonly MainMenuManager mainMenuManager;
        private readonly OfferObject[] offerObjects;
        /// <summary>
        /// Keyed by the lobby good's code, which is matched against the product names.
        /// </summary>
        private readonly Dictionary<string, RewardInfo> offerRewards = new Dictionary<string, RewardInfo>();
        /// <summary>
        /// Set before sending, so the request goes out at most once per window. It is never reset
        /// here.
        /// </summary>
        private bool offersRequested;

        public event Action<string, int, RewardInfo> OnClickOffer;

        public SpecialOfferWindow(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/SpecialOfferWindow")
        {
            this.mainMenuManager = mainMenuManager;

            var products = mainMenuManager.googlePurchaseManager.categories[category];
            offerObjects = new OfferObject[products.Length];
            for (int i = 0; i < products.Length; i++)
            {
                var product = products[i];
                // Prefab names are 1-based, so product 0 uses "Offers/Offer1".
                offerObjects[i] = new OfferObject(Transform.Find("Offers/Offer" + (i + 1)));
                offerObjects[i].buyButton.onClick.AddListener(() =>
                {
                    RewardInfo reward;
                    // Clicks before the lobby has sent this pack's reward do nothing.
                    if (offerRewards.TryGetValue(product.name, out reward))
                        OnClickOffer?.Invoke(product.name, 0, reward);
                });
            }
        }

        public void Update()
        {
            if (!IsVisible)
                return;

            var lobbyNetwork = mainMenuManager.lobbyNetwork;
            if (!offersRequested && lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && lobbyNetwork.IsAuthorized)
            {
                offersRequested = true;
                lobbyNetwork.GetVirtualGoods(category, SetOffers);
            }

            // The category is read again each frame and indexed like offerObjects, so both must
            // keep the same length and order.
            var products = mainMenuManager.googlePurchaseManager.categories[category];
            for (int i = 0; i < offerObjects.Length; i++)
            {
                var product = products[i].product;
                // Products without store data show an empty price.
                offerObjects[i].priceLabel.Text = product != null
                    ? GooglePurchaseManager.GetLocalizedPrice(product.metadata)
                    : string.Empty;
                offerObjects[i].buyButton.interactable = offerRewards.ContainsKey(products[i].name) &&
                                                         mainMenuManager.googlePurchaseManager.IsInitialized;
            }
        }

        private void SetOffers(VirtualGood[] goods)
        {
            var products = mainMenuManager.googlePurchaseManager.categories[category];
            foreach (var good in goods)
            {
                // The reward carries no currencies, and null content becomes an empty array so
                // GetContentText can always loop over it.
                var reward = new RewardInfo
                {
                    reason = good.code,
                    currencies = new RewardInfo.VirtualGood[0],
                    VGoods = good.content ?? new RewardInfo.VirtualGood[0]
                };
                offerRewards[good.code] = reward;

                // A good whose code matches no product is stored but shown nowhere.
                for (int i = 0; i < products.Length; i++)
                {
                    if (products[i].name == good.code)
                        offerObjects[i].contentLabel.Text = GetContentText(reward.VGoods);
                }
            }
        }

        private static string GetContentText(RewardInfo.VirtualGood[] goods)
        {
            var lines = new List<string>();
            foreach (var good in goods)
                lines.Add(LocalizationManager.GetLocalizedValue("vGoodName" + good.name) + " x" + good.quantity);
            // One line per good. An empty list gives an empty string.
            return string.Join("\n", lines);
        }

        private class OfferObject
        {
            public readonly Button buyButton;
            public readonly ITextMeshProUGUIAdapter priceLabel;
            public readonly ITextMeshProUGUIAdapter contentLabel;

            public OfferObject(Transform transform)
            {
                buyButton = transform.Find<Button>("BuyButton");
                priceLabel = transform.Find<ITextMeshProUGUIAdapter>("BuyButton/PriceText");
                contentLabel = transform.Find<ITextMeshProUGUIAdapter>("ContentText");
            }
        }
    }
}
