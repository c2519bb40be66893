/*
 * Describes one virtual good with its prices, owned amount and string tags.
 */
namespace Client.Lobby
{
	using System;
	using System.Linq;


	[Serializable]
	public struct VirtualGoodInfo
	{
		public static class Tags
		{
			public static string energyDrink = "EnergyDrink";
			public static string adsReward = "AdsReward";
		}

		public string name;
		public int possessionAmount;
		public int hardCurrencyCost;
		public int softCurrencyCost;
		public string[] tags;
		public bool initialized;

		public bool GetHasTag(string tag)
		{
			// A null tag or tag list gives false; matching uses exact string equality.
			return tag != null && this.tags != null && this.tags.Any(t => t.Equals(tag));
		}
	}
}
