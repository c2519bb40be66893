/*
 * Tracks when VIP status ends, in UTC. For the local profile, the end time is also kept in
 * PlayerPrefs as whole seconds since the Unix epoch, so it survives restarts.
 */
namespace Client.Lobby
{
	using System;
	using UnityEngine;


	public class ProfileVIPStatusInfo
	{
		private DateTime endDateUTC;
		private const string lastDateKey = "LocalVIPStatusEndDate";

		private bool isLocalProfile;

		public ProfileVIPStatusInfo()
		{}

		public ProfileVIPStatusInfo(bool isLocalProfile)
		{
			this.isLocalProfile = isLocalProfile;
			if(isLocalProfile)
			{
				var secondsToEnd = PlayerPrefs.GetInt(lastDateKey, 0);
				// With no stored value, the default 0 places the end at the epoch, so VIP reads as
				// inactive.
				this.endDateUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromSeconds(secondsToEnd);
			}
		}

		public void Initialize(DateTime vipStatusEndDateUTC)
		{
			this.endDateUTC = vipStatusEndDateUTC;

			if(this.isLocalProfile)
			{
				var totalSecondsToEnd = (int)(this.endDateUTC - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
				PlayerPrefs.SetInt(lastDateKey, totalSecondsToEnd);
			}
		}

		public TimeSpan GetTimeLeft()
		{
			return this.endDateUTC - DateTime.UtcNow;
		}

		public bool IsVIPStatusActive
		{
			get
			{
				return this.endDateUTC > DateTime.UtcNow;
			}
		}
	}
}
