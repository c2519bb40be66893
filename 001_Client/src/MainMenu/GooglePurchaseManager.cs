/*
 * Sets up the Unity IAP store with a fixed catalog of product ids, grouped by category, and runs
 * real-money purchases for the menu. The constructor builds the catalog and starts store
 * initialization; once the store reports back, OnInitialized keeps the controller and links each
 * catalog entry to its store Product. BuyProduct allows only one purchase at a time, tracked by
 * purchaseCallback. ProcessPurchase parses the signed receipt and sends it to the lobby server
 * along with the stored compensation. Only after the server answers without error is the purchase
 * confirmed, the caller told, and analytics and a profile refresh sent. GetLocalizedPrice formats
 * store prices for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game;
using Client.Network.Responses.Lobby;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace Client.MainMenu
{
    /// <summary>
    /// Класс для инициализации системы покупок в Google Play
    /// </summary>
    internal class GooglePurchaseManager : IStoreListener
    {
        internal class GoogleProduct
        {
            internal string name;
            /// <summary>
            /// Filled by OnInitialized; null before then, or if the store has no product with this
            /// id.
            /// </summary>
            internal Product product;
        }

        internal const string BattlePassProductName = "battle_pass_season_1";
        
        IStoreController storeController;
        IExtensionProvider storeExtensionProvider;
        private readonly MainMenuManager mainMenuManager;
        /// <summary>
        /// Category name to product list; the catalog registered with the store and filled with
        /// Product objects after initialization.
        /// </summary>
        internal readonly Dictionary<string, GoogleProduct[]> categories;

        /// <summary>
        /// Non-null exactly while a purchase started by BuyProduct is waiting for its result; every
        /// path that reports a result also clears it.
        /// </summary>
        private Action<bool> purchaseCallback;
        /// <summary>
        /// Stored by BuyProduct and sent to the server with the next processed receipt.
        /// </summary>
        private int compensation;

        [Serializable]
        private struct GooglePurchaseReceipt
        {
            /// <summary>
            /// The store's receipt JSON holds the Payload as a string, which is itself JSON and is
            /// parsed into GooglePurchasePayload.
            /// </summary>
            public string Payload;
        }

        [Serializable]
        private struct GooglePurchasePayload
        {
            public string json;
            public string signature;
        }

        internal GooglePurchaseManager(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
            categories = new Dictionary<string, GoogleProduct[]>
            {
                { 
                    "Gold", new[]
                    {
                        new GoogleProduct {name = "gold_pack_1"},
                        new GoogleProduct {name = "gold_pack_2"},
                        new GoogleProduct {name = "gold_pack_3"},
                        new GoogleProduct {name = "gold_pack_4"},
                        new GoogleProduct {name = "gold_pack_5"}
                    }
                },
                {
                    "Silver", new[]
                    {
                        new GoogleProduct {name = "silver_pack_1"},
                        new GoogleProduct {name = "silver_pack_2"},
                        new GoogleProduct {name = "silver_pack_3"},
                        new GoogleProduct {name = "silver_pack_4"},
                        new GoogleProduct {name = "silver_pack_5"}
                    }
                },
                {
                    "SpecialOffer", new[]
                    {
                        new GoogleProduct {name = "special_offer_1"},
                        new GoogleProduct {name = "special_offer_2"},
                        new GoogleProduct {name = "special_offer_3"}
                    }
                },
                {"BattlePass", new[] {new GoogleProduct {name = BattlePassProductName}}}
            };

            // A new instance has not set either store field yet, so initialization starts here.
            if (IsInitialized)
            {
                return;
            }

            Initialize();
        }

        internal bool IsInitialized => storeController != null && storeExtensionProvider != null;

        private void Initialize()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach (var products in categories.Values)
            {
                foreach (var googleProduct in products)
                {
                    // Every product, the battle pass included, is registered as Consumable.
                    builder.AddProduct(googleProduct.name, ProductType.Consumable);
                }
            }

            // Initialization runs asynchronously; the result arrives through OnInitialized or
            // OnInitializeFailed on this object.
            UnityPurchasing.Initialize(this, builder);
        }

        internal void BuyProduct(string name, int compensation, Action<bool> callback)
        {
            if (IsInitialized)
            {
                // A second purchase while one is pending throws instead of replacing the first
                // caller's callback.
                if (purchaseCallback != null)
                {
                    throw new Exception("Purchase already in progress!");
                }

                Product product = storeController.products.WithID(name);

                if (product != null && product.availableToPurchase)
                {
                    this.compensation = compensation;
                    purchaseCallback = callback;
                    storeController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogError("Google product by name \"" + name + "\" not found!");
                    // Failures found before a purchase starts call the callback synchronously and
                    // leave purchaseCallback unset.
                    callback(false);
                }
            }
            else
            {
                Debug.LogError("Google purchase system not initialized!");
                callback(false);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            storeExtensionProvider = extensions;

            // Links each catalog entry to the store's Product with the same id; an id the store
            // does not know leaves that entry's product null.
            foreach (var googleProducts in categories.Select(c => c.Value))
            {
                foreach (var googleProduct in googleProducts)
                {
                    googleProduct.product = storeController.products.WithID(googleProduct.name);
                }
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("Could not initialize purchasing system! Reason: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // If parsing fails, these stay empty and are still sent to the server, which then
            // decides whether the request has an error.
            var signature = string.Empty;
            var json = string.Empty;

            try
            {
                var receipt = JsonUtility.FromJson<GooglePurchaseReceipt>(args.purchasedProduct.receipt);
                var payload = JsonUtility.FromJson<GooglePurchasePayload>(receipt.Payload);
                signature = payload.signature;
                json = payload.json;
            }
            catch
            {
                Debug.LogError("Could not parse receipt: " + args.purchasedProduct.receipt);
            }

            // The server check is asynchronous, so this method returns Pending and the store keeps
            // the transaction open until ConfirmPendingPurchase below. If the server reports an
            // error, the purchase is never confirmed here. A purchase can arrive here without a
            // prior BuyProduct, so every use of purchaseCallback checks it for null.
            mainMenuManager.lobbyNetwork.ReceiveGoogleProductRequest(signature, json, compensation, response =>
            {
                if (response.HasError)
                {
                    Debug.LogError("Could not process purchasing on game sparks! Error: " + response.error);
                    if (purchaseCallback != null)
                    {
                        purchaseCallback(false);
                        purchaseCallback = null;
                    }

                    return;
                }

                storeController.ConfirmPendingPurchase(args.purchasedProduct);

                if (purchaseCallback != null)
                {
                    purchaseCallback(true);
                    purchaseCallback = null;
                }

                var transactionId = args.purchasedProduct.transactionID;
                var val = args.purchasedProduct.metadata.localizedPrice;
                var curr = args.purchasedProduct.metadata.isoCurrencyCode;
                // The local price is cast to float and sent together with the ISO currency code
                // from the same metadata.
                var priceUsd = (float)val;
                var itemId = args.purchasedProduct.definition.id;

                mainMenuManager.lobbyNetwork.SendRealPaymentAnalytic(transactionId, priceUsd, itemId, curr);
                mainMenuManager.lobbyNetwork.UpdateProfile();
            });

            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Clearing the callback lets the next BuyProduct start.
            if (purchaseCallback != null)
            {
                purchaseCallback(false);
                purchaseCallback = null;
            }

            Debug.LogError(string.Format(
                "OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason));
        }

        #region Utils

        public static string GetLocalizedPrice(ProductMetadata meta)
        {
            var val = (float)meta.localizedPrice;
            var price = meta.localizedPrice.ToString();

            // These currencies are shown as whole numbers, rounded up: 120.4 JPY becomes "121
            // JPY".
            if (meta.isoCurrencyCode == "CLP" || meta.isoCurrencyCode == "CZK" || meta.isoCurrencyCode == "HUF" ||
                meta.isoCurrencyCode == "JPY" || meta.isoCurrencyCode == "KHR" || meta.isoCurrencyCode == "KZT" ||
                meta.isoCurrencyCode == "MGA" || meta.isoCurrencyCode == "MRO" || meta.isoCurrencyCode == "TWD" ||
                meta.isoCurrencyCode == "VND" || meta.isoCurrencyCode == "XAF" || meta.isoCurrencyCode == "XDR" ||
                meta.isoCurrencyCode == "XOF")
            {
                price = string.Format("{0:0}", Mathf.Ceil(val));
            }
            else if (meta.isoCurrencyCode == "CNY")
            {
                // One decimal place, rounded up: 6.42 becomes Ceil(64.2) / 10 = 6.5, shown as "6.5
                // CNY".
                price = string.Format("{0:0.0}", Mathf.Ceil(val * 10.0f) / 10);
            }
            else
            {
                // Every other currency gets two decimals, rounded up to the next hundredth. The
                // decimal separator comes from the current culture.
                price = string.Format("{0:0.00}", Mathf.Ceil(val * 100.0f) / 100);
            }

            return price + " " + meta.isoCurrencyCode;
        }

        #endregion
    }
}
