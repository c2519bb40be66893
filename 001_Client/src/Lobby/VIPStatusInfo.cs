/*
 * Static registry of VIP status items and reward multipliers, filled by Initialize and then
 * queried by index or name. Lookups that miss return an uninitialized VIPStatusItem rather than
 * throwing.
 */
namespace Client.Lobby
{
	using UnityEngine;
	using System;

	public static class VIPStatusInfo
	{
		private static VIPStatusItem[] items = new VIPStatusItem[0];

		public static float SilverMultiplier { get; private set; }
		public static float ExperienceMultiplier { get; private set; }
		public static int VIPItemsCount { get { return items.Length; } }


		public static void Initialize(float silverMultiplier, float experienceMultiplier, VIPStatusItem[] vipStatusItems)
		{
			SilverMultiplier = silverMultiplier;
			ExperienceMultiplier = experienceMultiplier;
			items = vipStatusItems != null ? vipStatusItems : new VIPStatusItem[0];
			// Sorting by duration makes index 0 the shortest item; the passed array itself is
			// sorted in place.
			Array.Sort(items, (item1, item2) => item1.Time.CompareTo(item2.Time));
		}

		public static VIPStatusItem GetVIPItem(int index)
		{
			if(index > -1 && index < items.Length)
				return items[index];

			Debug.LogWarning("IndexOutOfRange");
			return new VIPStatusItem();
		}

		public static VIPStatusItem GetVIPItem(string name)
		{
			if(name == null)
				return new VIPStatusItem();
			// Name matching is exact and case-sensitive, and the first match wins.
			foreach(var item in items)
				if(item.Name.Equals(name))
					return item;
			return new VIPStatusItem();
		}
	}

	public struct VIPStatusItem
	{
		public string Name { get; }
		public TimeSpan Time { get; }
		public bool Initialized { get; }

		/// <summary>
		/// Time is given in minutes; Initialized separates items built here from default values.
		/// </summary>
		public VIPStatusItem(string name, float time)
		{
			this.Name = name;
			this.Time = TimeSpan.FromMinutes(time);
			this.Initialized = true;
		}
	}
}
