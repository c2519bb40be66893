// Stand-in for the store behind Unity IAP (Google Play billing): sells the configured products; every purchase fails as unpaid unless a test sets PayNextPurchase; not Unity's or Google's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing {
	public class StandInStore : IStoreController, IExtensionProvider {
		/// <summary>
		/// Test-facing and off by default: when a test sets it, the next purchase is paid and handed to
		/// ProcessPurchase with a Google Play receipt that carries no valid signature. It clears itself.
		/// </summary>
		public static bool PayNextPurchase;

		private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private readonly IStoreListener listener;
		private readonly List<Product> pending = new List<Product>();
		private int orderCount;

		public ProductCollection products { get; }

		internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions) {
			this.listener = listener;
			// The stand-in store has no price list: a product is listed under its id at no price.
			products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata(d.id, string.Empty, 0m, "USD"))));
		}

		public void InitiatePurchase(Product product) {
			if (!PayNextPurchase) {
				Debug.Log("[Purchasing] " + product.definition.id + ": payment declined");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}

			PayNextPurchase = false;
			orderCount++;
			product.transactionID = "local-" + Guid.NewGuid().ToString("N");
			product.receipt = Receipt(product, "GPA.local-" + orderCount);
			pending.Add(product);
			Debug.Log("[Purchasing] " + product.definition.id + ": paid, transaction " + product.transactionID);
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public void ConfirmPendingPurchase(Product product) {
			if (pending.Remove(product)) {
				Debug.Log("[Purchasing] " + product.definition.id + ": confirmed transaction " + product.transactionID);
			} else {
				Debug.LogWarning("[Purchasing] " + product.definition.id + ": no pending purchase to confirm");
			}
		}

		/// <summary>
		/// Unity IAP's receipt for Google Play: Payload holds the purchase data as "json" and its
		/// "signature", here empty, so the server's verification refuses it.
		/// </summary>
		private static string Receipt(Product product, string orderId) {
			var purchaseData = JsonSerializer.Serialize(new {
				orderId,
				packageName = Application.identifier,
				productId = product.definition.storeSpecificId,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = 0,
				purchaseToken = product.transactionID
			}, jsonOptions);
			var payload = JsonSerializer.Serialize(new { json = purchaseData, signature = string.Empty }, jsonOptions);
			return JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = product.transactionID, Payload = payload }, jsonOptions);
		}
	}
}
