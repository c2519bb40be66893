// Stand-in for Unity IAP (UnityEngine.Purchasing.ConfigurationBuilder): collects the products the store is to sell; not Unity's code.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing {
	public class ConfigurationBuilder {
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		private ConfigurationBuilder() {
		}

		public static ConfigurationBuilder Instance(IPurchasingModule module) {
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}
}
