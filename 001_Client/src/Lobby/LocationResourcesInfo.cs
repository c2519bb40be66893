/*
 * Keeps per-location anomaly and part resource records in two lists indexed directly by location
 * id, and estimates how they regrow over time. Setters grow a list with blank records up to the
 * id. Getters return a fresh blank record for negative or unknown ids instead of throwing.
 */
namespace Client.Lobby
{
	using System;
	using System.Collections.Generic;


	public class LocationResourcesInfo
	{
		private List<ResourceInfo> anomalies = new List<ResourceInfo>();
		private List<ResourceInfo> parts = new List<ResourceInfo>();


		public void SetAnomaliesInfo(int locationId, int lastQuantity, int maxQuantity, int restorationRate, DateTime refreshTime)
		{
			this.SetResourceInfo(this.anomalies, locationId, lastQuantity, maxQuantity, restorationRate, refreshTime);
		}

		public void SetPartsInfo(int locationId, int lastQuantity, int maxQuantity, int restorationRate, DateTime refreshTime)
		{
			this.SetResourceInfo(this.parts, locationId, lastQuantity, maxQuantity, restorationRate, refreshTime);
		}

		public ResourceInfo GetAnomaliesInfo(int locationId)
		{
			return this.GetResourceInfo(this.anomalies, locationId);
		}

		public ResourceInfo GetPartsInfo(int locationId)
		{
			return this.GetResourceInfo(this.parts, locationId);
		}

		private void SetResourceInfo(List<ResourceInfo> resources, int locationId, int lastQuantity, int maxQuantity, int restorationRate, DateTime refreshTime)
		{
			if(locationId < 0)
				return;
			var info = new ResourceInfo
			           {
				           lastQuantity = lastQuantity,
				           maxQuantity = maxQuantity,
				           restorationRate = restorationRate,
				           refreshTime = refreshTime
			           };
			// Pads with blank records so the index exists; setting id 3 on an empty list adds four
			// entries, then replaces the last one.
			while (resources.Count <= locationId)
				resources.Add(new ResourceInfo());
			resources[locationId] = info;
		}

		private ResourceInfo GetResourceInfo(List<ResourceInfo> resources, int locationId)
		{
			if(locationId < 0 || resources.Count <= locationId)
				return new ResourceInfo();
			return resources[locationId];
		}


		public class ResourceInfo
		{
			public int      lastQuantity;
			public int      maxQuantity;
			public int      restorationRate;
			public DateTime refreshTime;
			public DateTime GetRestoredTime()
			{
				// A zero rate means the stock never refills, which is reported as
				// DateTime.MaxValue.
				if(this.restorationRate == 0)
					return DateTime.MaxValue;
				// Hours needed to refill: with max 50, last 20 and a rate of 10 per hour, the
				// result is 3 hours after refreshTime.
				var time = (float)(this.maxQuantity - this.lastQuantity) / this.restorationRate;
				return this.refreshTime + TimeSpan.FromHours(time);
			}

			public int GetCurQuantity()
			{
				var restoredTime = DateTime.UtcNow - this.refreshTime;
				// Quantity grows linearly from lastQuantity at restorationRate per hour, truncated
				// to int; for example, 20 plus 1.5 hours at 10 gives 35.
				return this.lastQuantity + (int)(restoredTime.TotalHours * this.restorationRate);
			}
		}
	}
}
