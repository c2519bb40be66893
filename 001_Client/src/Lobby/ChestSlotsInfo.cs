/*
 * Picks the filled chest slot that finishes first or last. Slot 0 is the starting candidate and is
 * returned even when every slot is empty.
 */
namespace Client.Lobby
{
	using UnityEngine;

	public class ChestSlotsInfo
	{
		const int maxSlotsCount = 4;

		public ChestSlotInfo[] Slots { get; set; } = new ChestSlotInfo[maxSlotsCount];

		public ChestSlotInfo GetActive()
		{
			var result = this.Slots[0];
			for(int i = 1; i < this.Slots.Length; ++i)
			{
				var slot = this.Slots[i];
				if(slot.IsEmpty)
					continue;
				// An empty current pick is replaced by any filled slot, so an empty slot 0 never
				// wins over a filled one.
				if(result.IsEmpty || slot.endTime < result.endTime)
				{
					result = slot;
				}
			}
			return result;
		}

		public ChestSlotInfo GetLastOneInvolved()
		{
			var result = this.Slots[0];
			for(int i = 1; i < this.Slots.Length; ++i)
			{
				var slot = this.Slots[i];
				if(slot.IsEmpty)
					continue;
				if(result.IsEmpty || slot.endTime > result.endTime)
				{
					result = slot;
				}
			}
			return result;
		}
	}
}
