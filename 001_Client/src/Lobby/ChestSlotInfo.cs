/*
 * Describes one chest slot and prices early opening from the seconds left until its end time.
 */
namespace Client.Lobby
{
	using System;
	using UnityEngine;

	public struct ChestSlotInfo
	{
		public int SlotNum { get; set; }
		public ChestInfo chest;
		public DateTime endTime;

		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(this.chest.name); }
		}

		public float GetTimeLeft()
		{
			var timeLeft = (float) (this.endTime - DateTime.UtcNow).TotalSeconds;
			if(timeLeft < 0)
				return 0;
			return timeLeft;
		}

		const float freeTime = 5 * 60; //sec

		public int GetCrackingCost()
		{
			var timeLeft = this.GetTimeLeft();
			if(timeLeft < freeTime)
			{
				timeLeft = 0;
			}
			else if(timeLeft > this.chest.crackingTime)
				timeLeft = this.chest.crackingTime;
			// Example: 600 seconds left gives 10 minutes times 0.14, which is 1.4, rounded up to
			// 2. Under five minutes left costs nothing, and the time used is capped at the chest's
			// cracking time.
			return (int)Mathf.Ceil((timeLeft / 60) * 0.14f);
		}
	}
}
